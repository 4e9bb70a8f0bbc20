/*
 * Lets the player pick a whole-number duration between min and max in a small 128x64 window. The
 * window shows a label, the current value and two arrow sprites cut from the windowskin. Update
 * moves the arrows to match the window rectangle each frame, then reads input: Right or Down
 * lowers the value by one, Left or Up raises it, and the page keys jump straight to min or max.
 * Draw shows each arrow only while a move in its direction is still possible. Callers read the
 * result from the public duration field.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectOne
{
    class Window_Guard : Window_Base
    {
        public int duration;
        int max;
        int min;        

        Sprite left_arrow;
        Sprite right_arrow;

        public Window_Guard(int duration, int max, int min) 
        {
            this.duration = duration;
            this.max = max;
            this.min = min;

            initialize(new Rectangle(0, 0, 128, 64));

            left_arrow = new Sprite();
            right_arrow = new Sprite();

            // Text and the left arrow are inset by these offsets, and the right arrow uses the
            // same inset from the right edge.
            contents_x = 12;
            contents_y = 8;

            left_arrow.bitmap = Window.windowskin;
            right_arrow.bitmap = Window.windowskin;

            left_arrow.src_rect = new Rectangle(74, 24, 16, 16);
            right_arrow.src_rect = new Rectangle(102, 24, 16, 16);

            left_arrow.z = 195;
            right_arrow.z = 195;

            left_arrow.bitmapColor = Globals.game_options.Fontc;
            right_arrow.bitmapColor = Globals.game_options.Fontc;
        }

        public override void Dispose()
        {
            left_arrow.dispose();
            right_arrow.dispose();
            base.Dispose();
        }

        public void setup(int duration, int max, int min) 
        {
            // The bounds are stored as given and duration is not clamped here; the keys in Update
            // only ever step it toward a bound or jump to one.
            this.duration = duration;
            this.max = max;
            this.min = min;
        }

        public override void Update()
        {
            base.Update();

            // The arrows sit one text line plus 2 pixels below the content top, so they flank the
            // value line rather than the label line.
            left_arrow.x = contents_x + rectangle.X;
            left_arrow.y = contents_y + rectangle.Y + WLH + 2;

            // Subtracting the arrow's 16-pixel source width puts its right edge contents_x pixels
            // inside the window's right edge.
            right_arrow.x = rectangle.Right - contents_x - right_arrow.src_rect.Width;
            right_arrow.y = contents_y + rectangle.Y + WLH + 2;              

            left_arrow.update();
            right_arrow.update();

            if (Globals.Input.multiclick(Command.RIGHT, 10) || Globals.Input.multiclick(Command.DOWN, 10)) // Decrease the Amount
            {
                // Each branch returns after a change, so only one adjustment happens per frame. At
                // a bound the check fails and control falls through to the next key test, so
                // pressing both directions at min still lets the increase run.
                if (duration > min)
                {
                    duration = Math.Max(min, duration - 1);
                    Globals.Sound.play_cursor();
                    return;
                }
            }
            if (Globals.Input.multiclick(Command.LEFT, 10) || Globals.Input.multiclick(Command.UP, 10)) // Increase the Amount
            {
                if (duration < max)
                {
                    duration = Math.Min(max, duration + 1);
                    Globals.Sound.play_cursor();
                    return;
                }
            }
            if (Globals.Input.click(Command.PAGERIGHT) && duration > min) // Decrease to Minimum
            {
                duration = min;
                Globals.Sound.play_cursor();
                return;
            }
            if (Globals.Input.click(Command.PAGELEFT) && duration < max) // Increase to Maximum
            {
                duration = max;
                Globals.Sound.play_cursor();
            }
        }

        public override void Draw()
        {
            base.Draw();

            if (visible)
            {
                // The left arrow stands for increasing, so it hides when the value is at max, and
                // the right arrow hides at min.
                if (duration != max)
                {
                    left_arrow.Draw(); // Draw up not available if it's maximum
                }
                if (duration != min)
                {
                    right_arrow.Draw(); // Draw down not available if it's minimum
                }

                // Both lines are 104 wide, which is the 128-pixel window less twice the 12-pixel
                // content inset, and both use alignment value 1.
                draw_text_now(0, 0, 104, 24, Vocab.guard_duration, 1);
                draw_text_now(0, 24, 104, 24, duration.ToString(), 1);
            }
        }
    }
}
