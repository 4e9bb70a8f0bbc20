using System;
using System.IO;
using RPG;

namespace ProjectOne
{
    /// <summary>
    /// Base of every map character (player, events, followers, vehicles): tile and real position,
    /// walking and jumping, passability, move routes, self movement, walking animation and the
    /// drawing values read by Sprite_Character.
    /// Positions: x, y are tiles; real_x, real_y are 1/256 tile (256 = 32 pixels, so 8 units are a
    /// pixel, as display_x in Game_Set), and trail x * 256 while the character walks there.
    /// Directions follow the numeric keypad: 2 down, 4 left, 6 right, 8 up.
    /// Map queries go to the set being shown (Globals.game_set): the battle map during a battle,
    /// otherwise the field map.
    /// </summary>
    public class Game_Character : IBinarizable
    {
        public int id;
        public int x;
        public int y;
        public int real_x;
        public int real_y;
        public int tile_id;
        public string character_name;
        public int character_index;
        public byte opacity;
        public int blend_type;
        public int direction;
        public int pattern;
        public bool move_route_forcing;
        /// <summary>
        /// 0 below characters, 1 same level as characters (blocks them), 2 above characters.
        /// </summary>
        public int priority_type;
        public bool through;
        public int bush_depth;
        /// <summary>
        /// Animation and balloon to show; Sprite_Character starts them and sets these back to 0.
        /// </summary>
        public int animation_id;
        public int balloon_id;
        public int original_direction;
        public int original_pattern;
        /// <summary>
        /// Self movement: 0 fixed, 1 random, 2 toward the player, 3 along move_route.
        /// </summary>
        public int move_type;
        /// <summary>
        /// A step moves 2^move_speed units a frame (4: a tile in 16 frames); dashing doubles it.
        /// </summary>
        public int move_speed;
        /// <summary>
        /// 1 to 5: self movement waits 30 * (5 - move_frequency) frames between steps.
        /// </summary>
        public int move_frequency;
        public MoveRoute move_route;
        public int move_route_index;
        public bool walk_anime;
        public bool step_anime;
        public bool direction_fix;
        public int prelock_direction;
        public bool move_failed;
        /// <summary>
        /// Draw depth set by the "#XNA OverrideZ=" script; 0 keeps the depth from priority_type.
        /// </summary>
        public int overrideZ;
        /// <summary>
        /// Depth added to the player's by followers; not saved (Spriteset_Map sets it).
        /// </summary>
        public int deltaZ;
        /// <summary>
        /// Direction last asked for by input (Game_Player); not saved.
        /// </summary>
        public int next_dir;

        MoveRoute original_move_route;
        int original_move_route_index;
        float anime_count;
        int stop_count;
        int _jump_count;
        int jump_peak;
        int wait_count;
        bool locked;
        bool _transparent;

        public Game_Character()
        {
            initialize();
        }

        public void initialize()
        {
            id = 0;
            x = 0;
            y = 0;
            real_x = 0;
            real_y = 0;
            tile_id = 0;
            character_name = "";
            character_index = 0;
            opacity = 255;
            blend_type = 0;
            direction = 2;
            pattern = 1;
            move_route_forcing = false;
            priority_type = 1;
            through = false;
            bush_depth = 0;
            animation_id = 0;
            balloon_id = 0;
            _transparent = false;
            original_direction = 2;
            original_pattern = 1;
            move_type = 0;
            move_speed = 4;
            move_frequency = 6;
            move_route = null;
            move_route_index = 0;
            original_move_route = null;
            original_move_route_index = 0;
            walk_anime = true;
            step_anime = false;
            direction_fix = false;
            anime_count = 0;
            stop_count = 0;
            _jump_count = 0;
            jump_peak = 0;
            wait_count = 0;
            locked = false;
            prelock_direction = 0;
            move_failed = false;
            overrideZ = 0;
        }

        #region Save
        /// <summary>
        /// Subclasses write their own fields after these, and read them back in the same order.
        /// </summary>
        public virtual void binary_write(BinaryWriter bw)
        {
            bw.Write(id);
            bw.Write(x);
            bw.Write(y);
            bw.Write(real_x);
            bw.Write(real_y);
            bw.Write(tile_id);
            bw.Write(character_name ?? "");
            bw.Write(character_index);
            bw.Write(opacity);
            bw.Write(blend_type);
            bw.Write(direction);
            bw.Write(pattern);
            bw.Write(move_route_forcing);
            bw.Write(priority_type);
            bw.Write(through);
            bw.Write(bush_depth);
            bw.Write(animation_id);
            bw.Write(balloon_id);
            bw.Write(_transparent);
            bw.Write(original_direction);
            bw.Write(original_pattern);
            bw.Write(move_type);
            bw.Write(move_speed);
            bw.Write(move_frequency);
            bw.WriteOptional(move_route);
            bw.Write(move_route_index);
            bw.WriteOptional(original_move_route);
            bw.Write(original_move_route_index);
            bw.Write(walk_anime);
            bw.Write(step_anime);
            bw.Write(direction_fix);
            bw.Write(anime_count);
            bw.Write(stop_count);
            bw.Write(_jump_count);
            bw.Write(jump_peak);
            bw.Write(wait_count);
            bw.Write(locked);
            bw.Write(prelock_direction);
            bw.Write(move_failed);
            bw.Write(overrideZ);
        }

        public virtual void binary_read(BinaryReader br)
        {
            id = br.ReadInt32();
            x = br.ReadInt32();
            y = br.ReadInt32();
            real_x = br.ReadInt32();
            real_y = br.ReadInt32();
            tile_id = br.ReadInt32();
            character_name = br.ReadString();
            character_index = br.ReadInt32();
            opacity = br.ReadByte();
            blend_type = br.ReadInt32();
            direction = br.ReadInt32();
            pattern = br.ReadInt32();
            move_route_forcing = br.ReadBoolean();
            priority_type = br.ReadInt32();
            through = br.ReadBoolean();
            bush_depth = br.ReadInt32();
            animation_id = br.ReadInt32();
            balloon_id = br.ReadInt32();
            _transparent = br.ReadBoolean();
            original_direction = br.ReadInt32();
            original_pattern = br.ReadInt32();
            move_type = br.ReadInt32();
            move_speed = br.ReadInt32();
            move_frequency = br.ReadInt32();
            move_route = read_route(br);
            move_route_index = br.ReadInt32();
            original_move_route = read_route(br);
            original_move_route_index = br.ReadInt32();
            walk_anime = br.ReadBoolean();
            step_anime = br.ReadBoolean();
            direction_fix = br.ReadBoolean();
            anime_count = br.ReadSingle();
            stop_count = br.ReadInt32();
            _jump_count = br.ReadInt32();
            jump_peak = br.ReadInt32();
            wait_count = br.ReadInt32();
            locked = br.ReadBoolean();
            prelock_direction = br.ReadInt32();
            move_failed = br.ReadBoolean();
            overrideZ = br.ReadInt32();
        }

        /// <summary>
        /// A presence flag, then the route when there is one (as BinaryData.WriteOptional writes it).
        /// </summary>
        static MoveRoute read_route(BinaryReader br)
        {
            return br.ReadBoolean() ? br.ReadIBinarizable<MoveRoute>() : null;
        }
        #endregion

        #region Map queries (on the set being shown)
        static Game_Battle battle_set { get { return Globals.game_set as Game_Battle; } }

        static Game_Set current_set { get { return (Game_Set)battle_set ?? Globals.game_map; } }

        static int round_x(int x)
        {
            // A looping map wraps any coordinate, also those more than a map away.
            return current_set.loop_horizontal ? ((x % current_set.width) + current_set.width) % current_set.width : x;
        }

        static int round_y(int y)
        {
            return current_set.loop_vertical ? ((y % current_set.height) + current_set.height) % current_set.height : y;
        }

        static bool map_valid(int x, int y)
        {
            return battle_set != null ? battle_set.valid(x, y) : Globals.game_map.valid(x, y);
        }

        static bool map_bush(int x, int y)
        {
            return battle_set != null ? battle_set.bush(x, y) : Globals.game_map.bush(x, y);
        }

        static System.Collections.Generic.IEnumerable<Game_Event> map_events_xy(int x, int y)
        {
            return battle_set != null ? battle_set.events_xy(x, y) : Globals.game_map.events_xy(x, y);
        }
        #endregion

        #region State
        public bool moving
        {
            get { return real_x != x * 256 || real_y != y * 256; }
        }

        public int jump_count
        {
            get { return _jump_count; }
        }

        public bool jumping
        {
            get { return _jump_count > 0; }
        }

        public virtual bool stopping
        {
            get { return !(moving || jumping); }
        }

        public virtual bool dash
        {
            get { return false; }
        }

        public virtual bool debug_through
        {
            get { return false; }
        }

        public virtual bool transparent
        {
            get { return _transparent; }
            set { _transparent = value; }
        }

        /// <summary>
        /// Tile graphics and character sheets whose name starts with '!' (doors, chests...).
        /// </summary>
        public bool object_
        {
            get { return tile_id > 0 || (character_name != null && character_name.StartsWith("!")); }
        }

        public virtual bool pos(int x, int y)
        {
            return this.x == x && this.y == y;
        }

        /// <summary>
        /// On the tile and not passable through.
        /// </summary>
        public bool pos_nt(int x, int y)
        {
            return pos(x, y) && !through;
        }
        #endregion

        #region Screen
        /// <summary>
        /// Pixels of a display-relative real coordinate, rounded up so characters stay aligned with
        /// the tilemap, which is drawn at display_x / 8.
        /// </summary>
        static int to_pixels(int real)
        {
            return (int)Math.Ceiling(real / 8.0);
        }

        /// <summary>
        /// Horizontal centre of the tile on screen (the sprite's origin is its bottom centre).
        /// </summary>
        public int screen_x
        {
            get { return to_pixels(current_set.adjust_x(real_x)) + 16; }
        }

        /// <summary>
        /// Bottom of the tile on screen, raised 4 pixels (Sprite_Character draws tile graphics from
        /// 28 pixels above it) except for '!' sheets, and lifted along the arc of a jump.
        /// </summary>
        public virtual int screen_y
        {
            get
            {
                int y = to_pixels(current_set.adjust_y(real_y)) + 32;
                if (character_name == null || !character_name.StartsWith("!"))
                    y -= 4;
                int n = Math.Abs(_jump_count - jump_peak);
                return y - (jump_peak * jump_peak - n * n) / 2;
            }
        }

        /// <summary>
        /// Sprite z: 60 below characters (and tile graphics), 100 at their level, 199 above them.
        /// Sprite.Draw uses (z + y / screen height) / 200 as layer depth, and MonoGame does not draw
        /// a depth above 1, so 199 is the highest z a character can have and still show.
        /// </summary>
        public virtual int screen_z
        {
            get
            {
                if (overrideZ > 0)
                    return overrideZ;
                if (priority_type == 2)
                    return 199;
                if (priority_type == 0 || tile_id > 0)
                    return 60;
                return 100;
            }
        }
        #endregion

        #region Passability
        /// <summary>
        /// Whether this character can step onto the tile: on the map, then through (or debug
        /// through), then the map's passage for it, then no character in the way.
        /// </summary>
        public bool passable(int x, int y)
        {
            x = round_x(x);
            y = round_y(y);
            if (!map_valid(x, y))
                return false;
            if (through || debug_through)
                return true;
            if (!map_passable(x, y))
                return false;
            if (collide_with_characters(x, y))
                return false;
            return true;
        }

        public virtual bool map_passable(int x, int y)
        {
            return battle_set != null ? battle_set.passable(x, y) : Globals.game_map.passable(x, y);
        }

        /// <summary>
        /// Events that are not through block other events, and block everyone else when they are
        /// at character level. A character at that level is also blocked by the player and by a
        /// boat or ship on the tile.
        /// </summary>
        bool collide_with_characters(int x, int y)
        {
            foreach (Game_Event e in map_events_xy(x, y))
            {
                if (e.through || e == this)
                    continue;
                if (this is Game_Event || e.priority_type == 1)
                    return true;
            }
            if (priority_type == 1 && battle_set == null)
            {
                if (Globals.game_player.pos_nt(x, y) || Globals.game_map.boat.pos_nt(x, y) || Globals.game_map.ship.pos_nt(x, y))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Called when this character bumps into the tile; the player and events start touch events
        /// there.
        /// </summary>
        public virtual bool check_event_trigger_touch(int x, int y)
        {
            return false;
        }
        #endregion

        #region Placing and turning
        public virtual void moveto(int x, int y)
        {
            this.x = round_x(x);
            this.y = round_y(y);
            real_x = this.x * 256;
            real_y = this.y * 256;
            prelock_direction = 0;
            straighten();
            update_bush_depth();
        }

        public void set_direction(int direction)
        {
            if (!direction_fix && direction != 0)
            {
                this.direction = direction;
                stop_count = 0;
            }
        }

        public void set_graphic(string character_name, int character_index)
        {
            tile_id = 0;
            this.character_name = character_name;
            this.character_index = character_index;
        }

        /// <summary>
        /// Back to the standing frame.
        /// </summary>
        public void straighten()
        {
            if (walk_anime || step_anime)
                pattern = 1;
            anime_count = 0;
        }

        /// <summary>
        /// Faces the player while an event runs; unlock turns back.
        /// </summary>
        public void lock_()
        {
            if (locked)
                return;
            prelock_direction = direction;
            turn_toward_player();
            locked = true;
        }

        public void unlock()
        {
            if (!locked)
                return;
            locked = false;
            set_direction(prelock_direction);
        }

        public void turn_down() { set_direction(2); }
        public void turn_left() { set_direction(4); }
        public void turn_right() { set_direction(6); }
        public void turn_up() { set_direction(8); }

        /// <summary>
        /// Clockwise on screen.
        /// </summary>
        public void turn_right_90()
        {
            switch (direction)
            {
                case 2: turn_left(); break;
                case 4: turn_up(); break;
                case 6: turn_down(); break;
                case 8: turn_right(); break;
            }
        }

        public void turn_left_90()
        {
            switch (direction)
            {
                case 2: turn_right(); break;
                case 4: turn_down(); break;
                case 6: turn_up(); break;
                case 8: turn_left(); break;
            }
        }

        public void turn_180()
        {
            set_direction(10 - direction);
        }

        public void turn_random()
        {
            set_direction(2 + 2 * Globals.rangen.Next(4));
        }

        /// <summary>
        /// Along the longer of the two distances; no turn when they are equal.
        /// </summary>
        public void turn_toward_player()
        {
            int sx = distance_x_from_player;
            int sy = distance_y_from_player;
            if (Math.Abs(sx) > Math.Abs(sy))
                set_direction(sx > 0 ? 4 : 6);
            else if (Math.Abs(sx) < Math.Abs(sy))
                set_direction(sy > 0 ? 8 : 2);
        }

        public void turn_away_from_player()
        {
            int sx = distance_x_from_player;
            int sy = distance_y_from_player;
            if (Math.Abs(sx) > Math.Abs(sy))
                set_direction(sx > 0 ? 6 : 4);
            else if (Math.Abs(sx) < Math.Abs(sy))
                set_direction(sy > 0 ? 2 : 8);
        }

        /// <summary>
        /// Tiles from the player to this character, the short way round on a looping map.
        /// </summary>
        int distance_x_from_player
        {
            get
            {
                int sx = x - Globals.game_player.x;
                if (current_set.loop_horizontal && Math.Abs(sx) > current_set.width / 2)
                    sx -= Math.Sign(sx) * current_set.width;
                return sx;
            }
        }

        int distance_y_from_player
        {
            get
            {
                int sy = y - Globals.game_player.y;
                if (current_set.loop_vertical && Math.Abs(sy) > current_set.height / 2)
                    sy -= Math.Sign(sy) * current_set.height;
                return sy;
            }
        }
        #endregion

        #region Moving
        public virtual void move_down() { move_down(true); }
        public virtual void move_left() { move_left(true); }
        public virtual void move_right() { move_right(true); }
        public virtual void move_up() { move_up(true); }

        /// <summary>
        /// One tile down; when blocked, turns only if turn_enabled and touches what is there.
        /// </summary>
        public virtual void move_down(bool turn_enabled) { move_straight(2, turn_enabled); }
        public virtual void move_left(bool turn_enabled) { move_straight(4, turn_enabled); }
        public virtual void move_right(bool turn_enabled) { move_straight(6, turn_enabled); }
        public virtual void move_up(bool turn_enabled) { move_straight(8, turn_enabled); }

        public virtual void move_lower_left() { move_diagonal(4, 2); }
        public virtual void move_lower_right() { move_diagonal(6, 2); }
        public virtual void move_upper_left() { move_diagonal(4, 8); }
        public virtual void move_upper_right() { move_diagonal(6, 8); }

        static int dx_of(int direction) { return direction == 6 ? 1 : direction == 4 ? -1 : 0; }
        static int dy_of(int direction) { return direction == 2 ? 1 : direction == 8 ? -1 : 0; }

        void move_straight(int d, bool turn_enabled)
        {
            int dx = dx_of(d), dy = dy_of(d);
            if (passable(x + dx, y + dy))
            {
                set_direction(d);
                step_to(dx, dy);
            }
            else
            {
                if (turn_enabled)
                    set_direction(d);
                check_event_trigger_touch(round_x(x + dx), round_y(y + dy));
                move_failed = true;
            }
        }

        /// <summary>
        /// A diagonal step needs a free path through one of the two side tiles. A character facing
        /// away from either part of the move turns to that part.
        /// </summary>
        void move_diagonal(int horz, int vert)
        {
            if (!direction_fix)
            {
                if (direction == 10 - horz)
                    direction = horz;
                else if (direction == 10 - vert)
                    direction = vert;
            }
            int dx = dx_of(horz), dy = dy_of(vert);
            if ((passable(x, y + dy) && passable(x + dx, y + dy)) ||
                (passable(x + dx, y) && passable(x + dx, y + dy)))
                step_to(dx, dy);
            else
                move_failed = true;
        }

        /// <summary>
        /// Moves the tile position; the real position is set one tile back so a step across the
        /// edge of a looping map is still walked smoothly.
        /// </summary>
        void step_to(int dx, int dy)
        {
            x = round_x(x + dx);
            y = round_y(y + dy);
            real_x = (x - dx) * 256;
            real_y = (y - dy) * 256;
            increase_steps();
            move_failed = false;
        }

        public virtual void increase_steps()
        {
            stop_count = 0;
            update_bush_depth();
        }

        public void move_random()
        {
            switch (Globals.rangen.Next(4))
            {
                case 0: move_down(false); break;
                case 1: move_left(false); break;
                case 2: move_right(false); break;
                case 3: move_up(false); break;
            }
        }

        /// <summary>
        /// Along the longer distance first, then along the other if that fails.
        /// </summary>
        public void move_toward_player()
        {
            int sx = distance_x_from_player;
            int sy = distance_y_from_player;
            if (sx == 0 && sy == 0)
                return;
            if (Math.Abs(sx) > Math.Abs(sy))
            {
                if (sx > 0) move_left(); else move_right();
                if (move_failed && sy != 0)
                    if (sy > 0) move_up(); else move_down();
            }
            else
            {
                if (sy > 0) move_up(); else move_down();
                if (move_failed && sx != 0)
                    if (sx > 0) move_left(); else move_right();
            }
        }

        public void move_away_from_player()
        {
            int sx = distance_x_from_player;
            int sy = distance_y_from_player;
            if (sx == 0 && sy == 0)
                return;
            if (Math.Abs(sx) > Math.Abs(sy))
            {
                if (sx > 0) move_right(); else move_left();
                if (move_failed && sy != 0)
                    if (sy > 0) move_down(); else move_up();
            }
            else
            {
                if (sy > 0) move_down(); else move_up();
                if (move_failed && sx != 0)
                    if (sx > 0) move_right(); else move_left();
            }
        }

        public void move_forward()
        {
            switch (direction)
            {
                case 2: move_down(false); break;
                case 4: move_left(false); break;
                case 6: move_right(false); break;
                case 8: move_up(false); break;
            }
        }

        /// <summary>
        /// One step back, keeping the facing.
        /// </summary>
        public void move_backward()
        {
            bool last_direction_fix = direction_fix;
            direction_fix = true;
            switch (direction)
            {
                case 2: move_up(false); break;
                case 4: move_right(false); break;
                case 6: move_left(false); break;
                case 8: move_down(false); break;
            }
            direction_fix = last_direction_fix;
        }

        /// <summary>
        /// Jumps by the offsets (0, 0 jumps in place) if the landing tile is passable; the arc is
        /// higher for longer and slower jumps.
        /// </summary>
        public virtual void jump(int x_plus, int y_plus)
        {
            if (Math.Abs(x_plus) > Math.Abs(y_plus))
                set_direction(x_plus < 0 ? 4 : 6);
            else if (Math.Abs(y_plus) > Math.Abs(x_plus))
                set_direction(y_plus < 0 ? 8 : 2);
            if ((x_plus == 0 && y_plus == 0) || passable(x + x_plus, y + y_plus))
            {
                x = round_x(x + x_plus);
                y = round_y(y + y_plus);
                int distance = (int)Math.Round(Math.Sqrt(x_plus * x_plus + y_plus * y_plus));
                jump_peak = 10 + distance - move_speed;
                _jump_count = jump_peak * 2;
                stop_count = 0;
                straighten();
            }
        }

        /// <summary>
        /// The { x_plus, y_plus } form stored in Game_Party's follower move list.
        /// </summary>
        public void jump(int[] xy)
        {
            jump(xy[0], xy[1]);
        }
        #endregion

        #region Move routes
        /// <summary>
        /// Runs the route now (event command 205); the character's own route resumes once it ends.
        /// </summary>
        public void force_move_route(MoveRoute move_route)
        {
            if (original_move_route == null)
            {
                original_move_route = this.move_route;
                original_move_route_index = move_route_index;
            }
            this.move_route = move_route;
            move_route_index = 0;
            move_route_forcing = true;
            prelock_direction = 0;
            wait_count = 0;
            move_type_custom();
        }

        /// <summary>
        /// Runs the next route command when the character stands still, one command a frame. A
        /// blocked step is retried next frame unless the route is skippable. At the end a repeating
        /// route starts over and a forced one gives back the character's own route.
        /// </summary>
        void move_type_custom()
        {
            if (!stopping || move_route == null)
                return;
            MoveCommand command = move_route_index < move_route.list.Length ? move_route.list[move_route_index] : null;
            move_failed = false;
            if (command == null || command.code == 0)
            {
                if (move_route.repeat)
                    move_route_index = 0;
                else if (move_route_forcing)
                {
                    move_route_forcing = false;
                    move_route = original_move_route;
                    move_route_index = original_move_route_index;
                    original_move_route = null;
                }
                return;
            }
            run_move_command(command.code, command.parameters);
            if (!move_route.skippable && move_failed)
                return;
            move_route_index++;
        }

        void run_move_command(int code, object[] p)
        {
            switch (code)
            {
                case 1: move_down(); break;
                case 2: move_left(); break;
                case 3: move_right(); break;
                case 4: move_up(); break;
                case 5: move_lower_left(); break;
                case 6: move_lower_right(); break;
                case 7: move_upper_left(); break;
                case 8: move_upper_right(); break;
                case 9: move_random(); break;
                case 10: move_toward_player(); break;
                case 11: move_away_from_player(); break;
                case 12: move_forward(); break;
                case 13: move_backward(); break;
                case 14: jump(Convert.ToInt32(p[0]), Convert.ToInt32(p[1])); break;
                case 15: wait_count = Convert.ToInt32(p[0]) - 1; break;
                case 16: turn_down(); break;
                case 17: turn_left(); break;
                case 18: turn_right(); break;
                case 19: turn_up(); break;
                case 20: turn_right_90(); break;
                case 21: turn_left_90(); break;
                case 22: turn_180(); break;
                case 23: if (Globals.rangen.Next(2) == 0) turn_right_90(); else turn_left_90(); break;
                case 24: turn_random(); break;
                case 25: turn_toward_player(); break;
                case 26: turn_away_from_player(); break;
                case 27:
                case 28:
                    Globals.game_switches[Convert.ToInt32(p[0])] = code == 27;
                    Globals.game_map.need_refresh = true;
                    break;
                case 29: move_speed = Convert.ToInt32(p[0]); break;
                case 30: move_frequency = Convert.ToInt32(p[0]); break;
                case 31: walk_anime = true; break;
                case 32: walk_anime = false; break;
                case 33: step_anime = true; break;
                case 34: step_anime = false; break;
                case 35: direction_fix = true; break;
                case 36: direction_fix = false; break;
                case 37: through = true; break;
                case 38: through = false; break;
                case 39: transparent = true; break;
                case 40: transparent = false; break;
                case 41: set_graphic((string)p[0], Convert.ToInt32(p[1])); break;
                case 42: opacity = (byte)Convert.ToInt32(p[0]); break;
                case 43: blend_type = Convert.ToInt32(p[0]); break;
                case 44: (p[0] as AudioFile)?.play(); break;
                // 45 (script) carries RGSS code, which this engine does not run.
            }
        }
        #endregion

        #region Frame update
        public virtual void update()
        {
            if (jumping)
                update_jump();
            else if (moving)
                update_move();
            else
                update_stop();
            if (wait_count > 0)
                wait_count--;
            else if (move_route_forcing)
                move_type_custom();
            else if (!locked)
                update_self_movement();
            update_animation();
        }

        void update_jump()
        {
            _jump_count--;
            real_x = (real_x * _jump_count + x * 256) / (_jump_count + 1);
            real_y = (real_y * _jump_count + y * 256) / (_jump_count + 1);
            update_bush_depth();
        }

        void update_move()
        {
            int distance = 1 << move_speed;
            if (dash)
                distance *= 2;
            if (x * 256 < real_x)
                real_x = Math.Max(real_x - distance, x * 256);
            if (x * 256 > real_x)
                real_x = Math.Min(real_x + distance, x * 256);
            if (y * 256 < real_y)
                real_y = Math.Max(real_y - distance, y * 256);
            if (y * 256 > real_y)
                real_y = Math.Min(real_y + distance, y * 256);
            if (!moving)
                update_bush_depth();
            if (walk_anime)
                anime_count += 1.5f;
            else if (step_anime)
                anime_count += 1;
        }

        void update_stop()
        {
            if (step_anime)
                anime_count += 1;
            else if (pattern != original_pattern)
                anime_count += 1.5f;
            if (!locked)
                stop_count++;
        }

        void update_self_movement()
        {
            if (stop_count <= 30 * (5 - move_frequency))
                return;
            switch (move_type)
            {
                case 1:
                    // Two in six a random step, three in six forward, one in six a pause.
                    int r = Globals.rangen.Next(6);
                    if (r < 2) move_random();
                    else if (r < 5) move_forward();
                    else stop_count = 0;
                    break;
                case 2:
                    int sx = distance_x_from_player, sy = distance_y_from_player;
                    int t = Globals.rangen.Next(6);
                    if (Math.Abs(sx) + Math.Abs(sy) >= 20 || t == 4) move_random();
                    else if (t < 4) move_toward_player();
                    else move_forward();
                    break;
                case 3:
                    move_type_custom();
                    break;
            }
        }

        /// <summary>
        /// Walking frames cycle 0,1,2,1 (pattern 3 is drawn as 1); faster characters step faster.
        /// A character that stopped returns to its original frame unless it steps in place.
        /// </summary>
        void update_animation()
        {
            int speed = move_speed + (dash ? 1 : 0);
            if (anime_count > 18 - speed * 2)
            {
                if (!step_anime && stop_count > 0)
                    pattern = original_pattern;
                else
                    pattern = (pattern + 1) % 4;
                anime_count = 0;
            }
        }

        /// <summary>
        /// Characters at character level standing in a bush are drawn with their feet hidden.
        /// </summary>
        public virtual void update_bush_depth()
        {
            if (object_ || priority_type != 1 || _jump_count > 0)
            {
                bush_depth = 0;
                return;
            }
            bool bush = map_bush(x, y);
            if (bush && !moving)
                bush_depth = 8;
            else if (!bush)
                bush_depth = 0;
        }
        #endregion
    }
}
