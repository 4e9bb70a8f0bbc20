/*
 * Lists an actor's skills in two columns for selection and sends the highlighted skill's
 * description to a help window. setup builds the list, hiding passive skills in battle, and puts
 * the cursor on the last skill the actor used. Draw then redraws every visible entry with its MP
 * cost on each call.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using RPG;
namespace ProjectOne
{
    class Window_Skill : Window_Selectable
    {
        protected Game_Battler actor;
        protected List<Skill> data;
        public Window_Skill(int x, int y, int width, int height, Game_Battler actor)
        {
            initialize(new Rectangle(x, y, width, height), actor);
        }

        public void initialize(Rectangle rectangle, Game_Battler actor)
        {
            base.initialize(rectangle);
            column_max = 2;
            index = 0;
            setup(actor);
        }

        public virtual void setup(Game_Battler actor)
        {
            this.actor = actor;
            // A null actor yields an empty list, so item_max is 0 and skill returns null.
            if (actor != null)
            {
                data = new List<Skill>();
                foreach (Skill s in actor.skills)
                    if (!Globals.game_temp.in_battle ||
                        (!s.isPassive))
                    {
                        data.Add(s);
                        // If last_skill_id is not in the filtered list, index keeps its earlier
                        // value.
                        if (s.id == actor.last_skill_id)
                            index = data.Count - 1;
                    }
            }
            else
                data = new List<Skill>();
            
            item_max = data.Count;
        }

        public Skill skill
        {
            get
            {
                if (data.Count > 0)
                    return data[index];
                else
                    return null;
            }
        }
        public void refresh()
        {
            Update();
        }

        public virtual void draw_item(int index)
        {
            Rectangle rect = item_rect(index);
            Skill skill = data[index];
            if (skill != null)
            {
                // Skips rows scrolled out of view, offsetting the row by top_row·WLH before
                // comparing it with the window height.
                if (rect.Bottom - top_row * WLH < rectangle.Height
                    && rect.Top - top_row * WLH > 0)
                {
                    rect.Width -= 4;
                    bool b = item_enabled(skill);
                    // Only the selected entry scrolls its name, only when a short name exists, and
                    // selected_time drives the scroll.
                    if (index == _index && skill.loc_name_short != null)
                        draw_scrolling_item_name(skill, rect.X, rect.Y, b, selected_time);
                    else
                        draw_item_name(skill, rect.X, rect.Y, b);
                    // The MP cost comes from the actor and is right-aligned after a 10-pixel
                    // inset.
                    draw_text_now(rect.X + 10, rect.Y, rect.Width - 10, rect.Height, actor.calc_mp_cost(skill).ToString(), 2);
                }
            }
        }

        protected virtual bool item_enabled(Skill skill)
        {
            return actor.skill_can_use(skill);
        }

        public override void update_help()
        {
            help_window.set_text(skill == null ? "" : skill.description);
            help_window.time = selected_time;
        }

        public override void Draw()
        {
            base.Draw();
            create_contents();
            for (int i = 0; i < item_max; i++)
                draw_item(i);
        }
    }
}
