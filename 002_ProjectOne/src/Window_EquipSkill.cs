/*
 * Lists an actor's equipped skills and lets the caller move skills in and out. The constructor and
 * InsertSkill copy actor.skills into data. When the actor has no skills they add a " - EMPTY - "
 * placeholder with id -1, so the list always has at least one row. ExtractSkill unequips and
 * removes the selected skill. Draw recreates the contents and draws each visible row with the
 * skill's pp and name.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RPG;

namespace ProjectOne
{
    internal class Window_EquipSkill : Window_Selectable
    {
        private Game_Actor actor;
        private List<Skill> data;

        public Window_EquipSkill(int x, int y, int width, int height, Game_Actor actor)
        {
            base.initialize(new Rectangle(x, y, width, height));
            this.actor = actor;
            column_max = 1;
            index = 0;

            data = new List<RPG.Skill>();
            foreach (Skill item in actor.skills)
                data.Add(item);

            // The placeholder keeps item_max at 1 or more, so index 0 stays valid.
            if (data.Count == 0)
                data.Add(new Skill(" - EMPTY - ", -1));

            item_max = data.Count;
        }

        public Skill skill
        {
            get
            {
                if (data.Count <= 0)
                {
                    return null;
                }
                return data[index];
            }
        }

        public void refresh()
        {
            Update();
        }

        public override void Update()
        {
            // The cursor is hidden whenever the window is not active.
            hideCursor = !active;
            base.Update();
        }

        public void draw_item(int index)
        {
            Rectangle rect = item_rect(index);
            Skill skill = data[index];
            // Rows scrolled above or below the visible area are skipped.
            if (skill != null &&
                     rect.Bottom - top_row * WLH < rectangle.Height &&
                        rect.Top - top_row * WLH > 0)
            {
                // Width -12 so numbers don't get too close to the text (for very long skills)
                rect.Width -= 12;
                bool enabled = true;
                if (!skill.isEmptySkill())
                {
                    // The pp value is right-aligned (align 2) in the row, and the name is drawn
                    // over the same row.
                    draw_text_now(rect.X + 10, rect.Y, rect.Width / column_max,
                                  rect.Height, skill.pp.ToString(), 2);
                    draw_item_name(skill, rect.X, rect.Y, enabled);
                }
                else
                {
                    // The placeholder shows only its label, with no pp.
                    draw_item_name_only(skill, rect.X, rect.Y, enabled);
                }
            }
        }

        public override void update_help()
        {
            help_window.set_text(skill == null ? "" : skill.description);
        }

        public override void Draw()
        {
            base.Draw();
            // create_contents runs on every Draw, before the rows are drawn.
            create_contents();
            for (int i = 0; i < item_max; i++)
                draw_item(i);
        }

        internal Skill ExtractSkill()
        {
            Skill skill = data[index];
            // Extracting the placeholder returns it without touching the actor.
            if (skill.isEmptySkill())
                return skill;

            // Unequip skill
            actor.unequip_skill(skill.id);

            // Remove skill from list and update window.
            data.Remove(skill);
            // Removing the last skill puts the placeholder back. Removing the bottom row moves the
            // cursor up so it stays in range.
            if (data.Count == 0)
                data.Add(new Skill(" - EMPTY - ", -1));
            else if (index >= data.Count)
                cursor_up(false);
            item_max = data.Count;

            return skill;
        }

        internal void InsertSkill(Skill s)
        {
            // Equip skill
            actor.learn_skill(s.id);

            data = new List<RPG.Skill>();
            foreach (Skill item in actor.skills)
                data.Add(item);

            if (data.Count == 0)
                data.Add(new Skill(" - EMPTY - ", -1));
            // The list is rebuilt from actor.skills after learn_skill; the cursor index is not
            // changed.
            item_max = data.Count;
        }
    }
}
