/*
 * Lets the player cycle difficulty, font, text colour, window gradient, music and sound volume and
 * stick sensitivity, writing each change straight into Globals.game_options (or InputHelper for
 * the stick) and applying it at once. Each frame Update turns input into a step of +1 or -1,
 * change moves the selected option by that step, Game_Options.apply pushes the options out, and
 * refresh rebuilds every row label from value. The rows table links the command window's index to
 * an option id, and every other method works on that id rather than on the index.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using RPG;

namespace ProjectOne
{
    /// <summary>
    /// Options from the pause menu: difficulty, font, text colour, window colour, music and sound
    /// volume (kept in Game_Options, so saved with the game) and the analog stick sensitivity.
    /// Each row takes its label and help from Vocab.options_names/options_helps at the index in
    /// rows (slot 10 is always the analog one). LEFT/RIGHT, or ACCEPT, changes the selected value
    /// and applies it at once.
    /// </summary>
    class Scene_Options : Scene_Base
    {
        /// <summary>
        /// An id added here needs its own case in both change and value, because value's default
        /// branch shows the stick sensitivity for any id it doesn't know.
        /// </summary>
        static readonly int[] rows = { 0, 1, 2, 3, 4, 5, 10 };
        /// <summary>
        /// Option 2 finds the current colour by equality with Fontc, so a colour missing from this
        /// list gives IndexOf -1: a step right lands on index 0 (wrap(0,5)), a step left on index 3
        /// (wrap(-2,5)).
        /// </summary>
        static readonly Color[] text_colors = { Color.White, new Color(255, 255, 160), new Color(160, 224, 255), new Color(255, 200, 150), new Color(190, 255, 170) };
        /// <summary>
        /// Window gradients, top and bottom; the first is the Game_Options default.
        /// </summary>
        static readonly Color[][] window_colors = {
            new[] { new Color(56, 72, 148), new Color(12, 16, 52) },
            new[] { new Color(148, 56, 64), new Color(52, 12, 16) },
            new[] { new Color(56, 132, 76), new Color(12, 44, 20) },
            new[] { new Color(100, 100, 100), new Color(20, 20, 20) },
            new[] { new Color(120, 64, 148), new Color(36, 12, 52) },
        };

        Window_Help help_window;
        Window_Command option_window;

        public override Screen_Type screen_type { get { return Screen_Type.MenuScreen; } }
        public override Scene_Type scene_type { get { return Scene_Type.Menu; } }

        public Scene_Options(bool returnToMap)
        {
            this.returnToMap = returnToMap;
            start();
        }

        public override void start()
        {
            help_window = new Window_Help();
            // The command texts start empty, one slot per entry of rows in a single column;
            // refresh fills them before anything else reads them.
            option_window = new Window_Command(544, new string[rows.Length], 1, 0, 0);
            option_window.setXY(0, help_window.rectangle.Bottom);
            option_window.index = 0;
            // Labels are filled before the windows start their slide-in.
            refresh();
            help_window.transitionBehav = TransitionBehaviour.top;
            option_window.transitionBehav = TransitionBehaviour.bottom;
            base.start();
        }

        public override void terminate()
        {
            help_window.Dispose();
            option_window.Dispose();
            base.terminate();
        }

        protected override void returnScene()
        {
            // Only when going back to the map does the backdrop fade from its current alpha to 0;
            // either way the scene is popped off the stack once the windows are out.
            if (returnToMap)
            {
                startA = backColor.A;
                targetA = 0;
            }
            onTransitionOutFinished = Globals.scene_stack_pop_last;
            StartTransitionOut();
        }

        public override void Update()
        {
            base.Update();
            // No option changes while the windows slide.
            if (transitioning) return;
            // Read before the window, whose cursor keys would use up the repeat timer.
            int step = Globals.Input.multiclick(Command.RIGHT) || Globals.Input.click(Command.ACCEPT) ? 1 : Globals.Input.multiclick(Command.LEFT) ? -1 : 0;
            option_window.Update();
            if (step != 0)
            {
                Globals.Sound.play_cursor();
                change(rows[option_window.index], step);
                // Apply runs after every change so the new font, colours or volume take effect at
                // once, and refresh then shows the new values.
                Globals.game_options.apply();
                refresh();
            }
            // The help text follows the highlighted row every frame; a missing entry shows as an
            // empty string.
            help_window.set_text(text(Vocab.options_helps, rows[option_window.index]));
            help_window.Update();
            update_return_scene();
        }

        static string text(string[] texts, int i)
        {
            // A null array, an index past the end or a null entry all give "", so row id 10 needs
            // at least eleven entries in the Vocab arrays to show text.
            return texts == null ? "" : texts.ElementAtOrDefault(i) ?? "";
        }

        static int wrap(int value, int count)
        {
            // A modulo that never goes negative, so stepping left from the first choice wraps to
            // the last: wrap(-1,3) = (-1+3)%3 = 2, and wrap(3,3) = 0.
            return (value % count + count) % count;
        }

        static void change(int option, int step)
        {
            var o = Globals.game_options;
            switch (option)
            {
                // Difficulty runs from -1 to 1, so it is shifted to 0..2 for wrap and back: from 1
                // a step right gives wrap(3,3)-1 = -1, and hard wraps to easy.
                case 0: o.Difficulty = wrap(o.Difficulty + 1 + step, 3) - 1; break;
                case 1: o.fontName = Game_Options.fontNames[wrap(Array.IndexOf(Game_Options.fontNames, o.fontName) + step, Game_Options.fontNames.Length)]; break;
                case 2: o.Fontc = text_colors[wrap(Array.IndexOf(text_colors, o.Fontc) + step, text_colors.Length)]; break;
                case 3:
                    // A gradient pair matches only when both colours match; no match gives -1 and
                    // behaves like the text colours above.
                    var pair = window_colors[wrap(Array.FindIndex(window_colors, c => c[0] == o.HiGradientc && c[1] == o.LowGradientc) + step, window_colors.Length)];
                    o.HiGradientc = pair[0];
                    o.LowGradientc = pair[1];
                    break;
                // Volumes move by 10 and stop at 0 and 100 instead of wrapping, so 100 plus a step
                // stays 100.
                case 4: o.bgm_volume = MathHelper.Clamp(o.bgm_volume + 10 * step, 0, 100); break;
                case 5: o.se_volume = MathHelper.Clamp(o.se_volume + 10 * step, 0, 100); break;
                // Rounding to one decimal keeps repeated 0.1 steps from drifting; 0.9 plus a step
                // rounds to 1.0 and is clamped back to 0.9.
                case 10: InputHelper.StickSensibility = MathHelper.Clamp((float)Math.Round(InputHelper.StickSensibility + 0.1f * step, 1), 0.1f, 0.9f); break;
            }
        }

        static string value(int option)
        {
            var o = Globals.game_options;
            switch (option)
            {
                case 0: return new[] { Vocab.easy, Vocab.normal, Vocab.hard }[wrap(o.Difficulty + 1, 3)];
                case 1: return o.fontName;
                // Shown as position out of count; a colour not in the list shows as 0/5.
                case 2: return string.Format("{0}/{1}", Array.IndexOf(text_colors, o.Fontc) + 1, text_colors.Length);
                case 3: return string.Format("{0}/{1}", Array.FindIndex(window_colors, c => c[0] == o.HiGradientc && c[1] == o.LowGradientc) + 1, window_colors.Length);
                case 4: return o.bgm_volume + "%";
                case 5: return o.se_volume + "%";
                default: return InputHelper.StickSensibility.ToString("0.0");
            }
        }

        void refresh()
        {
            // Every label is rewritten as "name: value", since one change can alter what any row
            // displays.
            for (int i = 0; i < rows.Length; i++)
                option_window.commands[i] = string.Format("{0}: {1}", text(Vocab.options_names, rows[i]), value(rows[i]));
        }
    }
}
