/*
 * Keeps the player's preferences in one shared AccountPreferences instance and stores them in
 * Options.rvdata through FileTools.Saves. Load replaces the instance with one read from the file,
 * or falls back to defaults when reading fails. Save writes it back only once a button map exists.
 * The static properties forward to the instance, clamp the scale and opacity steps and recompute
 * the derived inputScale and touchOpacity, so Load or SetToDefault must set instance before they
 * are used.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework.Input;

using Microsoft.Xna.Framework;

namespace RPG
{
    public static class Preferences
    {
        private static AccountPreferences _instance;
        public static AccountPreferences instance
        {
            get { return _instance; }
            set { _instance = value; }
        }
        private static float _baseInputScale = 1;
        /// <summary>
        /// Replaces the whole ignore map and saves at once, so the cleared state survives a
        /// restart.
        /// </summary>
        public static void clear_ignore_messages()
        {
            instance.broadcast_message_ignore = new SDictionary<string, DateTime>();
            Save();
        }

        public static bool run = false;

        /// <summary>
        /// Indexed by favored_language - 1; entries line up position by position with all_locales
        /// and all_language_names.
        /// </summary>
        public static string[] all_languages =
        {
            "eng",
            "ita",
            "rus",
            "spa",
            "ger",
            "cn",
        };

        public static string[] all_locales =
        {
            "en",
            "it",
            "ru",
            "es",
            "de",
            "cn",
        };

        public static string[] all_language_names =
        {
            "English",
            "Italian",
            "Russian",
            "Spanish",
            "Deutsch",
            "Simp. Chinese"
        };

        /// <summary>
        /// Seven choices: the six languages plus favored_language 0, which follows the device
        /// culture.
        /// </summary>
        public static int max_languages = all_languages.Length + 1;

        public static bool IsMuted
        {
            get { return instance._isMuted; }
            set { instance._isMuted = value; }
        }

        /// <summary>
        /// Matches on the start of the culture name: "de-AT" gives "ger", "zh-TW" gives "cn", and
        /// any unlisted culture gives "eng".
        /// </summary>
        public static string CultureToSupportedCulture()
        {
            var c = global::System.Globalization.CultureInfo.CurrentCulture;
            string n = c.Name;
            if (n.StartsWith("it"))
                return "ita";
            else if (n.StartsWith("ru"))
                return "rus";
            else if (n.StartsWith("es"))
                return "spa";
            else if (n.StartsWith("de"))
                return "ger";
            else if (n.StartsWith("zh") || n.StartsWith("cn"))
                return "cn";
            else
                return "eng";
        }

        public static string active_language_string
        {
            get
            {
                if (instance.favored_language == 0)
                {
                    return CultureToSupportedCulture();
                }
                else
                {
                    // For example, favored_language 3 reads all_languages[2], "rus".
                    return all_languages[instance.favored_language - 1];
                }
            }
        }

        public static List<Point> resolutions = new List<Point>
        {
            new Point(768,480),
            new Point(768,448),
            new Point(768,480),
            new Point(1920, 1080),
            new Point(1366,768),
            new Point(1280,1024),
            new Point(1680,1050),
            new Point(1600,900),
            new Point(1440,900),
            new Point(1024,768),
            new Point(1280,800),
            new Point(1920,1200),
            new Point(1360,768),
            new Point(1280,720),
            new Point(1152,864),
            new Point(2560,1140),
            new Point(1280,768),
            new Point(1280,960),
            new Point(1600,1200),
            new Point(1024,600),
            new Point(800,600),
            new Point(640,480),
            new Point(544,416),
            new Point(480,320)
        };

        internal static void SetToDefault()
        {
            // Reuses an existing instance, and setToDefault resets only the layout, the controls
            // and a missing user id, so fields such as favored_language keep their values.
            instance = instance ?? new AccountPreferences(0);

            instance.setToDefault();
            IsMuted = false;
        }

        /// <summary>
        /// Returns false when the file can't be opened or its fixed leading part can't be read;
        /// stretch is turned on either way.
        /// </summary>
        public static bool Load()
        {
            try
            {
                try_load_options();

                instance.stretch = true;
                return true;
            }
            catch (Exception)
            {
                // try_load_options has already swapped in a new instance before reading, so after
                // a failed read the partly filled instance is the one SetToDefault resets.
                SetToDefault();
                instance.stretch = true;
                return false;
            }
        }

        public static void Save()
        {
            try
            {
                // binary_write enumerates Btns, so nothing is written until controls have been
                // loaded or set to defaults; any failure is swallowed.
                if (instance.Btns != null)
                {
                    try_save_options();
                }
            }
            catch (Exception)
            {
                // File is read only or inaccessible for some reason
            }
        }

        public static void try_save_options()
        {
            foreach (String filename in new String[] { "Options" })
            {
                String file = String.Format("{0}.{1}", filename, "rvdata");
                // The old file is deleted first, so if creating the new one fails there is no
                // options file at all.
                FileTools.Saves.DeleteFile(file);
                using (var stream = FileTools.Saves.CreateFile(file))
                {
                    using (var outStream = new BinaryWriter(stream))
                    {
                        instance.binary_write(outStream);
                    }
                }
            }
        }

        internal static void try_load_options()
        {
            var file = String.Format("{0}.{1}", "Options", "rvdata");
            using (BinaryReader readStream = FileTools.Saves.OpenStreamBinaryRead(file))
            {
                // A new instance is created before reading, so values from the previous instance
                // never carry over.
                instance = new AccountPreferences(0);
                instance.binary_read(readStream);
                IsMuted = instance._isMuted;
                // inputScale and touchOpacity are not in the file; assigning through these
                // properties clamps the stored steps and recomputes both.
                inputScaleX = instance._inputScaleX;
                touchOpacityX = instance._touchOpacityX;
            }
        }

        /// <summary>
        /// For example, with _inputScaleX = 12 and a base of 2, inputScale becomes 1.2 * 2 = 2.4.
        /// </summary>
        public static float baseInputScale
        {
            set
            {
                _baseInputScale = value;
                instance.inputScale = (instance._inputScaleX / 10.0f) * _baseInputScale;
            }
        }

        public static int inputScaleX
        {
            get { return instance._inputScaleX; }
            // Steps are clamped to 5..15, so 20 becomes 15 and gives inputScale = 1.5 times the
            // base scale.
            set { instance._inputScaleX = Math.Max(Math.Min(15, value), 5); instance.inputScale = (instance._inputScaleX / 10.0f) * _baseInputScale; }
        }

        public static int touchOpacityX
        {
            get { return instance._touchOpacityX; }
            // Steps are clamped to 3..10, and integer division gives the byte: step 7 gives 7 *
            // 255 / 10 = 178, and step 10 gives 255.
            set { instance._touchOpacityX = Math.Max(Math.Min(10, value), 3); instance.touchOpacity = (byte)Math.Min(Math.Max(0, instance._touchOpacityX * 255 / 10), 255); }
        }

        public static float overscanSizePercent
        {
            get { return 0f; }
        }

        /// <summary>
        /// The device's own input scale (from its screen density); the chosen inputScaleX scales it.
        /// </summary>
        public static float PlatformInputScale
        {
            get { return _baseInputScale; }
            // Goes through the baseInputScale setter so that inputScale is recomputed; instance
            // must already exist.
            set { baseInputScale = value; }
        }

        /// <summary>
        /// Drops the loaded preferences when the game closes; Load reads them again.
        /// </summary>
        public static void Destroy()
        {
            _instance = null;
        }
    }

    /// <summary>
    /// Fixed and Default both equal OnScreen, while a new AccountPreferences starts in TwoFingers.
    /// </summary>
    public enum TouchMode
    {
        OnScreen,
        TwoFingers,
        OneFinger,
        Buttons,
        Fixed = OnScreen,
        Default = OnScreen
    }

    /// <summary>
    /// One player's settings, key and button maps, and ignored broadcast messages, together with
    /// their binary layout. The read side accepts files that end early: only the leading fields and
    /// the two control maps are required.
    /// </summary>
    public class AccountPreferences : IBinarizable
    {
        public bool check_online_messages = true;
        public SDictionary<string, DateTime> broadcast_message_ignore;
        public float inputScale = 1;
        public bool fullscreen;
        public bool stretch = true;
        public int resolution;
        public int favored_language = 0;

        /// <summary>
        /// Input scale in tenths: 10 means 1.0 times the platform scale.
        /// </summary>
        public int _inputScaleX = 10;

        /// <summary>
        /// Touch opacity in tenths of 255.
        /// </summary>
        public int _touchOpacityX = 10;
        public byte touchOpacity = 255;

        public string _user_id;
        public int resX = 768;
        public int resY = 480;
        public bool CutWidth = true;

        public bool _isMuted = false;

        public TouchMode touchMode = TouchMode.TwoFingers;

        public bool showChangeLog = true;

        /// <summary>
        /// True drops the fixed 60 FPS timestep.
        /// </summary>
        public bool fastRefreshMode;

        /// <summary>
        /// True when the chosen language is the one detected from the device culture.
        /// </summary>
        public bool favored_language_autodetect;

        public Dictionary<string, Keys> KKeys;

        public Dictionary<string, Buttons> Btns;

        /// <summary>
        /// The order of this dictionary fixes the order of the key values in the file, because
        /// binary_read walks these names.
        /// </summary>
        public static Dictionary<string, Keys> DefaultKKeys = new Dictionary<string, Keys>
        {
             {"LEFT", Keys.Left},
            { "RIGHT", Keys.Right},
            { "UP", Keys.Up},
            { "DOWN", Keys.Down},
            { "RUN", Keys.A},
            { "BACK/MENU", Keys.X},
            { "ACCEPT", Keys.Z},
            { "HELP", Keys.F1},
            { "PAUSE", Keys.Escape },
            { "CTRL", Keys.LeftControl},
            { "SPACE", Keys.Space },
            { "PAGELEFT", Keys.PageUp },
            { "PAGERIGHT", Keys.PageDown }
        };

        public static Dictionary<string, Buttons> DefaultBtns = new Dictionary<string, Buttons>
        {
            { "LEFT", Buttons.DPadLeft },
            { "RIGHT", Buttons.DPadRight },
            { "UP", Buttons.DPadUp },
            { "DOWN", Buttons.DPadDown },
            { "RUN", Buttons.X },
            { "BACK/MENU", Buttons.B },
            { "ACCEPT", Buttons.A },
            { "HELP", Buttons.Y },
            { "PAUSE", Buttons.Start },
            { "CTRL", Buttons.LeftTrigger },
            { "SPACE", Buttons.RightTrigger },
            { "PAGELEFT", Buttons.LeftShoulder },
            { "PAGERIGHT", Buttons.RightShoulder }
        };

        /// <summary>
        /// account_number is not used; KKeys and Btns stay null until binary_read or setToDefault
        /// fills them.
        /// </summary>
        public AccountPreferences(int account_number)
        {
        }

        /// <summary>
        /// Layout: four display and language fields, the mute flag, one Int32 per key and per
        /// button, the ignore map, the input settings, one bool slot, the resolution, the user id,
        /// and then four trailing fields that binary_read treats as optional.
        /// </summary>
        public void binary_write(BinaryWriter bw)
        {
            bw.Write(fullscreen);
            bw.Write(stretch);
            bw.Write(resolution);
            bw.Write(favored_language);
            bw.Write(CutWidth);
            bw.Write(_isMuted);

            // Only values are written, in KKeys order; binary_read assigns them to DefaultKKeys
            // names in that order, so KKeys must hold the same names in the same order for a
            // faithful round trip.
            foreach (var key in KKeys.Keys)
            {
                bw.Write((Int32)KKeys[key]);
            }

            foreach (var key in Btns.Keys)
            {
                bw.Write((Int32)Btns[key]);
            }

            // A null ignore map is written as an empty one, count 0.
            if (broadcast_message_ignore == null)
                broadcast_message_ignore = new SDictionary<string, DateTime>();

            bw.Write(broadcast_message_ignore.Keys.Count);
            foreach (var k in broadcast_message_ignore.Keys)
            {
                bw.Write(k);
                // ToBinary keeps the DateTime Kind, which FromBinary restores on read.
                bw.Write(broadcast_message_ignore[k].ToBinary());
            }

            bw.Write(check_online_messages);
            bw.Write(_inputScaleX);
            bw.Write(_touchOpacityX);

            // binary_read reads this bool and discards it, which keeps the later fields at their
            // positions.
            bw.Write(false);

            bw.Write(resX);
            bw.Write(resY);
            // BinaryWriter.Write(string) throws on null, so _user_id must be set; setToDefault and
            // the read fallback assign a new Guid when it is missing.
            bw.Write(_user_id);

            bw.Write((int)touchMode);

            bw.Write(showChangeLog);
            bw.Write(fastRefreshMode);
            bw.Write(favored_language_autodetect);

            bw.Flush();
        }

        public void binary_read(BinaryReader br)
        {
            fullscreen = br.ReadBoolean();
            stretch = br.ReadBoolean();
            resolution = br.ReadInt32();
            favored_language = br.ReadInt32();
            CutWidth = br.ReadBoolean();
            _isMuted = br.ReadBoolean();

            // restore button configuration
            KKeys = new Dictionary<string, Keys>();
            foreach (var name in DefaultKKeys.Keys)
            {
                var r = (Keys)br.ReadInt32();
                // A stored zero falls back to the default key for that name.
                KKeys[name] = (r == (Keys)0) ? DefaultKKeys[name] : r;
            }

            Btns = new Dictionary<string, Buttons>();
            foreach (var name in DefaultBtns.Keys)
            {
                var r = br.ReadInt32();
                // The same rule applies to buttons: zero takes the default from DefaultBtns.
                Btns[name] = (r == 0) ? DefaultBtns[name] : (Buttons)r;
            }

            broadcast_message_ignore = new SDictionary<string, DateTime>();
            // Everything from here on may be missing; a failure keeps the fields already read and
            // leaves the rest at their current values.
            try
            {
                var ignores = br.ReadInt32();
                for (int i = 0; i < ignores; ++i)
                {
                    var msg = br.ReadString();
                    var durT = DateTime.FromBinary(br.ReadInt64());
                    broadcast_message_ignore[msg] = durT;
                }
                check_online_messages = br.ReadBoolean();
                _inputScaleX = br.ReadInt32();
                _touchOpacityX = br.ReadInt32();
                br.ReadBoolean();
                resX = br.ReadInt32();
                resY = br.ReadInt32();
                _user_id = br.ReadString();
                // Each trailing field is read only when br.IsEOF() is false; otherwise it keeps
                // its initializer, for example touchMode stays TwoFingers.
                if (!br.IsEOF())
                    touchMode = (TouchMode)br.ReadInt32();
                if (!br.IsEOF())
                    showChangeLog = br.ReadBoolean();
                if (!br.IsEOF())
                    fastRefreshMode = br.ReadBoolean();
                if (!br.IsEOF())
                    favored_language_autodetect = br.ReadBoolean();
            }
            catch
            {
                // The user id is the only field repaired here, and only when the read stopped
                // before reaching it.
                if (_user_id == null)
                    _user_id = Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Leaves language, input and message settings as they are.
        /// </summary>
        public void setToDefault()
        {
            fullscreen = false;
            CutWidth = true;
            stretch = true;
            resolution = 0;

            restore_key_controls();
            restore_btn_controls();

            if (_user_id == null)
                _user_id = Guid.NewGuid().ToString();
        }

        public void restore_key_controls()
        {
            KKeys = new Dictionary<string, Keys>();
            // restore button configuration
            foreach (var name in DefaultKKeys.Keys)
            {
                KKeys[name] = DefaultKKeys[name];
            }
        }

        public void restore_btn_controls()
        {
            Btns = new Dictionary<string, Buttons>();
            foreach (var name in DefaultBtns.Keys)
            {
                Btns[name] = DefaultBtns[name];
            }
        }

        /// <summary>
        /// Copies the entries into a new map, so later changes to the caller's dictionary don't
        /// reach Btns.
        /// </summary>
        public Dictionary<String, Buttons> new_btn_controls
        {
            set
            {
                Btns = new Dictionary<string, Buttons>();
                foreach (var name in value.Keys)
                {
                    Btns[name] = value[name];
                }
            }
        }

        public Dictionary<string, Keys> new_key_controls
        {
            // The copy constructor gives the same separation for KKeys.
            set { KKeys = new Dictionary<string, Keys>(value); }
        }

        /// <summary>
        /// Adds the settings that matter when reading a crash report.
        /// </summary>
        public void AppendCrashInfos(StringBuilder sb)
        {
            sb.AppendLine("Preferences:");
            sb.AppendLine(String.Format("Lang:{0} Res:{1}x{2} Full:{3} Touch:{4} Muted:{5} Fast:{6}",
                favored_language, resX, resY, fullscreen, touchMode, _isMuted, fastRefreshMode));
        }
    }
}
