/*
 * Lists party items in two columns, each showing its name and the count held, and keeps the help
 * window showing the selected item's description. refresh rebuilds the list through include, sorts
 * it and puts the cursor on the last item used; Draw then draws every visible entry. The
 * parameterless constructor sets nothing up, so a derived class must call one of the initialize
 * methods, which run refresh, before the window is updated or drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RPG;

namespace ProjectOne
{
    class Window_Item : Window_Selectable
    {
        protected List<BaseItem> data;

        #region Commons
        public Window_Item()
        {
        }

        public Window_Item(Rectangle rect)
        {
            initialize(rect.X, rect.Y, rect.Width, rect.Height);
        }

        public Window_Item(int x, int y, int width, int height)
        {
            initialize(x, y, width, height);
        }

        public override void initialize(Rectangle rect)
        {
            base.initialize(rect);

            // Both initialize forms set the same two columns and starting index; the rectangle
            // form is the override reached through the base class.
            column_max = 2;
            index = 0;

            refresh();
        }
      
        public void initialize(int x, int y, int width, int height)
        {
            base.initialize(new Rectangle(x, y, width, height));

            column_max = 2;
            index = 0;

            refresh();
        }
        #endregion

        public BaseItem item
        {
            get
            {
                // Out-of-range indexes, including the -1 left by an empty list, return null
                // instead of throwing.
                if (index >= data.Count || index < 0)
                {
                    return null;
                }
                return data[index];
            }
        }

        public virtual bool include(BaseItem item)
        {
            if (item == null) 
                return false;

            // In battle only objects whose exact runtime type is Item pass. Because the type is
            // compared exactly, subclasses of Item are excluded as well.
            if (Globals.game_temp.in_battle && item.GetType() != typeof(Item))
                return false;
            
            return true;
        }
     
        public virtual bool enable(BaseItem item)
        {
            return Globals.game_party.item_can_use(item);
        }

        public virtual void refresh()
        {
            data = new List<BaseItem>();

            foreach (BaseItem item in Globals.game_party.items)
            {
                if (include(item))
                    data.Add(item);
            }

            // The base include rejects null, so an empty slot is added only by derived classes
            // whose include accepts it.
            if (include(null))
            {
                data.Add(null);
            }

            data.Sort(Comparers.itemPriorityComparer);

            // The loop does not stop at a match, so if several entries share last_item_id, the
            // last one gets the cursor. Inside a shop the cursor stays where it was.
            for (int i = 0; i < data.Count; i++)
            {
                BaseItem item = data[i];
                if (!(Globals.scene is Scene_Shop) && item is Item && item.id == Globals.game_party.last_item_id)
                    index = i;
            }

            item_max = data.Count;
            // Pulls the cursor back inside a list that has shrunk; an empty list leaves the index
            // at -1.
            while (index >= data.Count)
                index--;

            create_contents();

        }

        public virtual void add_draw_item(int index) 
        {
            Rectangle rect = item_rect(index);
            BaseItem item = data[index];
            // Only rows whose rectangle, shifted by the scrolled top row, lies within the window
            // height are drawn.
            if (item != null && rect.Bottom - top_row * WLH < rectangle.Height &&
                rect.Top - top_row * WLH > 0)
            {
                int number = Globals.game_party.item_number(item);
                bool enabled = enable(item);

                rect.Width -= 4;

                // Only the selected entry that has a short name uses the scrolling name, timed by
                // selected_time.
                if (index == _index && item.loc_name_short != null)
                    draw_scrolling_item_name(item, rect.X, rect.Y, enabled, selected_time);
                else
                    draw_item_name(item, rect.X, rect.Y, enabled);

                // The count is drawn in the same rectangle, already narrowed by 4, with alignment
                // 2.
                draw_text_now(rect.X, rect.Y, rect.Width, rect.Height, number.ToString(), 2);
            }
        }

        public override void Update()
        {
            if (item != null)
                update_help();

                base.Update();
        }

        public override void update_help()
        {
            help_window.set_text((item == null) ? "" : item.description);
            help_window.time = selected_time;
        }

        public override void Draw()
        {
            if (visible)
            {
                base.Draw();
                for (int i = 0; i < item_max; i++)
                {
                    add_draw_item(i);
                }
            }

        }
    }
}
