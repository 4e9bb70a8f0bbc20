/*
 * Keeps the game's numbered on/off switches in a dictionary where unset ids read as false, and
 * wraps a few fixed ids in named properties. It also copies some live settings into high-numbered
 * switches and back, so they are saved and restored with the switch data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ProjectOne
{
    public class Game_Switches
    {


        public SDictionary<Int32, bool> data;

        public bool _default_vkeyboard;
        /// <summary>
        /// Switch ids behind the named properties below.
        /// </summary>
        private const int _is_trial = 400;
        private const int _is_free = 549;
        private const int _disable_to_title = 487;
        private const int _show_followers = 100;
        private const int _show_caterpillar = 300;
        public Game_Switches()
        {
            data = new SDictionary<int, bool>();
            // The free flag starts on for a new instance.
            data[_is_free] = true;
        }

        public bool this[int switch_id]
        {
            get
            {
                Boolean data_ret = false;
                data.TryGetValue(switch_id, out data_ret);
                return data_ret;
            }
            // Writes to ids above 5000 are ignored, so those ids never enter the stored data.
            set
            {
                if( switch_id <= 5000 )
                    data[switch_id] = value;
            }
        }



        internal List<Int32> getAllKeys()
        {
            return data.Keys.ToList();
        }

        internal List<Boolean> getAllData()
        {
            return data.Values.ToList();
        }

        internal void binary_write( BinaryWriter bw )
        {
            this.data.Compact();
            ((Dictionary<int, bool>) this.data).binary_write( bw );
        }

        /// <summary>
        /// The constructor turns the free flag on, but assigning data afterwards replaces that
        /// dictionary, so only the saved values remain.
        /// </summary>
        internal static Game_Switches binary_read( BinaryReader br )
        {
            return new Game_Switches()
            {
                data = br.ReadDictionaryInt32Bool()
            };
        }

        public bool is_free
        {
            get
            {
                return this[_is_free];
            }
            set
            {
                this[_is_free] = value;
            }

        }

        public bool is_trial
        {
            get
            {
                return this[_is_trial];
            }
            set
            {
                this[_is_trial] = value;
            }
        }

        public bool disable_to_title
        {
            get
            {
                return this[_disable_to_title];
            }
            set
            {
                this[_disable_to_title] = value;
            }
        }

        public bool show_followers
        {
            get
            {
                return this[_show_followers];
            }
            set
            {
                this[_show_followers] = value;
            }
        }

        public bool show_caterpillar
        {
            get
            {
                return this[_show_caterpillar];
            }
            set
            {
                this[_show_caterpillar] = value;
            }
        }

        /// <summary>
        /// Copies the values stored by store_save_point back into live state. Switches 1000 to 1002
        /// read false when unset. The autolight fields keep their current values unless 1005 or
        /// 1006 exists.
        /// </summary>
        internal void restore_save_point()
        {
            this.show_followers = this[1000];
            this.show_caterpillar = this[1001];
            Globals.game_system.encounter_disabled = this[1002];
            if (data.ContainsKey( 1005 ) )
                Globals.AutolightSettings.enabled = data[1005];
            if (data.ContainsKey( 1006 ))
                Globals.AutolightSettings.character = data[1006];
        }

        /// <summary>
        /// Snapshots the followers, caterpillar, encounter and autolight settings into switches
        /// 1000 to 1006 for restore_save_point.
        /// </summary>
        internal void store_save_point()
        {
            this[1000] = this.show_followers;
            this[1001] = this.show_caterpillar;
            this[1002] = Globals.game_system.encounter_disabled;
            this[1005] = Globals.AutolightSettings.enabled;
            this[1006] = Globals.AutolightSettings.character;
        }
    }
}
