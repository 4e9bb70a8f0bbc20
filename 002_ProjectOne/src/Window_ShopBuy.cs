using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using RPG;

namespace ProjectOne
{
    /// <summary>
    /// List of the goods in game_temp.shop_goods with their price. Each goods entry is a pair of
    /// kind (0 item, 1 weapon, 2 armor, 3 skill) and 1-based id; other kinds are left out.
    /// </summary>
    internal class Window_ShopBuy : Window_Selectable
    {
        private List<BaseItem> data = new List<BaseItem>();

        public Window_ShopBuy(int x, int y)
        {
            initialize(new Rectangle(x, y, 304, 304));
            refresh();
            index = 0;
        }

        public BaseItem item
        {
            get { return index >= 0 && index < data.Count ? data[index] : null; }
        }

        /// <summary>
        /// Gold price of any kind of goods; items and skills carry it on UsableItem.
        /// </summary>
        internal static int price_of(BaseItem item)
        {
            if (item is UsableItem) return ((UsableItem)item).price;
            if (item is Weapon) return ((Weapon)item).price;
            if (item is Armor) return ((Armor)item).price;
            return 0;
        }

        public void refresh()
        {
            data = new List<BaseItem>();
            foreach (int[] goods in Globals.game_temp.shop_goods)
                // Goods kinds are one below the type numbers of data_baseitem.
                if (goods[0] >= 0 && goods[0] <= 3)
                    data.Add(Globals.data_baseitem(goods[0] + 1, goods[1]));
            item_max = data.Count;
            if (index >= item_max)
                index = item_max - 1;
            // A new list asks the scene for a new status preview (the skill shop's panel has none
            // until then).
            changed = true;
            create_contents();
        }

        /// <summary>
        /// Goods are shown enabled when the party can pay for them (in tokens for a skill with a
        /// token cost) and, for items, holds fewer than the 999 cap; a skill also needs a member
        /// who can still acquire it.
        /// </summary>
        public bool enable(BaseItem item)
        {
            if (item is Skill && item.tokens > 0 ? item.tokens > Globals.game_party.tokens : price_of(item) > Globals.game_party.gold)
                return false;
            if (item is Skill)
                return Globals.game_party.members().Any(a => ((Game_Actor)a).skill_can_acquire((Skill)item));
            return Globals.game_party.item_number(item) < 999;
        }

        public override void update_help()
        {
            help_window.set_text(item == null ? "" : item.description);
            help_window.time = selected_time;
        }

        public override void Draw()
        {
            if (!visible)
                return;
            base.Draw();
            for (int i = 0; i < item_max; i++)
            {
                Rectangle rect = item_rect(i);
                BaseItem item = data[i];
                if (item == null || rect.Bottom - top_row * WLH >= rectangle.Height || rect.Top - top_row * WLH <= 0)
                    continue;
                rect.Width -= 4;
                bool enabled = enable(item);
                if (i == _index && item.loc_name_short != null)
                    draw_scrolling_item_name(item, rect.X, rect.Y, enabled, selected_time);
                else
                    draw_item_name(item, rect.X, rect.Y, enabled);
                // Skills with a token cost are sold for tokens, as the skill shop confirms them.
                string cost = item is Skill && item.tokens > 0 ? item.tokens + " " + Vocab.tokens : price_of(item).ToString();
                draw_text_now(rect.X, rect.Y, rect.Width, rect.Height, cost, 2);
            }
        }
    }
}
