/*
 * Holds the live state of the current map: the screen, display and parallax position, events split
 * into per-frame and static sets, the common events, the vehicles and an event interpreter. It
 * reads most tile and map settings straight from Globals.data_map, which setup disposes and
 * reloads for a new map id. setup then chooses the passage table, refreshes vehicles, builds the
 * event dictionaries and resets scroll and parallax, in that order. update is called each frame
 * and drives refresh, scrolling, events, vehicles and parallax. binary_write and binary_read save
 * and restore this state as a fixed field sequence, and each must mirror the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RPG;

namespace ProjectOne
{

    public class Game_Map : Game_Set, IBinarizable
    {
        /// <summary>
        /// Runs map-level command lists; setup_levelup replaces its contents, and the map_id setter
        /// clears it.
        /// </summary>
        internal Game_Interpreter interpreter;
        /// <summary>
        /// Sized to Globals.data_common_events.Length by CreateEventDictionaries and filled one
        /// entry per index by setup_events; update_events updates every entry each frame.
        /// </summary>
        private Game_CommonEvent[] common_events;
        /// <summary>
        /// setup and initialize create three slots (boat, ship, airship); binary_read instead takes
        /// the length from the stream and leaves absent entries null.
        /// </summary>
        public Game_Vehicle[] vehicles;
        /// <summary>
        /// Set elsewhere to ask update for a full event refresh on the next frame; refresh clears
        /// it.
        /// </summary>
        public bool need_refresh;
        /// <summary>
        /// Scroll direction code for update_scroll: 2 scrolls down, 4 left, 6 right and 8 up; any
        /// other value moves nothing.
        /// </summary>
        private int scroll_direction;
        /// <summary>
        /// Remaining scroll distance in display units (256 per tile); scrolling stays true while it
        /// is above zero.
        /// </summary>
        private int scroll_rest;
        /// <summary>
        /// Exponent, not a step: update_scroll moves 2^scroll_speed units per frame, so 4 gives 16.
        /// </summary>
        private int scroll_speed;
        public static bool debug_encounter_disabled;
        internal bool spriteset_need_character_refresh;

        /// <summary>
        /// Writes the map id and, when there is an interpreter, its own crash details into the
        /// report buffer.
        /// </summary>
        internal void AppendCrashInfos(StringBuilder sb)
        {
            sb.AppendLine("Game_Map:");
            sb.AppendLine($"Id:{this._map_id}");

            if (this.interpreter != null)
            {
                this.interpreter.AppendCrashInfos(sb);
            }
        }

        public Game_Map()
        {
            this.initialize();
        }

        public void binary_read(BinaryReader br)
        {
            // Resets screen, interpreter and vehicles first; everything after overwrites them from
            // the stream in the same order binary_write wrote them.
            this.initialize();
            Game_Screen a_ = new Game_Screen();
            a_.binary_read(br);
            this.screen = a_;
            this.display_x = br.ReadInt32();
            this.display_y = br.ReadInt32();
            // A leading bool marks whether a parallax name follows, matching the null check in
            // binary_write.
            if (br.ReadBoolean() == true)
            {
                this.parallax_name = br.ReadString();
            }
            // Events arrive as a list of keys, then a count, then one presence flag per entry
            // followed by the event data when the flag is true; keys and values are paired by
            // position.
            List<int> event_keys = br.ReadListInt32();
            int count = br.ReadInt32();
            List<Game_Event> event_vals = new List<Game_Event>(count);
            for (int e = 0; e < count; e++)
            {
                if (br.ReadBoolean())
                {
                    Game_Event game_Event = new Game_Event();
                    game_Event.binary_read(br);
                    event_vals.Add(game_Event);
                }
                else
                {
                    event_vals.Add(null);
                }
            }
            this.events = new SDictionary<int, Game_Event>();
            this.si_update_events = new SDictionary<int, Game_Event>();
            this.no_update_events = new SDictionary<int, Game_Event>();
            for (int i = 0; i < event_vals.Count; i++)
            {
                // Null entries and events without an RPG.Event are dropped; the rest are sorted as
                // in setup_event: drawn, non-fixed events update every frame, all others go to
                // no_update_events.
                if (event_vals[i] != null && event_vals[i].eve != null)
                {
                    this.events[event_keys[i]] = event_vals[i];
                    if (event_vals[i].eve.toDraw == true && event_vals[i].eve.isFixed == false)
                    {
                        this.si_update_events[event_keys[i]] = event_vals[i];
                    }
                    else
                    {
                        this.no_update_events[event_keys[i]] = event_vals[i];
                    }
                }
            }
            count = br.ReadInt32();
            // The vehicle array takes the saved length rather than the three slots from
            // initialize; boat, ship and airship index it directly, so a shorter saved array makes
            // them throw.
            this.vehicles = new Game_Vehicle[count];
            for (int j = 0; j < count; j++)
            {
                if (br.ReadBoolean())
                {
                    Game_Vehicle game_Vehicle = new Game_Vehicle();
                    game_Vehicle.binary_read(br);
                    this.vehicles[j] = game_Vehicle;
                }
            }
            this.need_refresh = br.ReadBoolean();
            this._map_id = br.ReadInt32();
            // Only logged here; loading goes on with id 0.
            if(this._map_id == 0)
            {
                Common.MyDebug.WriteLine(new Exception("INFORMATION : Game_Map._map_id == 0 during loading, this can be a prequel to error Player resume location not set. Death map 0"));
            }
            this.scroll_direction = br.ReadInt32();
            this.scroll_rest = br.ReadInt32();
            this.scroll_speed = br.ReadInt32();
            this.margin_x = br.ReadInt32();
            this.margin_y = br.ReadInt32();
            this.parallax_loop_x = br.ReadBoolean();
            this.parallax_loop_y = br.ReadBoolean();
            this.parallax_sx = br.ReadInt32();
            this.parallax_sy = br.ReadInt32();
            this.parallax_x = br.ReadInt32();
            this.parallax_y = br.ReadInt32();
        }

        public void binary_write(BinaryWriter bw)
        {
            // The field order here must stay identical to binary_read; adding a field means adding
            // it at the same place in both.
            this.screen.binary_write(bw);
            bw.Write(this.display_x);
            bw.Write(this.display_y);
            if (this.parallax_name != null)
            {
                bw.Write(true);
                bw.Write(this.parallax_name);
            }
            else
                bw.Write(false);

	        this.events.binary_write(bw);

            this.vehicles.binary_write(bw);
            bw.Write(this.need_refresh);
            bw.Write(this._map_id);
            bw.Write(this.scroll_direction);
            bw.Write(this.scroll_rest);
            bw.Write(this.scroll_speed);
            bw.Write(this.margin_x);
            bw.Write(this.margin_y);
            bw.Write(this.parallax_loop_x);
            bw.Write(this.parallax_loop_y);
            bw.Write(this.parallax_sx);
            bw.Write(this.parallax_sy);
            bw.Write(this.parallax_x);
            bw.Write(this.parallax_y);
        }
        public void initialize()
        {
            this.screen = new Game_Screen();
            // A fresh interpreter and vehicle set on every call; display position goes back to the
            // origin.
            this.interpreter = new Game_Interpreter(0, true);
            this.display_x = 0;
            this.display_y = 0;
            this.create_vehicles();
        }

        public void setup(int map_id)
        {
            // The id is stored first because the passage choice and the Game_Event constructors
            // below read map_id.
            this._map_id = map_id;
            if(this._map_id == 0)
            {
                Common.MyDebug.WriteLine(new Exception("INFORMATION : Game_Map._map_id == 0 during loading, this can be a prequel to error Player resume location not set. Death map 0"));
            }
            // Picture 0 of the global map's screen is erased on every map change.
            Globals.game_map.screen.pictures[0].erase();
            if (Globals.data_map != null)
                RPG.MC.Dispose(Globals.data_map);
            Globals.LoadMap(this._map_id, out Globals.data_map);
            if (Globals.data_map == null)
                throw new NullReferenceException($"data_map null after loading map with id:{this._map_id}");
            // Order matters from here on: referesh_vehicles needs data_map, setup_events needs the
            // arrays from CreateEventDictionaries, and set_display_pos needs the new map size.
            Globals.Initialize(false);
            this.setup_passages();
            this.referesh_vehicles();
            this.CreateEventDictionaries();
            this.setup_events();
            this.setup_scroll();
            this.setup_parallax();
            this.need_refresh = false;
            // Re-applies the current display position against the new map's size, wrapping
            // positive values and copying them into the parallax offsets set to zero just above.
            this.set_display_pos(this.display_x, this.display_y);
        }

        internal void setup_passages()
        {
            // A nonzero variable is a 1-based index into data_system.passages; zero falls back to
            // the choice by map id.
            int passageIndex = Globals.game_variables.passages_index;
            if (passageIndex != 0)
            {
                this.passages = Globals.data_system.passages[passageIndex - 1];
            }
            else
            {
                this.choosePassagesEBasedOnMapId();
            }

            if (this.passages == null)
                throw new NullReferenceException("passages");
        }

        /// <summary>
        /// Picks a passage table from map id ranges, then applies fixed overrides. For example, id
        /// 200 gives 2, id 90 or 76 gives 1, and id 50 gives 0. The overrides win over the ranges:
        /// 285 ends on 1 instead of 2, and 287 ends on 0.
        /// </summary>
        private void choosePassagesEBasedOnMapId()
        {
            int newIndex = 0;
            if (this.map_id >= 151)
            {
                newIndex = 2;
            }
            else if (this.map_id >= 85 || this.map_id == 76)
            {
                newIndex = 1;
            }
            else
            {
                newIndex = 0;
            }

            // exceptions
            // Overworld like but treat like grass type
            if (this.map_id == 285 || this.map_id == 304 || this.map_id == 318 || this.map_id == 391 || this.map_id == 444)
            {
                newIndex = 1;
            }
            // sea swimmable..
            else if (this.map_id == 287 || this.map_id == 288 || this.map_id == 314 || this.map_id == 321 || this.map_id == 322)
            {
                newIndex = 0;
            }

            this.passages = Globals.data_system.passages[newIndex];
            if (this.passages == null)
                throw new NullReferenceException("passages");
        }

        public void create_vehicles()
        {
            // The slot order is fixed because boat, ship and airship read indices 0, 1 and 2.
            this.vehicles = new Game_Vehicle[3];
            this.vehicles[0] = new Game_Vehicle(Common.Vehicles.WaterBoat); // boat
            this.vehicles[1] = new Game_Vehicle(Common.Vehicles.WaterShip); // ship
            this.vehicles[2] = new Game_Vehicle(Common.Vehicles.Air); // airship
        }

        public void referesh_vehicles()
        {
            // Vehicle refresh depends on the loaded map, so a missing Globals.data_map fails here
            // with a clear message rather than later inside a vehicle.
            if (this.vehicles.Length > 0 && this.map == null)
                throw new NullReferenceException("map is needed to refresh the vehicles (game_map.bush pre-emptive crash)");

            foreach (Game_Vehicle game_Vehicle in this.vehicles)
            {
                game_Vehicle.refresh();
            }
        }

        internal Game_Vehicle boat
        {
            get { return this.vehicles[0]; }
        }

        internal Game_Vehicle ship
        {
            get { return this.vehicles[1]; }
        }

        internal Game_Vehicle airship
        {
            get { return this.vehicles[2]; }
        }

        public void setup_events()
        {
            if (Globals.data_common_events == null)
                throw new NullReferenceException("Globals.data_common_events");

            // Builds one Game_CommonEvent per common event id; the array must already have this
            // length from CreateEventDictionaries.
            for (int i = 0; i < Globals.data_common_events.Length; i++)
            {
                this.common_events[i] = new Game_CommonEvent(i);
            }
            if (Globals.data_map == null)
                throw new NullReferenceException("Globals.data_map");
            if (Globals.data_map.events == null)
                throw new NullReferenceException("Globals.data_map.events");

            // Every event in the loaded map data becomes a Game_Event; duplicate ids would make
            // Dictionary.Add in setup_event throw.
            foreach (int key in Globals.data_map.events.Keys)
            {
                RPG.Event eve = (Globals.data_map.events[key] as RPG.Event);

                this.setup_event(eve, false);
            }
        }

        private void CreateEventDictionaries()
        {
            // Replaces all event containers, so events from the previous map do not carry over.
            this.common_events = new Game_CommonEvent[Globals.data_common_events.Length];
            this.events = new SDictionary<int, Game_Event>();
            this.si_update_events = new SDictionary<int, Game_Event>();
            this.no_update_events = new SDictionary<int, Game_Event>();
        }

        private void setup_event(RPG.Event eve, bool user_created)
        {
            Game_Event ev = new Game_Event(this.map_id, eve);
            this.events.Add(eve.id, ev);
            // Only drawn, non-fixed events go into si_update_events, which update_events walks
            // each frame; the others are updated once here and then kept only for lookups and
            // refresh.
            if (eve.toDraw == true && eve.isFixed == false)
            {
                this.si_update_events.Add(eve.id, ev);
            }
            else
            {
                ev.update();	// setup so it "jumps" in place instead of "walking" this has to be done now while map_id is set!
                this.no_update_events.Add(eve.id, ev);
            }
        }

        public void setup_scroll()
        {
            // Resets to direction 2 (down), nothing left to scroll and speed 4.
            this.scroll_direction = 2;
            this.scroll_rest = 0;
            this.scroll_speed = 4;
            // Margins are half the hidden part of the map in display units. For example, a
            // 20-tile-wide map with 17 tiles visible gives (20 - 17) * 256 / 2 = 384; when the map
            // fits the view, scrollWidth equals width and the margin is 0.
            this.margin_x = (this.width - this.scrollWidth) * 256 / 2;
            this.margin_y = (this.height - this.scrollHeight) * 256 / 2;
        }

        public void setup_parallax()
        {
            // Copies the map's parallax settings and zeroes the offsets; setup overwrites those
            // offsets again through set_display_pos.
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
            // Positive coordinates wrap modulo the map size in display units; zero and negative
            // values are stored unchanged.
            if (x > 0)
            {
                this.display_x = (x + this.map.width * 256) % (this.map.width * 256);
            }
            else
            {
                this.display_x = x;
            }
            if (y > 0)
            {
                this.display_y = (y + this.map.height * 256) % (this.map.height * 256);
            }
            else
            {
                this.display_y = y;
            }
            // The parallax offsets take the raw arguments, not the wrapped values.
            this.parallax_x = x;
            this.parallax_y = y;
        }

        /// <summary>
        /// Returns the parallax bitmap's horizontal offset in pixels. A looping parallax scrolls at
        /// 1/16 of parallax_x. A looping map without a looping parallax keeps it at 0. Otherwise
        /// the offset is scaled by how much wider the bitmap is than the view compared with the
        /// map. Example: a bitmap 1088 wide on a 40-tile map with parallax_x 2560 gives 2560 * 544
        /// / 736 = 1892, then 1892 / 8 = 236.
        /// </summary>
        public int calc_parallax_x(Texture2D bitmap)
        {
            if (bitmap == null)
            {
                return 0;
            }
            if (this.parallax_loop_x)
            {
                return this.parallax_x / 16;
            }
            if (this.loop_horizontal)
            {
                return 0;
            }
            int num = bitmap.Width - 544;
            int num2 = this.map.width * 32 - 544;
            // A bitmap or map no wider than the view cannot scroll, and this check also avoids
            // dividing by zero.
            if (num <= 0 || num2 <= 0)
            {
                return 0;
            }
            // Multiplying before dividing keeps integer precision; each division truncates from
            // left to right.
            return this.parallax_x * num / num2 / 8;
        }

        /// <summary>
        /// Same scheme as calc_parallax_x, but with Globals.mapMaxHeight as the view size instead
        /// of the fixed width.
        /// </summary>
        public int calc_parallax_y(Texture2D bitmap)
        {
            if (bitmap == null)
            {
                return 0;
            }
            if (this.parallax_loop_y)
            {
                return this.parallax_y / 16;
            }
            if (this.loop_vertical)
            {
                return 0;
            }
            int num = bitmap.Height - Globals.mapMaxHeight;
            int num2 = this.map.height * 32 - Globals.mapMaxHeight;
            if (num <= 0 || num2 <= 0)
            {
                return 0;
            }
            return this.parallax_y * num / num2 / 8;
        }

        /// <summary>
        /// Always the global loaded map, so every Game_Map instance reads the same data.
        /// </summary>
        internal override RPG.Map map
        {
            get
            {
                return Globals.data_map;
            }
        }

        internal int map_id
        {
            get
            {
                return this._map_id;
            }
            // The setter does not store the new id. It clears the interpreter and the events and
            // reserves a player transfer to that map at the player's current position and
            // direction. _map_id only changes in setup and binary_read.
            set
            {
                this.interpreter.clear();
                // Need to clear the events, else dictionary will complain about the vehicle events with added += key
                this.events.Clear();

                Globals.game_player.reserve_transfer(value, Globals.game_player.x, Globals.game_player.y, Globals.game_player.direction);
                return;
            }
        }

        internal bool disable_dash
        {
            get
            {
                return Globals.data_map.disable_dashing;
            }
        }

        internal int[] encounter_list
        {
            get
            {
                return Globals.data_map.encounter_list;
            }
            set
            {
                Globals.data_map.encounter_list = value;
            }
        }

        internal int encounter_step
        {
            // Truncates after scaling; for example, a step of 30 with a modifier of 1.5 gives 45.
            get
            {
                return (int)(Globals.data_map.encounter_step * this.level_modifier);
            }
        }

        /// <summary>
        /// Scales the encounter step. Hunting forces 0.5. Otherwise each level of party average
        /// above the expected level adds 0.25, capped at 2, and each level below subtracts 0.25,
        /// floored at 0.5. Hiding then adds 0.5, so the result lies between 0.5 and 2.5. Example:
        /// expected 10, average 12 gives 1.5, or 2.0 while hiding; average 6 gives 0 and is raised
        /// to 0.5.
        /// </summary>
        internal float level_modifier
        {
            get
            {
                if (Globals.game_party.hunting)
                {
                    return 0.5f;
                }
                int expected_level_for_battles = Globals.game_variables.expected_level_for_battles;
                float avg_level = Globals.game_party.avg_level;

                if (avg_level > expected_level_for_battles)
                {
                    return Math.Min(1f + ((avg_level - expected_level_for_battles) * 0.25f), 2f)
                        + (Globals.game_party.hiding ? 0.5f : 0f);
                }
                else
                {
                    return Math.Max(1f - ((expected_level_for_battles - avg_level) * 0.25f), 0.5f)
                        + (Globals.game_party.hiding ? 0.5f : 0f);
                }
            }
        }

        internal ShortTable data
        {
            get
            {
                return Globals.data_map.data;
            }
        }

        public int round_x(int x)
        {
            if(this.loop_horizontal)
            {
                // Wraps on looping maps; correct for x down to -width, so -1 becomes width - 1.
                return (x + this.width) % this.width;
            }
            return x;
        }

        public int round_y(int y)
        {
            if (this.loop_vertical)
            {
                return (y + this.height) % this.height;
            }
            return y;
        }

        public int x_with_direction(int x, int direction)
        {
            // Direction 6 steps +1 and 4 steps -1 on x; any other direction leaves x as it is
            // before rounding.
            return this.round_x(x + ((direction == 6) ? 1 : ((direction == 4) ? -1 : 0)));
        }

        public int y_with_direction(int y, int direction)
        {
            int num = y;
            int num2;
            // Direction 8 steps -1 and 2 steps +1 on y; other directions give 0.
            if (direction == 8)
            {
                num2 = -1;
            }
            else
            {
                num2 = ((direction != 2) ? 0 : 1);
            }
            return this.round_y(num + num2);
        }

        /// <summary>
        /// A lazy iterator over the global map's events. Adding or removing events while a caller
        /// is still enumerating it makes the dictionary enumerator throw.
        /// </summary>
        public IEnumerable<Game_Event> events_xy(int x, int y)
        {
            foreach (Game_Event game_Event in ((Dictionary<int, Game_Event>)Globals.game_map.events).Values)
            {
                if (game_Event.pos(x, y))
                {
                    yield return game_Event;
                }
            }

            yield break;
        }

        public void autoplay()
        {
            if (this.map.autoplay_bgm)
            {
                ((RPG.AudioFile)this.map.bgm).play();
            }
            if (this.map.autoplay_bgs)
            {
                ((RPG.AudioFile)this.map.bgs).play();
            }
        }

        public void refresh()
        {
            // Events are only refreshed when a map is loaded (id above zero); the flag is cleared
            // either way.
            if (this.map_id > 0)
            {
                foreach (Game_Event game_Event in ((Dictionary<int, Game_Event>)this.events).Values)
                {
                    game_Event.refresh();
                }
            }
            this.need_refresh = false;
        }

        private int scrollWidth
        {
            get
            {
                // Visible width in tiles, never more than the map width; both scroll methods and
                // the margins depend on it.
                return System.Math.Min(Globals.mapMaxWidth / 32, this.width);
            }
        }

        private int scrollHeight
        {
            get
            {
                return System.Math.Min(Globals.mapMaxHeight / 32, this.height);
            }
        }

        public void scroll_down(int distance)
        {
            // Maps that fit the view do not scroll at all.
            if (Globals.game_map.height > this.scrollHeight)
            {
                if (this.loop_vertical)
                {
                    this.display_y += distance;
                    // Looping maps wrap modulo the map height; parallax_y moves by the full
                    // distance without wrapping.
                    this.display_y %= this.map.height * 256;
                    this.parallax_y += distance;
                    return;
                }
                int displayY = this.display_y;
                // Clamped at the bottom edge; parallax moves only by the distance actually
                // scrolled, so it stops with the map.
                this.display_y = (int)Math.Min((double)(this.display_y + distance), (double)((this.height - this.scrollHeight) * 256));
                this.parallax_y += this.display_y - displayY;
            }
        }

        public void scroll_left(int distance)
        {
            if (Globals.game_map.width > this.scrollWidth)
            {
                if (this.loop_horizontal)
                {
                    // Adding width * 256 before the modulo keeps display_x non-negative, as long
                    // as distance is at most one map width.
                    this.display_x += this.map.width * 256 - distance;
                    this.display_x %= this.map.width * 256;
                    this.parallax_x -= distance;
                    return;
                }
                int displayX = this.display_x;
                // Clamped at the left edge, 0.
                this.display_x = (int)Math.Max((double)(this.display_x - distance), 0.0);
                this.parallax_x += this.display_x - displayX;
            }
        }

        public void scroll_right(int distance)
        {
            if (Globals.game_map.width > this.scrollWidth)
            {
                if (this.loop_horizontal)
                {
                    this.display_x += distance;
                    this.display_x %= this.map.width * 256;
                    this.parallax_x += distance;
                    return;
                }
                int displayX = this.display_x;
                if (this.width - this.scrollWidth > 0)
                {
                    // Clamped at the right edge, (width - scrollWidth) * 256; the guard above
                    // already ensures this is positive.
                    this.display_x = (int)Math.Min((double)(this.display_x + distance), (double)((this.width - this.scrollWidth) * 256));
                    this.parallax_x += this.display_x - displayX;
                }
            }
        }

        public void scroll_up(int distance)
        {
            if (Globals.game_map.height > this.scrollHeight)
            {
                if (this.loop_vertical)
                {
                    // Same wrap as scroll_left, applied vertically.
                    this.display_y += this.map.height * 256 - distance;
                    this.display_y %= this.map.height * 256;
                    this.parallax_y -= distance;
                    return;
                }
                int displayY = this.display_y;
                // Clamped at the top edge, 0.
                this.display_y = (int)Math.Max((double)(this.display_y - distance), 0.0);
                this.parallax_y += this.display_y - displayY;
            }
        }


        public bool valid(int x, int y)
        {
            return x >= 0 && x < this.width && y >= 0 && y < this.height;
        }

        public bool passable(int x, int y)
        {
            // The plain passable check uses flag bit 1; boat, ship and airship checks pass 2, 4
            // and 8.
            return this.passable(x, y, 1);
        }

        public bool visible(int x, int y)
        {
            // Any event on the tile with priority_type above zero makes it not visible; otherwise
            // visibility equals ordinary passability.
            foreach (Game_Event game_Event in this.events_xy(x, y))
            {
                if (game_Event.priority_type > 0)
                {
                    return false;
                }
            }
            return this.passable(x, y);
        }

        /// <summary>
        /// Decides passability from passage flags. Events on the tile are checked first, then tile
        /// layers 2, 1 and 0 from the top down, and the first entry that decides wins. An entry
        /// with bit 0x10 set is skipped. If all requested bits are clear, the tile is passable. If
        /// all are set, it is blocked. A multi-bit flag with only some bits set also falls through
        /// to the next entry.
        /// </summary>
        public bool passable(int x, int y, byte flag)
        {
            foreach (Game_Event game_Event in this.events_xy(x, y))
            {
                // Only tile-graphic events below priority 1 that are not through count as tiles
                // here.
                if (game_Event.tile_id != 0 && game_Event.priority_type <= 0 && !game_Event.through)
                {
                    int num = this.passages.data[game_Event.tile_id];
                    if ((num & 0x10) != 16)
                    {
                        if ((num & (int)flag) == 0)
                        {
                            return true;
                        }
                        if ((num & (int)flag) == (int)flag)
                        {
                            return false;
                        }
                    }
                }
            }
            for (int i = 2; i >= 0; i--)
            {
                // getValue returns null outside the map, so out-of-bounds tiles are never
                // passable.
                int? value = this.map.getValue(x, y, i);

                // Tile out of bounds
                if (value == null)
                {
                    return false;
                }

                int num2 = passages.data[value.Value];
                if ((num2 & 0x10) != 16)
                {
                    if ((num2 & (int)flag) == 0)
                    {
                        return true;
                    }
                    if ((num2 & (int)flag) == (int)flag)
                    {
                        return false;
                    }
                }
            }
            // Reached when every layer was skipped or undecided; undecided means blocked.
            return false;
        }

        public bool boat_passable(int x, int y)
        {
            return this.passable(x, y, 2);
        }

        public bool ship_passable(int x, int y)
        {
            return this.passable(x, y, 4);
        }

        public bool airship_land_ok(int x, int y)
        {
            return this.passable(x, y, 8);
        }

        public bool bush(int x, int y)
        {
            // The valid check short-circuits first, so getValue is only read in bounds; bit 0x40
            // of the layer-1 tile's entry decides.
            return this.valid(x, y) && ((int)this.passages.data[this.map.getValue(x, y, 1)] & 0x40) == 64;
        }

        public bool counter(int x, int y)
        {
            // Same pattern with bit 0x80 of the layer-0 tile.
            return this.valid(x, y) && ((int)this.passages.data[this.map.getValue(x, y, 0)] & 0x80) == 128;
        }

        public void start_scroll(int direction, int distance, int speed)
        {
            this.scroll_direction = direction;
            // distance is given in tiles and stored in display units; for example 5 tiles becomes
            // 1280, which at speed 4 (16 per frame) takes 80 frames.
            this.scroll_rest = distance * 256;
            this.scroll_speed = speed;
        }

        public bool scrolling
        {
            get
            {
                return this.scroll_rest > 0;
            }
        }

        public void update()
        {
            // A requested refresh (refresh() clears the flag first) also sets the followers up
            // again; scrolling, events, vehicles and the parallax move every frame.
            if(Globals.game_map.need_refresh == true)
            {
                this.refresh();
                foreach (Game_Follower game_Follower in Globals.game_party.followers)
                {
                    game_Follower.setup();
                }
            }
            // Scrolling runs before events, so events updated this frame see the new display
            // position.
            this.update_scroll();
            this.update_events();
            this.update_vehicles();
            this.update_parallax();
            this.screen.update();
        }

        public void update_scroll()
        {
            if (this.scroll_rest > 0)
            {
                // scroll_rest falls by the full step even when the scroll is clamped at an edge or
                // the direction is unknown, so a scroll always ends after its planned number of
                // frames.
                int distance = (int)Math.Pow(2, this.scroll_speed);
                switch (this.scroll_direction)
                {
                    case 2:
                        this.scroll_down(distance);
                        break;
                    case 4:
                        this.scroll_left(distance);
                        break;
                    case 6:
                        this.scroll_right(distance);
                        break;
                    case 8:
                        this.scroll_up(distance);
                        break;
                }
                this.scroll_rest -= distance;
            }
        }

        public void update_events()
        {
            // Only events in si_update_events are updated each frame; no_update_events got a
            // single update in setup_event.
            foreach (Game_Event game_Event in ((Dictionary<int, Game_Event>)this.si_update_events).Values)
            {
                game_Event.update();
            }
            // Every common event is updated each frame, after the map events.
            foreach (Game_CommonEvent game_CommonEvent in this.common_events)
            {
                game_CommonEvent.update();
            }
        }

        public void update_vehicles()
        {
            foreach (Game_Vehicle game_Vehicle in this.vehicles)
            {
                game_Vehicle.update();
            }
        }

        public void update_parallax()
        {
            // Only looping parallaxes drift by themselves, 4 units per frame per unit of parallax
            // speed; calc_parallax_x divides by 16, so a speed of 4 moves one pixel per frame.
            if (this.parallax_loop_x)
            {
                this.parallax_x += this.parallax_sx * 4;
            }
            if (this.parallax_loop_y)
            {
                this.parallax_y += this.parallax_sy * 4;
            }
        }

        public bool isOverworldMap
        {
            get
            {
                // True only for the listed map ids.
                return this.map_id == 285 || Globals.game_map.map_id == 304 || Globals.game_map.map_id == 318
                    || Globals.game_map.map_id == 423 || Globals.game_map.map_id == 424 || Globals.game_map.map_id == 391
                    || Globals.game_map.map_id == 444;
            }
        }

        /// <summary>
        /// Builds a command list for the interpreter: a code 101 and a code 401 entry, whose text
        /// names the actor and the new level. Then a code 102 entry with three choice strings built
        /// from levelup_choice, and for each choice a 402 branch whose indent-1 body holds two 317
        /// commands and a 115. It ends with a code 0 entry. The interpreter is cleared before
        /// setup, so whatever it was running is discarded.
        /// </summary>
        internal void setup_levelup(int actor_id)
        {
            List<EventCommand> list = new List<EventCommand>();
            EventCommand item = new EventCommand();
            item.code = 101;
            item.parameters = new object[] { "A_1", 3, 0, 2 };
            list.Add(item);
            item = new EventCommand();
            item.code = 401;
            item.parameters = new object[] { string.Format(Vocab.LevelUp, Globals.game_actors[actor_id].loc_name, Vocab.level, Globals.game_actors[actor_id].level) };
            list.Add(item);
            List<string> list2 = new List<string>();
            for (int i = 0; i < 3; i++)
            {
                // Each choice label names the two entries of levelup_choice for that option, so
                // the table needs three pairs per actor id.
                list2.Add(string.Format("+1 {0} , +1 {1}", 
                    Vocab.GetCharName(Game_Actors.levelup_choice[actor_id][i][0]) , 
                    Vocab.GetCharName(Game_Actors.levelup_choice[actor_id][i][1])));
            }
            item = new EventCommand();
            item.code = 102;
            item.parameters = new object[]
            {
                list2.ToArray(),
                1
            };
            list.Add(item);
            for (int j = 0; j < 3; j++)
            {
                item = new EventCommand();
                item.code = 402;
                item.indent = 0;
                // The branch parameter is the choice index 0, 1 or 2, in the same order as the
                // strings in list2.
                int num = j;
                item.parameters = new object[]
                {
                    num
                };
                list.Add(item);

                item = new EventCommand();
                item.code = 317;
                item.indent = 1;
                item.parameters = new object[]
                {
                    actor_id,
                    Game_Actors.levelup_choice[actor_id][j][0] + 10,
                    0,
                    0,
                    1
                };
                list.Add(item);
                item = new EventCommand();
                item.code = 317;
                item.indent = 1;
                item.parameters = new object[]
                {
                    actor_id,
                    Game_Actors.levelup_choice[actor_id][j][1] + 10,
                    0,
                    0,
                    1
                };
                list.Add(item);
                item = new EventCommand();
                item.code = 115;
                item.indent = 1;
                list.Add(item);
            }
            item = new EventCommand();
            // The code 0 entry closes the list.
            item.code = 0;
            list.Add(item);
            this.interpreter.clear();
            this.interpreter.setup(list.ToArray());
        }
    }
}
