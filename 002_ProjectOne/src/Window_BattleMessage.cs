/*
 * A battle log window that keeps its text as a list of lines. add_instant_text appends a line,
 * replace_instant_text swaps the newest one, and back_one and back_to trim from the end, each
 * calling Update afterwards. Every add or replace extends the life counter by 240. The window
 * starts fully open at z 190, and draw_line renders one stored line in its own row.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RPG;

namespace ProjectOne
{
    internal class Window_BattleMessage : Window_Message
    {
        public List<string> lines;
        private int life;

        public Window_BattleMessage()
        {
            initialize();
        }

        public void initialize()
        {
            initialize(false, false);
            // Starting at openness 255 makes the window fully open at once instead of animating
            // open.
            openness = 255;
            z = 190;

            lines = new System.Collections.Generic.List<string>();
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public override void Update()
        {
            base.Update();
        }

        public override void open()
        {
            base.open();
        }

        public override void close()
        {
        }

        public void clear()
        {
            lines.Clear();
            base.Update();
        }

        public int line_number
        {
            get { return lines.Count; }
        }

        public void back_one()
        {
            lines.pop();
            Update();
        }

        public void back_to(int line_number)
        {
            // Trims until at most line_number lines remain; a count already at or below it leaves
            // the list untouched.
            while (lines.Count > line_number)
                lines.pop();
            Update();
        }

        public void add_instant_text(string text)
        {
            lines.Add(text);
            life += 240; // 4 seconds
            Update();
        }

        // Replaces the last instant text sent
        public void replace_instant_text(string text)
        {
            // Life grows by 240 here too, so a replacement extends the display time just as a new
            // line does.
            life += 240;
            lines.pop();
            lines.Add(text);
            Update();
        }

        public string last_instant_text
        {
            get { return ""; }
        }

        public void refresh()
        {
        }

        public override void Draw()
        {
            if (visible)
                base.Draw();
        }

        public void draw_line(int index)
        {
            // Builds the row rectangle for line index: 4 pixels in from the left, index * WLH down
            // and 8 pixels narrower than contents, so index 2 starts at y = 2 * WLH.
            Rectangle textrect = new Rectangle(0, 0, 0, 0);
            textrect.X += 4;
            textrect.Y += index * WLH;
            textrect.Width = contents.Width - 8;
            textrect.Height = WLH;
            fontColor = normal_color;
            draw_text_now(textrect.X, textrect.Y, textrect.Width, textrect.Height, lines[index]);
        }
    }
}
