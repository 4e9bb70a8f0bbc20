using Microsoft.Xna.Framework;
using RPG;

namespace ProjectOne
{
    /// <summary>
    /// Asks to confirm a trade: the item, its cost in gold (mode 0) or tokens (mode 1), then Yes
    /// (index 0) and No (index 1).
    /// </summary>
    internal class Window_ShopConfirm : Window_Selectable
    {
        private BaseItem item;
        private int price, mode;

        public Window_ShopConfirm(int x, int y)
        {
            initialize(new Rectangle(x, y, 304, 304));
            item_max = 2;
            index = 0;
        }

        public void set(BaseItem item, int price, int mode)
        {
            this.item = item;
            this.price = price;
            this.mode = mode;
            // Every question starts on Yes.
            index = 0;
        }

        public override Rectangle item_rect(int index)
        {
            // The two answers sit below the four rows of the question.
            Rectangle rect = base.item_rect(index);
            rect.Y += WLH * 5;
            return rect;
        }

        public override void Draw()
        {
            if (!visible)
                return;
            base.Draw();
            int x = WLH / 2, width = contents.Width - WLH;
            fontColor = normal_color;
            draw_text_now(x, WLH / 2, width, WLH, Vocab.ShopConfirm, 1);
            draw_item_name(item, x, WLH * 2, true);
            fontColor = system_color;
            draw_text_now(x, WLH * 7 / 2, width, WLH, Vocab.ShopFor, 0);
            draw_currency_value(price, x, WLH * 7 / 2, width, mode);
            fontColor = normal_color;
            Rectangle yes = item_rect(0), no = item_rect(1);
            draw_text_now(yes.X, yes.Y, yes.Width, WLH, Vocab.Yes, 1);
            draw_text_now(no.X, no.Y, no.Width, WLH, Vocab.No, 1);
        }
    }
}
