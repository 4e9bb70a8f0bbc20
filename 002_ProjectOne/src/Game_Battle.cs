using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RPG;
namespace ProjectOne
{
    public class Game_Battle : Game_Set
    {
        /// <summary>
        /// Contructor which calls <see cref="initialize"/>.
        /// </summary>
        public Game_Battle()
        {
            initialize();
        }
        /// <summary>
        /// Called on by the constructor, resets variables.
        /// </summary>
        public void initialize()
        {
            this.screen = new Game_Screen();

            this.display_x = 0;
            this.display_y = 0;
        }

        /// <summary>
        /// Sets up a battle.  Loads the specified battle map and picks its passage table.  Calls
        /// <see cref="setup_events"/>, <see cref="setup_scroll"/> and
        /// <see cref="setup_parallax"/> after loading <paramref name="map_id"/>.
        /// </summary>
        /// <param name="map_id">Id of the battle map to load.</param>
        public void setup(int map_id)
        {
            this._map_id = map_id;
            if (this._map_id == 0)
            {
                Common.MyDebug.WriteLine(new Exception("INFORMATION : Game_Battle._map_id == 0 during loading,"
                      + " this can be a prequel to error Player resume location not set. Death map 0"));
            }
            // Picture 0 of the world map screen is erased before the battle map replaces the
            // previous one.
            Globals.game_map.screen.pictures[0].erase();
            // The previous battle map is disposed before loading, so only one is held at a time.
            if (Globals.data_battle != null)
                RPG.MC.Dispose(Globals.data_battle);
            Globals.LoadMap(this._map_id, out Globals.data_battle);//actual loading of the battle occurs here.

            // The passage table is chosen by id band: 151 and above use table 2, 85 to 150 and 76
            // use table 1, the rest table 0.
            int passageType = 0;
            if (map_id >= 151)
                passageType = 2;
            else if (map_id >= 85 || map_id == 76)
                passageType = 1;
            else
                passageType = 0;
            // These ids are forced back to table 0 whatever band they fall in.
            if(map_id == 287 || map_id == 288 
               || map_id == 314 || map_id == 321 
               || map_id == 322)
            {
                passageType = 0;
            }
            this.passages = Globals.data_system.passages[passageType];
            if (passages == null)
                throw new NullReferenceException("passages");
            // Events, scroll and parallax all read the map that was just loaded, so they must run
            // after it.
            this.setup_events();
            this.setup_scroll();
            this.setup_parallax();
        }


        public void setup_events()
        {
            // All three dictionaries are rebuilt on each setup, so events from the previous battle
            // are dropped.
            this.events = new SDictionary<int, Game_Event>();
            this.si_update_events = new SDictionary<int, Game_Event>();
            this.no_update_events = new SDictionary<int, Game_Event>();
            if (Globals.data_battle == null)
                throw new NullReferenceException("Globals.data_battle");
            if (Globals.data_battle.events == null)
                throw new NullReferenceException("Globals.data_battle.events");
            foreach (int key in Globals.data_battle.events.Keys)
            {
                RPG.Event eve = Globals.data_battle.events[key];
                this.setup_event(eve, false);
            }
        }

        /// <summary>
        /// Creates a <see cref="Game_Event"/> for <paramref name="eve"/> and registers it.
        /// Drawn, non-fixed events are updated every frame; the others are updated once here.
        /// </summary>
        /// <param name="eve">The map event to create a game event from.</param>
        /// <param name="user_created">Whether the event was created by the user.</param>
        private void setup_event(RPG.Event eve, bool user_created)
        {
            Game_Event ge = new Game_Event(this.map_id, eve);
            // Adding an event id twice throws, so ids in the map's event table must be unique.
            this.events.Add(eve.id, ge);
            if (eve.toDraw && !eve.isFixed)
                this.si_update_events.Add(eve.id, ge);
            else
            {
                ge.update();
                this.no_update_events.Add(eve.id, ge);
            }
        }

        /// <summary>
        /// Adjusts the scroll margins so the map is centered.
        /// </summary>
        public void setup_scroll()
        {
            // The margin is in 1/256-tile units: a map 20 tiles wide on a screen 17 tiles wide
            // gives (20 - 17) * 256 / 2 = 384.
            this.margin_x = (this.width - (int)Math.Floor((double)Globals.mapMaxWidth / 32.0))
            * 256 / 2;
            this.margin_y = (this.height - (int)Math.Floor((double)Globals.mapMaxHeight / 32.0))
            * 256 / 2;
        }

        public void setup_parallax()
        {
            this.parallax_name = this.map.parallax_name;
            this.parallax_loop_x = this.map.parallax_loop_x;
            this.parallax_loop_y = this.map.parallax_loop_y;
            this.parallax_sx = this.map.parallax_sx;
            this.parallax_sy = this.map.parallax_sy;
            this.parallax_x = 0;
            this.parallax_y = 0;
        }

        public void set_display_pos(int x, int y)
        {
            // Only positive values are wrapped into one map width; zero and negative values are
            // kept as given.
            if (x > 0)
                this.display_x = (x + map.width * 256) % (map.width * 256);
            else
                this.display_x = x;
            if (y > 0)
                this.display_y = (y + map.height * 256) % (map.height * 256);
            else
                this.display_y = y;
            // Parallax takes the unwrapped value, so it keeps moving past the map edge.
            this.parallax_x = x;
            this.parallax_y = y;
        }

        
        /// <summary>
        /// Calculate parallax in the x-direction from the width of <paramref name="bitmap"/>
        /// compared to the width of the map.
        /// </summary>
        /// <param name="bitmap">The parallax image.</param>
        /// <returns></returns>
        public int calc_parallax_x(Texture2D bitmap)
        {
            if (bitmap == null)
                return 0;
            // A looping parallax image scrolls at a fixed rate that does not depend on its size.
            if (this.parallax_loop_x)
                return this.parallax_x / 16;
            if (this.loop_horizontal)
                return 0;
            // 544 pixels is subtracted from both widths, so only the part that overflows that view
            // is scaled; if either is not wider, the image stays put.
            int bitmap_width = bitmap.Width - 544;
            int map_width = this.map.width * 32 - 544;
            if (bitmap_width <= 0 || map_width <= 0)
                return 0;
            // For example, parallax_x 800 with an overflow of 256 for the image and 512 for the
            // map gives 800 * 256 / 512 / 8 = 50.
            return (this.parallax_x * bitmap_width / map_width / 8);
        }


        /// <summary>
        /// Calculate parallax in the y-direction from the height of <paramref name="bitmap"/>
        /// compared to the height of the map.
        /// </summary>
        /// <param name="bitmap">The parallax image.</param>
        /// <returns></returns>
        public int calc_parallax_y(Texture2D bitmap)
        {
            if (bitmap == null)
                return 0;
            if (this.parallax_loop_y)
                return this.parallax_y / 16;
            if (this.loop_vertical)
                return 0;
            int bitmap_height = bitmap.Height - Globals.mapMaxHeight;
            int map_height = this.map.height * 32 - Globals.mapMaxHeight;
            if (bitmap_height <= 0 || map_height <= 0)
                return 0;
            return (this.parallax_y * bitmap_height / map_height / 8);
        }

        /// <summary>
        /// Returns the loaded battle map.  Overrides <see cref="Game_Set.map"/>.
        /// </summary>
        internal override RPG.Map map { get { return Globals.data_battle; } }
        internal int map_id { get { return _map_id; } }
        internal bool disable_dash { get { return Globals.data_battle.disable_dashing; } }
        internal int[] encounter_list { get { return Globals.data_battle.encounter_list; } }
        internal ShortTable data { get { return Globals.data_battle.Table; } }

        /// <summary>
        /// Wraps an x coordinate around the map when it loops horizontally.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <returns></returns>
        public int round_x(int x)
        {
            // Adding the width first keeps the result positive for x down to -width.
            if (this.loop_horizontal)
                return (x + this.width) % this.width;
            return x;
        }
        public int round_y(int y)
        {
            if (this.loop_vertical)
                return (y + this.height) % this.height;
            return y;
        }


        /// <summary>
        /// Returns the <see cref="Game_Event"/>'s positioned at the given location.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <returns>Returns a list of <see cref="Game_Event"/>'s.</returns>
        public List<Game_Event> events_xy(int x, int y)
        {
            List<Game_Event> enter = new List<Game_Event>();
            foreach (Game_Event ge in this.events.Values)
                if (ge.pos(x, y))
                    enter.Add(ge);
            return enter;
        }
        public void refresh()
        {
            if (this.map_id > 0)
            {
                foreach (Game_Event ge in this.events.Values)
                    ge.refresh();
            }
        }
        public bool valid(int x, int y)
        {
            return x >= 0 && x < this.width && y >= 0 && y < this.height;
        }
        public bool passable(int x, int y)
        {
            return this.passable(x, y, (byte)1);
        }
        public bool passable(int x, int y, byte flag)
        {
            // Tile events that are not above characters and not pass-through decide first; the
            // first one with a clear answer wins.
            foreach (Game_Event ge in this.events_xy(x, y))
                if (ge.tile_id != 0 && ge.priority_type <= 0 && !ge.through)
                {
                    int num1 = this.passages.data[ge.tile_id];
                    // Bit 16 marks a tile as not deciding passage, so the check falls through to
                    // the next layer.
                    if ((num1 & 16) != 16)
                    {
                        if ((num1 & (int)flag) == 0)
                            return true;
                        if ((num1 & (int)flag) == (int)flag)
                            return false;
                    }
                }
            // Layers are checked from top (2) to bottom (0); a missing tile value makes the cell
            // impassable.
            for (int index = 2; index >= 0; --index)
            {
                int? nullable1 = this.map.getValue(x, y, index);
                if (!nullable1.HasValue)
                    return false;
                int num1 = this.passages.data[nullable1.Value];
                if ((num1 & 16) != 16)
                {
                    if ((num1 & (int)flag) == 0)
                        return true;
                    if ((num1 & (int)flag) == (int)flag)
                        return false;
                }
            }
            // When every layer defers, the cell is impassable.
            return false;
        }


        public bool bush(int x, int y)
        {
            if (!this.valid(x, y))
                return false;
            else
            {
                // Bit 64 of the layer-1 tile's passage value marks a bush.
                return ((int)passages.data[this.map.getValue(x, y, 1)] & 64) == 64;
            }
        }

        public bool counter(int x, int y)
        {
            if (!this.valid(x, y))
                return false;
            else
            {
                // Bit 128 of the layer-0 tile's passage value marks a counter.
                return ((int)passages.data[this.map.getValue(x, y, 0)] & 128) == 128;
            }
        }
        
        public void update()
        {
            // Events are refreshed before being updated, so each frame runs with current event
            // state.
            this.refresh();
            this.update_events();     
            this.update_parallax();
            this.screen.update();
        }


        /// <summary>
        /// Part of the <see cref="update"/> series of methods.  Runs the battle update of every event.
        /// </summary>
        public void update_events()
        {
            foreach (Game_Event ge in this.events.Values)
                ge.battleUpdate();
        }


        /// <summary>
        /// Part of the <see cref="update"/> series of methods.  Scrolls looping parallax images.
        /// </summary>
        public void update_parallax()
        {
            // A looping image advances by four times its speed each frame.
            if (this.parallax_loop_x)
                this.parallax_x += this.parallax_sx * 4;
            if (this.parallax_loop_y)
                this.parallax_y += this.parallax_sy * 4;
        }
    }
}
