/*
 * Describes game commands as sets of analog-stick directions, keyboard keys and gamepad buttons.
 * Each private static getter builds a fresh list of default controls, and Setup merges it through
 * push with the player's key and button from Preferences.instance before handing it to the
 * constructor, which sorts the items by runtime type. Only BACKBUTTON exists after the static
 * constructor; every other static command stays null until Setup runs. So Setup must follow the
 * loading of Preferences.instance and come before any read of these commands, and calling it again
 * rebuilds them from the current preferences.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using RPG;

namespace ProjectOne
{
    public class Command
    {
        /// <summary>
        /// Filled only by the constructor; each list keeps the order in which its controls appeared
        /// in the input list.
        /// </summary>
        public List<Sticks> sticks = new List<Sticks>();
        /// <summary>
        /// Becomes true once any control given to the constructor equals Buttons.Back and is never
        /// cleared afterwards.
        /// </summary>
        public bool backButton = false;
        public List<Keys> keys = new List<Keys>();
        public List<Buttons> buttons = new List<Buttons>();

        #region Inputs

        /// <summary>
        /// Each getter returns a new list on every access, so Setup can extend it without changing
        /// the defaults that a later call sees.
        /// </summary>
        static List<object> _LEFT { get {
            var lst = new List<object>();
            lst.Add(Sticks.LeftStickLeft);
            return lst;
        } }
        static List<object> _RIGHT { get {
            var lst = new List<object>();
            lst.Add(Sticks.LeftStickRight);
            return lst;
        } }
        static List<object> _UP { get {
            var lst = new List<object>();
            lst.Add(Sticks.LeftStickUp);
            return lst;
        } }
        static List<object> _DOWN { get {
            var lst = new List<object>();
            lst.Add(Sticks.LeftStickDown);
            return lst;
        } }
        static List<object> _RUN { get {
            var lst = new List<object>();
            lst.Add(Keys.LeftShift);
            lst.Add(Sticks.RightStickRight);
            return lst;
        } }
        static List<object> _ACCEPT { get {
            var lst = new List<object>();
            lst.Add(Keys.Enter);
            lst.Add(Sticks.RightStickResting);
            return lst;
        } }
        static List<object> _BACK { get {
            var lst = new List<object>();
            lst.Add(Sticks.RightStickLeft);
            return lst;
        } }
        /// <summary>
        /// HELP, PAUSE, CTRL and SPACE have no default controls; after Setup they hold only what
        /// the preferences supply.
        /// </summary>
        static List<object> _HELP { get {
            var lst = new List<object>();
            return lst;
        } }
        static List<object> _PAUSE { get {
            var lst = new List<object>();
            return lst;
        } }
        static List<object> _CTRL { get {
            var lst = new List<object>();
            return lst;
        } }
        static List<object> _SPACE { get {
            var lst = new List<object>();
            return lst;
        } }
        static List<object> _PAGELEFT { get {
            var lst = new List<object>();
            lst.Add(Sticks.RightStickUp);
            return lst;
        } }
        static List<object> _PAGERIGHT { get {
            var lst = new List<object>();
            lst.Add(Sticks.RightStickDown);
            return lst;
        } }
        /// <summary>
        /// RightStickUp is also a default for PAGELEFT, and RightStickDown below is also a default
        /// for PAGERIGHT as well as SUBTRACT.
        /// </summary>
        static List<object> _ADD { get {
            var lst = new List<object>();
            lst.Add(Keys.Add);
            lst.Add(Sticks .RightStickUp);
            return lst;
        } }
        static List<object> _SUBTRACT { get {
            var lst = new List<object>();
            lst.Add(Keys.Subtract);
            lst.Add(Sticks.RightStickDown);
            return lst;
        } }

        /// <summary>
        /// All of these stay null until Setup assigns them.
        /// </summary>
        internal static Command LEFT;
        internal static Command RIGHT;
        internal static Command UP;
        internal static Command DOWN;
        internal static Command RUN;
        internal static Command BACK;
        internal static Command ACCEPT;
        internal static Command HELP;
        internal static Command PAUSE;
        internal static Command CTRL;
        internal static Command SPACE;
        internal static Command PAGELEFT;
        internal static Command PAGERIGHT;
        internal static Command ADD;
        internal static Command SUBTRACT;

        internal static Command BACKBUTTON;
        /// <summary>
        /// Runs before the type is first used, so BACKBUTTON is available even before Setup; it
        /// maps only the gamepad Back button, giving buttons [Back] and backButton true.
        /// </summary>
        static Command() {
            var lst = new List<object>();
            lst.Add(Buttons.Back);
            BACKBUTTON = new Command(lst);
        }

        /// <summary>
        /// Items that are not Sticks, Keys or Buttons, including null, are skipped silently. For
        /// example, [Keys.Enter, Sticks.RightStickResting, Buttons.A] gives keys [Enter], sticks
        /// [RightStickResting], buttons [A] and backButton false.
        /// </summary>
        public Command(List<object> controls)
        {
            foreach (var b in controls) {
                if (b is Sticks) sticks.Add((Sticks)b);
                else if (b is Keys) keys.Add((Keys)b);
                else if(b is Buttons) { backButton |= (Buttons)b == Buttons.Back; buttons.Add((Buttons)b); }
            }
        }
        #endregion

        /// <summary>
        /// Looks up each binding under a fixed name, and the BACK command reads the entry named
        /// BACK/MENU. ADD and SUBTRACT take no preference entries and keep only their defaults.
        /// </summary>
        public static void Setup() {
            LEFT = new Command(_LEFT.push(Preferences.instance.KKeys["LEFT"]).push(Preferences.instance.Btns["LEFT"]));
            RIGHT = new Command(_RIGHT.push(Preferences.instance.KKeys["RIGHT"]).push(Preferences.instance.Btns["RIGHT"]));
            UP = new Command(_UP.push(Preferences.instance.KKeys["UP"]).push(Preferences.instance.Btns["UP"]));
            DOWN = new Command(_DOWN.push(Preferences.instance.KKeys["DOWN"]).push(Preferences.instance.Btns["DOWN"]));
            RUN = new Command(_RUN.push(Preferences.instance.KKeys["RUN"]).push(Preferences.instance.Btns["RUN"]));
            BACK = new Command(_BACK.push(Preferences.instance.KKeys["BACK/MENU"]).push(Preferences.instance.Btns["BACK/MENU"]));
            ACCEPT = new Command(_ACCEPT.push(Preferences.instance.KKeys["ACCEPT"]).push(Preferences.instance.Btns["ACCEPT"]));
            HELP = new Command(_HELP.push(Preferences.instance.KKeys["HELP"]).push(Preferences.instance.Btns["HELP"]));
            PAUSE = new Command(_PAUSE.push(Preferences.instance.KKeys["PAUSE"]).push(Preferences.instance.Btns["PAUSE"]));
            CTRL = new Command(_CTRL.push(Preferences.instance.KKeys["CTRL"]).push(Preferences.instance.Btns["CTRL"]));
            SPACE = new Command(_SPACE.push(Preferences.instance.KKeys["SPACE"]).push(Preferences.instance.Btns["SPACE"]));
            PAGELEFT = new Command(_PAGELEFT.push(Preferences.instance.KKeys["PAGELEFT"]).push(Preferences.instance.Btns["PAGELEFT"]));
            PAGERIGHT = new Command(_PAGERIGHT.push(Preferences.instance.KKeys["PAGERIGHT"]).push(Preferences.instance.Btns["PAGERIGHT"]));
            ADD = new Command(_ADD);
            SUBTRACT = new Command(_SUBTRACT);
        }
    }
}
