using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using RPG;

namespace ProjectOne
{
    /// <summary>
    /// Inventory list for one category of Vocab.inventory_categories (itemType): 0 usable items,
    /// 1 weapons, 2 all armors, 3 key items (items never usable), 4 to 7 armors of kind 0 to 3.
    /// Equipment worn by party members is listed too, each copy with its wearer.
    /// </summary>
    internal class Window_MultiItem : Window_Item
    {
        public int itemType;
        // Party index of the wearer for each entry of data, -1 for a carried copy.
        private List<int> owners = new List<int>();

        public Window_MultiItem(int x, int y, int width, int height) : base(x, y, width, height) { }

        /// <summary>
        /// Party index of the member wearing the selected entry, or -1 if it is carried.
        /// </summary>
        public int equippingActor
        {
            get { return index >= 0 && index < owners.Count ? owners[index] : -1; }
        }

        public override bool include(BaseItem item)
        {
            if (item == null)
                return false;
            switch (itemType)
            {
                case 0: return item is Item && !key_item((Item)item);
                case 1: return item is Weapon;
                case 2: return item is Armor;
                case 3: return item is Item && key_item((Item)item);
                default: return item is Armor && item.kind == itemType - 4;
            }
        }

        private static bool key_item(Item item)
        {
            return !item.menu_ok && !item.battle_ok;
        }

        public override bool enable(BaseItem item)
        {
            return item is Item ? base.enable(item) : true;
        }

        public override void refresh()
        {
            var entries = new List<KeyValuePair<BaseItem, int>>();
            foreach (BaseItem item in Globals.game_party.items)
                if (include(item))
                    entries.Add(new KeyValuePair<BaseItem, int>(item, -1));
            for (int i = 0; i < Globals.game_party.actors.Count; i++)
                foreach (BaseItem item in Globals.game_party.actor(i).equips)
                    if (include(item))
                        entries.Add(new KeyValuePair<BaseItem, int>(item, i));
            // OrderBy is stable, so worn copies stay after the carried ones of equal priority.
            entries = entries.OrderBy(e => e.Key.priority).ToList();
            data = entries.Select(e => e.Key).ToList();
            owners = entries.Select(e => e.Value).ToList();
            item_max = data.Count;
            if (index >= item_max)
                index = item_max - 1;
            create_contents();
        }

        public override void add_draw_item(int index)
        {
            if (owners[index] < 0)
            {
                base.add_draw_item(index);
                return;
            }
            Rectangle rect = item_rect(index);
            if (rect.Bottom - top_row * WLH < rectangle.Height && rect.Top - top_row * WLH > 0)
            {
                rect.Width -= 4;
                draw_item_name(data[index], rect.X, rect.Y, true);
                // A worn copy shows its wearer where a carried one shows the count.
                fontColor = system_color;
                draw_text_now(rect.Right - 64, rect.Y, 64, rect.Height, Globals.game_party.actor(owners[index]).loc_name, 2);
            }
        }
    }
}
