using System.Collections.Generic;
using Microsoft.Xna.Framework;
using RPG;

namespace ProjectOne
{
    /// <summary>
    /// Two-column power list. With actorFilter -1 it lists the active powers every hero has
    /// equipped, to cast them (menu-usable first); with a party index it lists that hero's
    /// equipped powers and then the stored ones, to equip or remove them.
    /// </summary>
    internal class Window_MultiSkill : Window_Selectable
    {
        public int actorFilter;
        private List<Skill> data = new List<Skill>();
        private List<Game_Actor> users = new List<Game_Actor>();
        private List<Game_Actor> equippers = new List<Game_Actor>();

        public Window_MultiSkill(int x, int y, int width, int height, int actorFilter)
        {
            initialize(new Rectangle(x, y, width, height));
            column_max = 2;
            this.actorFilter = actorFilter;
            refresh();
            index = 0;
        }

        public Skill skill { get { return index >= 0 && index < data.Count ? data[index] : null; } }
        /// <summary>The hero who casts or equips the selected power.</summary>
        public Game_Actor user { get { return index >= 0 && index < users.Count ? users[index] : null; } }
        /// <summary>The hero who has the selected power equipped, null for a stored one.</summary>
        public Game_Actor equipper { get { return index >= 0 && index < equippers.Count ? equippers[index] : null; } }

        public void refresh()
        {
            data.Clear();
            users.Clear();
            equippers.Clear();
            if (actorFilter < 0)
            {
                for (int i = 0; i < Globals.game_party.actors.Count; i++)
                {
                    Game_Actor actor = Globals.game_party.actor(i);
                    List<Skill> skills = new List<Skill>(actor.skills);
                    skills.Sort(Comparers.skillMenuComparer);
                    foreach (Skill s in skills)
                        if (!s.isPassive)
                            add(s, actor, actor);
                }
            }
            else
            {
                Game_Actor actor = Globals.game_party.actor(actorFilter);
                foreach (Skill s in actor.skills)
                    add(s, actor, actor);
                foreach (Skill s in actor.skill_inventory)
                    add(s, actor, null);
            }
            item_max = data.Count;
            if (index >= item_max)
                index = item_max - 1;
            create_contents();
        }

        private void add(Skill skill, Game_Actor user, Game_Actor equipper)
        {
            data.Add(skill);
            users.Add(user);
            equippers.Add(equipper);
        }

        public void draw_item(int index)
        {
            Rectangle rect = item_rect(index);
            Skill skill = data[index];
            if (rect.Bottom - top_row * WLH >= rectangle.Height || rect.Top - top_row * WLH <= 0)
                return;
            rect.Width -= 4;
            Game_Actor user = users[index];
            // Casting needs the power usable now; a stored power needs enough free cp to equip.
            bool enabled = actorFilter < 0 ? user.skill_can_use_menu(skill) : equippers[index] != null || skill.pp <= user.cp;
            if (index == _index && skill.loc_name_short != null)
                draw_scrolling_item_name(skill, rect.X, rect.Y, enabled, selected_time);
            else
                draw_item_name(skill, rect.X, rect.Y, enabled);
            if (actorFilter >= 0 && equippers[index] != null)
                fontColor = power_up_color;
            string cost = actorFilter < 0 ? user.calc_mp_cost(skill).ToString() : skill.pp.ToString();
            draw_text_now(rect.X + 10, rect.Y, rect.Width - 10, rect.Height, cost, 2);
        }

        public override void update_help()
        {
            help_window.set_text(skill == null ? "" : skill.description);
            help_window.time = selected_time;
        }

        public override void Draw()
        {
            if (!visible)
                return;
            base.Draw();
            for (int i = 0; i < item_max; i++)
                draw_item(i);
        }
    }
}
