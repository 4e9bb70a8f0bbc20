using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RPG;
using Microsoft.Xna.Framework.Input.Touch;

namespace ProjectOne
{
    /// <summary>
    /// Lists the actor's stored skills one per row. A skill is drawn as enabled only if its pp is
    /// no more than the actor's cp.
    /// </summary>
    class Window_InventorySkill : Window_Selectable
    {
        private Game_Actor actor;                  // Player Actor
        private List<RPG.Skill> data;              // Skill Save

        public Window_InventorySkill(int x, int y, int width, int height, Game_Actor actor)
        {
            initialize(new Rectangle(x, y, width, height));

            this.actor = actor;
            column_max = 1; // Column doesn't matter cause we can only skip w each charater row
            index = 0;      // Initial Position of the Cursor

            // Adds all the stored skills to the list
            data = new List<RPG.Skill>();
            // This is a snapshot of actor.skill_inventory. ExtractSkill and InsertSkill must keep
            // it and item_max in step with the actor.
            foreach (RPG.Skill save_data in actor.skill_inventory) { data.Add(save_data); }

            item_max = data.Count;  // Defines the size to cycle trough in update
        }

        /// <summary>
        /// Returns null when the list is empty so that update_help shows blank text instead of
        /// indexing an empty list.
        /// </summary>
        public RPG.Skill skill { get {if (data.Count <= 0) return null;return data[index]; } }
        
        // Used to Refresh the Cursor
        public void refresh() 
        {
            Update();
        }

        public override void Update()
        {
            base.Update();

            hideCursor = !active;
        }

        public void draw_item(int index)
        {
            Rectangle rect = item_rect(index);
            RPG.Skill skill = data[index];

            // Only rows whose top and bottom fall inside the window after scrolling by top_row are
            // drawn; partly visible rows are skipped.
            if (skill != null && rect.Bottom - top_row * WLH < rectangle.Height && rect.Top - top_row * WLH > 0)
            {
                int number = actor.cp;
                bool enabled = (skill.pp <= number);

                rect.Width -= 12;
                draw_item_name(skill, rect.X, rect.Y, enabled);
                draw_text_now(rect.X + 10, rect.Y, rect.Width / column_max, rect.Height, skill.pp.ToString(), 2);
            }
        }

        public override void update_help() 
        {
            help_window.set_text((skill == null) ? "" : skill.description);
            help_window.time = selected_time;
        }
       
        public override void Draw()
        {
            base.Draw();
            create_contents();
            for (int i = 0; i < item_max; i++)
            {
                draw_item(i);
            }
        }

        // Returns Pp of the selected skill
        internal int GetSkillCost()
        {
            return data[index].pp;
        }

        // Removes the Skill when you steal it
        internal Skill ExtractSkill()
        {
            // The skill is removed from the actor's id list and from the local list. Afterwards
            // the cursor moves up so index stays within the shrunk list.
            Skill k;
            k = data[index];
            actor.skillInventory_id.Remove(k.id);
            data.Remove(k);
            data.Compact();
            item_max = data.Count;
            cursor_up(false);
            return k;
        }

        // Puts the Skill back into the inventory
        internal void InsertSkill(Skill s)
        {
            actor.skillInventory_id.Add(s.id);
            data = new List<RPG.Skill>();
            // The list is rebuilt from the actor rather than inserting into it, so the order
            // follows actor.skill_inventory.
            foreach (RPG.Skill save_data in actor.skill_inventory) { data.Add(save_data); }
            item_max = data.Count;
        }

        internal Skill skillSorter(Skill a, Skill b)
        {
            return a;
        }
    }
}
