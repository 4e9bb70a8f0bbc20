/*
 * Equipment slot list for one actor. refresh copies actor.equips into data, and the cursor picks a
 * slot. update_help shows the selected item's description, and Draw lays out five labelled rows of
 * slot names and equipped item names.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using RPG;

namespace ProjectOne
{
    internal class Window_Equip : Window_Selectable
    {
        private Game_Actor actor;
        private List<BaseItem> data;

        public Window_Equip(int x, int y, Game_Actor actor)
        {
            base.initialize(new Rectangle(x, y, 336, WLH * 5 + 32));
            this.actor = actor;
            refresh();
            index = 0;
        }

        public RPG.BaseItem item
        {
            // An empty slot can be null here; update_help handles that by showing empty text.
            get { return data[index]; }
        }

        public void refresh()
        {
            data = new List<BaseItem>();
            foreach (BaseItem item in actor.equips)
                data.Add(item);
            item_max = data.Count;
        }

        public override void update_help()
        {
            help_window.set_text(item == null ? "" : item.description);
            // Keeps the help window's time in step with this window's selected_time.
            help_window.time = selected_time;
        }

        public override void Draw()
        {
            base.Draw();

            // Paint in the column names
            fontColor = system_color;
            // Labels fill a 92-pixel column at x 4 + WLH/2 and item names start at x 92 + WLH/2.
            // Row k sits at y k * WLH + WLH/2, so five rows fit the window height of WLH * 5 + 32.
            int width = 92;
            int x = 4 + WLH / 2;
            int y = 0;
            int height = WLH;
            draw_text_now(x, y + WLH / 2, width, height, Vocab.weapon);
            draw_text_now(4 + WLH / 2, (WLH) + WLH / 2, width, height, Vocab.armor1);
            draw_text_now(4 + WLH / 2, (WLH) * 2 + WLH / 2, width, height, Vocab.armor2);
            draw_text_now(4 + WLH / 2, (WLH) * 3 + WLH / 2, width, height, Vocab.armor3);
            draw_text_now(4 + WLH / 2, (WLH) * 4 + WLH / 2, width, height, Vocab.armor4);

            // Reads data[0] to data[4] directly, so actor.equips must yield at least five entries.
            BaseItem item_equips = data[0];
            x = width + WLH / 2;
            y = 0;
            height = WLH;
            draw_item_name(item_equips, x, y + WLH / 2);
            draw_item_name(data[1], width + WLH / 2, WLH + WLH / 2);
            draw_item_name(data[2], width + WLH / 2, WLH * 2 + WLH / 2);
            draw_item_name(data[3], width + WLH / 2, WLH * 3 + WLH / 2);
            draw_item_name(data[4], width + WLH / 2, WLH * 4 + WLH / 2);
        }
    }
}
