/*
 * Holds per-session values: the next scene to switch to, map audio, a battle callback, shop and
 * naming input, menu and debug positions, and a background image. Changing in_battle also repoints
 * Globals.game_set, so code using it reaches the battle state or the map state accordingly.
 */
using System;
using System.Collections.Generic;

using RPG;

using Microsoft.Xna.Framework.Graphics;


namespace ProjectOne
{
    class Game_Temp
    {
        private string _v;
        public string next_scene
        {
            get { return _v; }
            set { _v = value; }
        }
        public BGM map_bgm;
        public BGS map_bgs;
        public int common_event_id;
        public Boolean in_battle
        {
            get
            {
                return _in_battle;
            }
            // Setting true points Globals.game_set at the battle state and false at the map state,
            // before the flag is stored.
            set
            {
                if (value)
                {
                    Globals.game_set = Globals.game_battle;
                }
                else
                {
                    Globals.game_set = Globals.game_map;
                }
                this._in_battle = value;
            }
        }
        public Boolean show_passages = true;
        public Action<int> battle_proc;
        public List<int[]> shop_goods;
        public Boolean shop_purchase_only;
        public int name_actor_id;
        public int name_max_char;
        public Boolean menu_beep;
        public int last_file_index;
        public int debug_top_row;
        public int debug_index;
        public Texture2D background_bitmap;
        public bool arena_mode;

        private Boolean _in_battle;

        public Game_Temp()
        {
            initialize();
        }

        /// <summary>
        /// Resets the scene fields. Because it sets in_battle to false, it also points
        /// Globals.game_set at Globals.game_map. show_passages and arena_mode are left as they are.
        /// </summary>
        public void initialize()
        {
            next_scene = null;
            map_bgm = null;
            map_bgs = null;
            common_event_id = 0;
            in_battle = false;
            battle_proc = null;
            shop_goods = null;
            shop_purchase_only = false;
            name_actor_id = 0;
            name_max_char = 0;
            menu_beep = false;
            last_file_index = 0;
            debug_top_row = 0;
            debug_index = 0;
            background_bitmap = null;
        }

        public static string vocab_beta_lang;

        /// <summary>
        /// Never below 1: an episode_number of 0 or less reads as 1.
        /// </summary>
        public int episode
        {
            get
            {
                return Math.Max(Globals.game_variables.episode_number, 1);
            }
        }
    }
}
