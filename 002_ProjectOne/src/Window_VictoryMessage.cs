using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ProjectOne
{
    /// <summary>
    /// The line an actor says under the victory window: the speaker's face on the left and the
    /// text wrapped to the rest of the window. Window_Victory and Scene_Battle set both fields
    /// when a phase starts; a null actor or text leaves that part out.
    /// </summary>
    class Window_VictoryMessage : Window_Base
    {
        public Game_Actor actor;
        public string text;

        public Window_VictoryMessage()
        {
            initialize(new Rectangle(0, 240, 544, 176));
        }

        public override void Draw()
        {
            base.Draw();
            if (!visible)
                return;
            int x = WLH / 2;
            if (actor != null)
            {
                draw_actor_face(actor.actor, x, WLH / 2, 128);
                x += 128 + WLH / 2;
                fontColor = system_color;
                draw_text_now(x, WLH / 2, rectangle.Width - x - WLH, WLH, actor.loc_name);
            }
            if (string.IsNullOrEmpty(text))
                return;
            fontColor = normal_color;
            int y = WLH / 2 + (actor != null ? WLH : 0);
            foreach (string line in wrap(text, rectangle.Width - x - WLH))
            {
                if (y + WLH > rectangle.Height - WLH / 2)
                    break;
                draw_text_now(x, y, rectangle.Width - x - WLH, WLH, line);
                y += WLH;
            }
        }

        /// <summary>
        /// Breaks the text at spaces so that each line fits the width; explicit line breaks are
        /// kept. A single word wider than the line is left whole and shrunk when drawn.
        /// </summary>
        static List<string> wrap(string text, int width)
        {
            List<string> lines = new List<string>();
            foreach (string paragraph in text.Replace("\\n", "\n").Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && Globals.Fonts[0].MeasureString(candidate).X > width)
                    {
                        lines.Add(line);
                        line = word;
                    }
                    else
                        line = candidate;
                }
                lines.Add(line);
            }
            return lines;
        }
    }
}
