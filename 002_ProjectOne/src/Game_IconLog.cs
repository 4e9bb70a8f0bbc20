/*
 * A log that also shows a row of 24-pixel icon notifications along the top left of the map. Each
 * notification slides in, stays for its life, then slides out and is removed by Update.
 * Process_IconNotification keys notifications by procedure and node id: icons 4, 5 and 6 stay
 * until icon 0 is sent for the same key. PreCrashFlush writes a diagnostic block once and only
 * flushes on later calls.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Text;

namespace ProjectOne
{
    class Game_IconLog : Common.Log
    {
        public Game_IconLog(FileManager fm, string filename, bool binary_mode) : base(fm, filename, binary_mode) { }
        public void proc(string text) { log(text, Common.Log.Category.Info); }

        public Texture2D IconsetNetwork;
        private List<IconNotification> iconNotifications = new List<IconNotification>();

        /// <summary>
        /// The timers are in seconds and count down in order: time_in, then life, then time_out.
        /// </summary>
        class IconNotification
        {
            internal const float duration_transition = 0.2f;
            internal const float duration = 3f;
            internal int icon_id;
            internal int proc_id;
            internal int node_id;
            internal float time_in = duration_transition;
            internal float time_out = duration_transition;
            internal float life = duration;
            /// <summary>
            /// When false, life never decreases, so the icon stays shown.
            /// </summary>
            internal bool expires = true;

            public IconNotification(int icon_id, int procedure_id, int node_id, bool expires)
            {
                this.icon_id = icon_id;
                this.proc_id = procedure_id;
                this.node_id = node_id;
                this.expires = expires;
            }

            public void Update(float dt)
            {
                if (time_in > 0)
                {
                    time_in -= dt;
                }
                else
                {
                    if (life > 0)
                    {
                        // life only decreases for expiring notifications. Once life reaches 0,
                        // time_out starts counting down.
                        if (expires) life -= dt;
                    }
                    else
                    {
                        if (time_out > 0)
                        { time_out -= dt; }
                    }
                }
            }
        }

        bool initialized = false;
        bool CrashInfoAdded = false;

        internal void Init()
        {
            if (initialized) return;

            initialized = true;
        }

        internal void Update()
        {
            if (iconNotifications == null || Globals.Graphics == null) return;
            if (iconNotifications.Count > 0)
            {
                // Assumes one call per frame. At 60 fps, each call advances every timer by 1/60
                // second.
                var dt = 1f / (float)Globals.Graphics.frame_rate;
                for (int i = 0; i < iconNotifications.Count; i++)
                {
                    if (iconNotifications[i] != null)
                    { iconNotifications[i].Update(dt); }
                }
                // Entries are removed once their slide-out time is used up.
                iconNotifications.RemoveAll(i => { return i == null || i.time_out <= 0; });
            }
        }

        internal void Draw()
        {
            if (iconNotifications.Count > 0 && IconsetNetwork != null)
            {
                var dx = 0f;
                var dy = 0f;
                var sr = new Rectangle(0, 0, 24, 24);
                Globals.SpriteBatchBegin("GIC.Draw", DrawContext.Map, SpriteSortMode.FrontToBack);
                for (int i = 0; i < iconNotifications.Count; i++)
                {
                    var log = iconNotifications[i];
                    if (log != null)
                    {
                        // The icon sheet is read as five 24-pixel cells per row. For example, icon
                        // 7 maps to column 2, row 1, so the source is (48, 24).
                        sr.X = (log.icon_id % 5) * 24;
                        sr.Y = (log.icon_id / 5) * 24;
                        if (log.time_in > 0)
                        {
                            // Slides from 24 pixels above the screen down to 0 during time_in. It
                            // slides back up to -24 during time_out.
                            dy = MathHelper.Lerp(-24, 0, 1f - (log.time_in / IconNotification.duration_transition));
                        }
                        else if (log.life <= 0)
                        {
                            dy = MathHelper.Lerp(0, -24, 1f - (log.time_out / IconNotification.duration_transition));
                        }
                        else { dy = 0; }
                        Globals.SpriteBatch.Draw(IconsetNetwork, new Vector2(dx, dy), sr, Color.White);
                        // Icons are laid out left to right in list order, 24 pixels apart.
                        dx += 24;
                    }
                }
                Globals.SpriteBatch.End();
            }
        }

        internal void Process_IconNotification(int icon_id, int procedure_id, int node_id)
        {
            // Looks up an existing notification for the same procedure and node pair.
            var log = iconNotifications.Find(i => { return i.proc_id == procedure_id && i.node_id == node_id; });
            if (log == null)
            {
                // Icon 0 never creates a notification. It only ends an existing one.
                if (icon_id != 0)
                {
                    var expires = !(icon_id == 4 || icon_id == 5 || icon_id == 6);
                    var ni = new IconNotification(icon_id, procedure_id, node_id, expires);
                    iconNotifications.Add(ni);
                }
            }
            else
            {
                if (icon_id == 0)
                {
                    // Forces the slide-out to start on the next Update.
                    log.expires = true;
                    log.life = 0f;
                }
                else
                {
                    // The existing entry takes the new icon, and its expiry follows the same 4/5/6
                    // rule.
                    log.expires = !(icon_id == 4 || icon_id == 5 || icon_id == 6);
                    log.icon_id = icon_id;
                }
            }
        }

        internal void Add_IconNotification(int icon_id, float duration)
        {
            // Uses the key -2/-2 with a caller-given life in seconds.
            var ni = new IconNotification(icon_id, -2, -2, true);
            ni.life = duration;
            iconNotifications.Add(ni);
        }

        internal void PreCrashFlush()
        {
            // After the first crash report, later calls only flush.
            if (CrashInfoAdded)
            {
                Flush();
                return;
            }

            var diagnostic_data = new StringBuilder();
            diagnostic_data.AppendLine("=> Begin Crash Diagnostic Data =>");

            RPG.AccountPreferences p0 = RPG.Preferences.instance;
            if (p0 != null)
            { p0.AppendCrashInfos(diagnostic_data); }
            // Build and data version strings and language settings are added alongside the map and
            // player details.
            diagnostic_data.AppendLine("Sw: " + Globals.current_version_string);
            diagnostic_data.AppendLine("Data: " + Globals.data_version_string);
            diagnostic_data.AppendLine("VocabLang: " + Vocab.lang);
            diagnostic_data.AppendLine("BetaLang: " + Game_Temp.vocab_beta_lang);
            Game_Map m0 = Globals.game_map;
            if (m0 != null)
            { m0.AppendCrashInfos(diagnostic_data); }
            Game_Player p1 = Globals.game_player;
            if (p1 != null)
            { p1.AppendCrashInfos(diagnostic_data); }

            diagnostic_data.AppendLine("<= End Crash Diagnostic Data <=");

            log(diagnostic_data);
            Flush();
            CrashInfoAdded = true;
        }
    }
}
