/*
 * Shows one line of help text in a window that is 544 wide and one line plus 32 pixels high by
 * default. set_text stores the text and its alignment, and Draw chooses plain or scrolling drawing
 * by length. The scrolling draw uses the public time field, which callers such as the item list
 * set each frame from their selection timer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RPG;
using Microsoft.Xna.Framework.Input.Touch;

namespace ProjectOne
{
    class Window_Help : Window_Base
    {
        const int max_drawable_length = 48;

        protected string text;
        protected int align;

        public int time;

        public Window_Help() { initialize(); }
        public Window_Help(Rectangle rect) { initialize(rect); }

        public virtual void initialize() {
            initialize(new Rectangle(0, 0, 544, WLH + 32));
        }
        public virtual void set_text(string text) {
            set_text(text, 0);
        }
        public virtual void set_text(string text, int align) 
        {
            // Only a real change resets the font colour, so calling this every frame with the same
            // text leaves the state untouched.
            if (this.text != text || this.align != align) 
            {
                fontColor = normal_color;
                this.text = text;
                this.align = align;
            }
        }

        public override void Draw() 
        {
            base.Draw();

            if (text != null)
            {
                // Text longer than 56 characters scrolls within a 48-character span. For example,
                // a 57-character description scrolls, while a 56-character one is drawn whole.
                if (text.Length > max_drawable_length + 8)
                    draw_scrolling_text_now(4 + WLH / 2, WLH / 2, rectangle.Width - 40, WLH, text, align, time, 15 * 6, 10, max_drawable_length);
                else
                    draw_text_now(4 + WLH / 2, WLH / 2, rectangle.Width - 40, WLH, text, align);
            }
        }    
    }
}
