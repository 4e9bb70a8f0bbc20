/*
 * Shows a scrollable six-line view of the shared battle log in a 544x128 window. When the log
 * reports a new line, the view jumps to the newest six lines and clears the flag; otherwise Up and
 * Down scroll one line at a time. The new-line check comes first, so scroll input is ignored on
 * that frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectOne
{
    class Window_Log : Window_Base
    {
        private int currentLine;

        private List<string> texts
        {
            get
            {
                return Globals.game_battlelog.GetLines(Math.Max(currentLine, 0), 6);
            }
        }

        public Window_Log()
        {
            initialize();
        }

        public void initialize()
        {
            base.initialize(new Rectangle(128, 128, 544, 128));
            back_opacity = 255;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public override void Update()
        {
            if (Globals.game_battlelog.newline)
            {
                currentLine = Globals.game_battlelog.lines - 6;
                Globals.game_battlelog.newline = false;
            }
            else if (Globals.Input.multiclick(Command.UP))
            {
                currentLine = Math.Max(currentLine - 1, 0);
            }
            else if (Globals.Input.multiclick(Command.DOWN))
            {
                currentLine = Math.Min(currentLine + 1, Globals.game_battlelog.lines - 6);
            }

            z = 190;

            base.Update();
        }

        public override void Draw()
        {
            if (visible)
            {
                base.Draw();

                const int w = 544;
                int line = 0;
                foreach (string text in texts)
                {
                    if (text != null)
                        draw_text_now(WLH / 2, WLH / 2 + line, w, 24, text, 0, 0.75f);
                    line += WLH * 3 / 4; 
                }
            }
        }
    }
}
