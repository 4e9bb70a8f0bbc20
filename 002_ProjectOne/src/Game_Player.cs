using System;
using Microsoft.Xna.Framework.Input;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using RPG;

namespace ProjectOne {
  public class Game_Player : Game_Character, IBinarizable {
    
    // Character constants
    private static int CENTER_X {
      get { return (Globals.mapMaxWidth / 2 - 16) * 8; }
    }
    private static int CENTER_Y {
      get { return (Globals.mapMaxHeight / 2 - 16) * 8; }
    }

    // Define public instance variables
    public int vehicle_type;
    private bool vehicle_getting_on;
    private bool vehicle_getting_off;
    private bool transferring;
    public int new_map_id;
    private int new_x;
    private int new_y;
    private int new_direction;
    private BGM walking_bgm;
    private int _encounter_count;

    private int last_time_encounter_step = 30;
    private int last_triggered_event_id = -1;
    private int[] triggers_overlap = {1,2};
    private int[] triggers_ok1 = new int[1];
    private int[] triggers_ok2 = {0,1,2};

    public Game_Player() {
      initialize();
    }

    public override void binary_read(BinaryReader br) {
      base.binary_read(br);
      vehicle_type = br.ReadInt32();
      vehicle_getting_on = br.ReadBoolean();
      vehicle_getting_off = br.ReadBoolean();
      transferring = br.ReadBoolean();
      new_map_id = br.ReadInt32();
      new_x = br.ReadInt32();
      new_y = br.ReadInt32();
      new_direction = br.ReadInt32();
      if (br.ReadBoolean())
        walking_bgm = new BGM(br);
      _encounter_count = br.ReadInt32();
      last_time_encounter_step = br.ReadInt32();
      last_triggered_event_id = br.ReadInt32();
    }

    // Object initialization
    public void initialize() {
      base.initialize();
      vehicle_type = -1;
      vehicle_getting_on = false;
      vehicle_getting_off = false;
      transferring = false;
      new_map_id = 0;
      new_x = 0;
      new_y = 0;
      new_direction = 0;
      walking_bgm = null;
    }

    /*=====>
    // Return whether character is stopping
    =====*/
    public override bool stopping {
      get {
        if (vehicle_getting_on)
          return false;
        if (vehicle_getting_off)
          return false;
        return base.stopping;
      }
    }

    /*=====>
    // Request map change
    =====*/
    public void reserve_transfer(int map_id, int x, int y, int direction) {
      transferring = true;
      new_map_id = map_id;
      new_x = x;
      new_y = y;
      new_direction = direction;
    }

    // Determine if in in the process of transferring
    public bool transfer {
      get {
        return transferring;
      }
    }

    /*=====>
    // Execute transfer
    =====*/
    public void perform_transfer() {
      if (!transferring) return;
      transferring = false;

      // Set player direction
      set_direction(new_direction);
      foreach (var f in Globals.game_party.followers) f.set_direction(direction);
      // Set up a map other than the same one
      if (Globals.game_map.map_id != new_map_id) {
        Globals.game_map.setup(new_map_id);
        Globals.AdProvider.Check_And_Launch_Scene();
        Globals.Input.clear();
        Globals.Input.pause_touch_input = 5;
        Globals.Initialize(false);
      }
      if (new_map_id < Globals.game_party.unlocks.areas.Length) Globals.game_party.unlocks.areas[new_map_id] = true;
      moveto(new_x, new_y);
    }

    internal void AppendCrashInfos(StringBuilder sb) {
      sb.AppendLine("Game_Player:");
      sb.AppendLine(String.Format("XYd:{0},{1},{2}", x,y,direction));
    }

/*=====>
    // Determine if player can move to or pass through the target tile

#=====*/

    public override bool map_passable(int x, int y) {

      switch (vehicle_type) {
        case 0:
        return Globals.game_map.boat_passable(x, y);
      case 1:
        return Globals.game_map.ship_passable(x, y);
      case 2:
        return true;
      default:
        return base.map_passable(x, y);
      }
    }

/*=====>
    // Decide whether the player can move to or pass through the target tile
#=====*/

    public bool can_walk(int x, int y) {
      int temp_vehicle_type = vehicle_type;
      vehicle_type = -1;
      bool pass_result = passable(x, y);
      vehicle_type = temp_vehicle_type;
      return pass_result;
    }

/*=====>
    // Determine if the airship may land at the target tile
#=====*/

    public bool airship_land_ok(int x, int y) {
      // Blimp's long shadow appears at the position at which
      // landing is tried for and prohibited when there is another
      // event at that position
      if (!Globals.game_map.airship_land_ok(x, y))
        return false;
      // Check all events on the map, come back false if any is
      // at target position
      if (Globals.game_map.events_xy(x, y).Any())
        return false;
      return true;
    }

    // Determine if you are in a vehicle
    public bool in_vehicle {
      get {
        return vehicle_type >= 0;
      }
    }

    // Determine if you are in an airship
    public bool in_airship {
      get {
        return vehicle_type == 2;
      }
    }

    public override bool dash {
      get {
        // No dashing while the move route is forced
        if (move_route_forcing) return false;
        // If dash is forbidden
        if (Globals.game_map.disable_dash) return false;
        // If in a vehicle
        if (in_vehicle) return false;
        // If the input run key is pressed
        return Globals.Input.run();
      }
    }

    public override bool debug_through {
      get {
        return Constants.developer_mode_enabled &&
          Globals.Input.turbo;
      }
    }

    public void center(int x, int y) {
      // Compute display coordinates from X, Y coordinates of center
      int x2 = x * 256 - CENTER_X;
      int y2 = y * 256 - CENTER_Y;

      // Get largest value of possible range
      double max_x = Math.Floor((double)Math.Min(Globals.mapMaxWidth/32, Globals.game_map.width));
      double max_y = Math.Floor((double)Math.Min(Globals.mapMaxHeight/32, Globals.game_map.height));

      // If the map is smaller than the screen
      if (Globals.game_map.width < max_x) {
        x2 = -(int)((max_x - Globals.game_map.width) / 2d
          * 256d);
      }

      // If not looping horizontally
      else if (!Globals.game_map.loop_horizontal) {

        // Get maximum value of scroll amount
        int x_max = (int)((Globals.game_map.width - max_x)
          * 256d);

        // Correct display coordinates
        x2 = Math.Max(0, Math.Min(x2, x_max));
      }

      // If the map is smaller than the screen
      if (Globals.game_map.height < max_y) {
        y2 = -(int)((max_y - Globals.game_map.height) / 2d
          * 256d);
      }

      // If not looping vertically
      else if (!Globals.game_map.loop_vertical) {

        // Get maximum value of scroll amount
        int y_max = (int)((Globals.game_map.height - max_y)
          * 256d);

        // Correct display coordinates
        y2 = Math.Max(0, Math.Min(y2, y_max));
      }

      // Set display position
      Globals.game_map.set_display_pos(x2, y2);
    }

    public override void moveto(int x, int y) {
      Globals.game_party.moveto_party(x, y);
      base.moveto(x, y);
      center(x, y);
      make_encounter_count();
      if (in_vehicle)
        Globals.game_map.vehicles[vehicle_type].refresh();
    }

    public override void increase_steps() {
      base.increase_steps();
      if (move_route_forcing) return;
      // Don't update item usage or random encounters when on a vehicle
      if (in_vehicle) return;
      Globals.game_party.increase_steps();
      Globals.game_party.on_player_walk();
    }

    public int encounter_count {
      get { return _encounter_count; }
      set { _encounter_count = value; }
    }

    /*=====>
    // Set number of steps until next random encounter
    =====*/
    public void make_encounter_count() {
      if (encounter_count <= 0) {
        if (Globals.game_map.map_id != 0) {
          var n = Globals.game_map.encounter_step;
          last_time_encounter_step = n;
          encounter_count = (int)(n * (Globals.rangen.NextDouble() +
            Globals.rangen.NextDouble() + Globals.rangen.NextDouble() +
            Globals.rangen.NextDouble() + Globals.rangen.NextDouble() +
            Globals.rangen.NextDouble() + Globals.rangen.NextDouble() +
            Globals.rangen.NextDouble() + Globals.rangen.NextDouble() +
            Globals.rangen.NextDouble()) / 5) + 1;
        }
      } else {
        // NEW: We try to adjust for possible encounter step changes midground
        encounter_count = Math.Max(encounter_count + Globals.game_map.encounter_step - last_time_encounter_step, 5);
        last_time_encounter_step = Globals.game_map.encounter_step;
      }
    }

    public bool in_area(Area area) {
      if (area == null) return false;
      if (Globals.game_map.map_id != area.map_id) return false;
      if (x < area.rect.X) return false;
      if (y < area.rect.Y) return false;
      if (x >= area.rect.X + area.rect.Width) return false;
      if (y >= area.rect.Y + area.rect.Height) return false;
      return true;
    }

    public int make_encounter_troop_id() {
      // Set up list of area + map encounters
      var l = new List<int>();
      l.AddRange(Globals.game_map.encounter_list);
      foreach (var a in Globals.data_areas) {
        if (in_area(a)) l.AddRange(a.encounter_list);
      }

      if (l.Count == 0) {
        // Nothing to encounter here
        make_encounter_count();
        return 0;
      }
      else return l[Globals.rangen.Next(l.Count)];
    }



    public void refresh() {
      if (Globals.game_party.members().Count == 0) {
        character_name = "";
        character_index = 0;
        return;
      }
      var actor = (Game_Actor)Globals.game_party.members()[0];
      character_name = actor.character_name;
      character_index = actor.character_index;
    }

    // Start event that overlaps with same coordinates
    public bool check_event_trigger_here(int[] triggers) {
      if (Globals.game_map.interpreter.running())
        return false;
      bool result = false;
      var elle = Globals.game_map.events_xy(x, y);
      if (elle != null) {
        foreach (Game_Event event_ in elle) {
          if (Array.Exists(triggers, trigger => trigger == event_.trigger) &&
              event_.priority_type != 1 && last_triggered_event_id != event_.id) {
            event_.start();
            last_triggered_event_id = event_.id;
            if (event_.starting)
              result = true;
          }
        }
      }
      return result;
    }

    // Start event in front of player or 2 tiles away.
    public bool check_event_trigger_there(int[] triggers) {
      var result = false;
      if (Globals.game_map.interpreter.running())
        return result;
      // Calculate front event coordinates
      int new_x = Globals.game_map.x_with_direction(x, direction);
      int new_y = Globals.game_map.y_with_direction(y, direction);
      // Start matching events in front of the player
      var e = Globals.game_map.events_xy(new_x, new_y).Where(ev => triggers.Contains(ev.trigger));
      foreach (var e_ in e) {
        if (e_.priority_type == 1) {
          e_.start();
          result = true;
        }
      }

      // If an event was not found, and the tile in front is a counter
      if (!result && Globals.game_map.counter(new_x, new_y)) {
        // Calculate far event coordinates
        new_x = Globals.game_map.x_with_direction(new_x, direction);
        new_y = Globals.game_map.y_with_direction(new_y, direction);
        // Start matching events behind the counter
        e = Globals.game_map.events_xy(new_x, new_y).Where(ev => triggers.Contains(ev.trigger));
        foreach (var e_ in e) {
          if (e_.priority_type == 1) {
            e_.start();
            result = true;
          }
        }
      }
      return result;
    }

    // If there is an event with which a player collided
    public override bool check_event_trigger_touch(int x, int y) {
      bool result = false;
      if (Globals.game_map.interpreter.running())
        return result;
      foreach (var event_ in Globals.game_map.events_xy(x, y)) {
        if (event_.trigger == 2 ||
            event_.trigger == 1) {
          if (event_.priority_type == 1 && event_.id != last_triggered_event_id) {
            event_.start();
            last_triggered_event_id = event_.id;
            result = true;
          }
        }
      }
      return result;
    }

    public void move_by_input() {
      if (!movable)return;
      if (Globals.game_map.interpreter.running())
        return;

      int dir = Globals.Input.GetMoveDir();
      switch (dir) {
      case 8:
        move_up();
        break;
      case 6:
        move_right();
        break;
      case 4:
        move_left();
        break;
      case 2:
        move_down();
        break;
      case 0:
        move_failed = true;
        break;
      }

      if (!move_failed)
        last_triggered_event_id = -1;
    }

    /*=====>
    // Determine if you are allowed to move
    =====*/
    public bool movable {
      get {
        if (moving)
          return false;
        if (move_route_forcing)
          return false;
        if (vehicle_getting_on)
          return false;
        if (vehicle_getting_off)
          return false;
        if (Globals.game_message.visible)
          return false;
        if (Globals.Input.InsertingText)
          return false;
        if (in_airship && !Globals.game_map.airship.movable)
          return false;
        return true;
      }
    }

    /*=====>
    // Frame update
    =====*/
    public override void update()
    {
      Globals.game_party.update_followers();
      int last_real_x = real_x;
      int last_real_y = real_y;
      var lastmoving = moving;
      // Move player in the input direction
      move_by_input();
      // Update character frame count
      base.update();
      update_scroll(last_real_x, last_real_y);
      // If vehicle is boarded or disembarked
      update_vehicle();
      // If character is stopped
      update_nonmoving(lastmoving);
    }

    public void update_scroll(int last_real_x, int last_real_y) {

      // Calculate distance between coordinates before and after movement
      int ax1 = Globals.game_map.adjust_x(last_real_x);
      int ay1 = Globals.game_map.adjust_y(last_real_y);
      int ax2 = Globals.game_map.adjust_x(real_x);
      int ay2 = Globals.game_map.adjust_y(real_y);
      // Scroll map so as to align player's center
      if (ay2 > ay1 && ay2 > CENTER_Y) {
        Globals.game_map.scroll_down(ay2 - ay1);
      }
      if (ax2 < ax1 && ax2 < CENTER_X) {
        Globals.game_map.scroll_left(ax1 - ax2);
      }
      if (ax2 > ax1 && ax2 > CENTER_X) {
        Globals.game_map.scroll_right(ax2 - ax1);
      }
      if (ay2 < ay1 && ay2 < CENTER_Y) {
        Globals.game_map.scroll_up(ay1 - ay2);
      }
    }

    public void update_vehicle() {
      // If player is boarding
      if (in_vehicle) {
        // Get on stagecoach, boat or ship
        var v = Globals.game_map.vehicles[vehicle_type];
        if (vehicle_getting_on) {
          if (!moving) {
            direction = v.direction;
            move_speed = v.speed;
            vehicle_getting_on = false;
            transparent = true;
          }
        } else if (vehicle_getting_off) {   // If dismounting
          if (!moving && v.altitude == 0) {
            vehicle_getting_off = false;
            vehicle_type = -1;
            transparent = false;
          }
        } else {
          v.sync_with_player();
          move_speed = v.speed;
        }
      }
    }

    /*=====>
    //  If a character is not moving
    =====*/
    public void update_nonmoving(bool last_moving) {
      // If message window/game_map interpreter not currently running
      if (Globals.game_map.interpreter.running()) return;
      // Actor stops if moving
      if (moving) return;
      if (check_touch_event() && last_moving) return;
      // Action button

      if (!Globals.Input.InsertingText && !Globals.game_message.visible &&
      Globals.Input.click(Command.ACCEPT)) {
        // If player is getting off a vehicle or on one
        if (get_on_off_vehicle()) return;
        // If it is possible to perform decision/action type event
        if (check_action_event()) return;
      }
      // If previous coordinates and current coordinates are not the same
      if (last_moving) {
        update_encounter(); // Check for encounter of enemy
      }
    }

    /*=====>
    // Random encounter count by update
    =====*/
    public void update_encounter() {
      // If CTRL + RUN are held at the same time, or encounters are debug-disabled
      if (Constants.developer_mode_enabled) {
        if ((Globals.Input.press(Command.CTRL) &&
            Globals.Input.press(Command.RUN)) ||
            Game_Map.debug_encounter_disabled) {
          return;
        }
      }

      // Absolutely no encounters inside of a vehicle
      if (in_vehicle) return;

      // NEW: Hack to include area encounters
      if (Globals.game_map.map_id == 444 &&
        Globals.data_world_encounters.data[x, y, 2] >= 768) {
        var aid = Globals.data_world_encounters.data[x, y, 2] - 768;
        if (aid < Globals.data_areas.Length) {
          Globals.game_map.encounter_list = Globals.data_areas[aid].encounter_list;
          Globals.game_variables.expected_level_for_battles = Globals.data_areas[aid].expected_level;
        }
      }

      // If encounter list is not blank and encounters are enabled
      if (Globals.game_map.encounter_list.Length != 0
          && !Globals.game_system.encounter_disabled) {
        // Faster advancement to next encounter if in a bush
        if (Globals.game_map.bush(x, y)) {
          encounter_count -= 2;
        } else {
          encounter_count -= 1;
        }
      }
    }

    // On update, if player is not stopped, same coordinates event start, event type is players_touch event
    public bool check_touch_event() {
      if (in_airship) return false;
      // Check same coordinate event with alternate determinant
      return check_event_trigger_here(triggers_overlap);
    }


    // If the Action Button was pressed, front event start
    public bool check_action_event() {
      if (in_airship) return false;
      if (check_event_trigger_here(triggers_ok1)) return true;
      return check_event_trigger_there(triggers_ok2);
    }

    /*=====>
    # - Start ship and airplane
    =====*/
    public bool get_on_off_vehicle() {
      if (!movable) return false;
      // If player is getting in or off vehicle
      if (in_vehicle)
        return get_off_vehicle();
      else
        return get_on_vehicle();
    }

    public bool get_on_vehicle() {
      int x1 = Globals.game_map.x_with_direction(x, direction);
      int y1 = Globals.game_map.y_with_direction(y, direction);
      if (Globals.game_map.airship.pos(x, y)) {
        get_on_airship();
        return true;
      }
      if (Globals.game_map.ship.pos(x1, y1)) {
        get_on_ship();
        return true;
      }
      if (Globals.game_map.boat.pos(x1, y1)) {
        get_on_boat();
        return true;
      }
      return false;
    }

    public void get_on_boat() {
      vehicle_getting_on = true;
      vehicle_type = 0;
      force_move_forward();
      walking_bgm = Globals.Sound.LastBGM;
      Globals.game_map.boat.get_on();
    }

    public void get_on_ship() {
      vehicle_getting_on = true;
      vehicle_type = 1;
      force_move_forward();
      walking_bgm = Globals.Sound.LastBGM;
      Globals.game_map.ship.get_on();
    }

    public void get_on_airship() {
      vehicle_getting_on = true;
      vehicle_type = 2;
      through = true;
      walking_bgm = Globals.Sound.LastBGM;
      Globals.game_map.airship.get_on();
    }

    public bool get_off_vehicle() {
      // For airship
      if (in_airship) {
        if (!airship_land_ok(x, y)) {
          return false;
        }
      } else {
        // For others
        int x1 = Globals.game_map.x_with_direction(x, direction);
        int y1 = Globals.game_map.y_with_direction(y, direction);
        if (!can_walk(x1, y1) ||
            Globals.game_map.events_xy(x1, y1).Any()) {
          return false;
        }
      }
      Globals.game_map.vehicles[vehicle_type].get_off();
      if (in_airship) {
        direction = 2;
      } else {
        force_move_forward();
        transparent = false;
      }
      vehicle_getting_off = true;
      move_speed = 4;
      through = false;
      if (walking_bgm != null) {
        walking_bgm.play();
      }
      make_encounter_count();
      return true;
    }

    public override int screen_z {
      get {
        if (priority_type == 2) return 200;
        if (priority_type == 0) return 60;
        if (tile_id > 0) {
          if ((Globals.game_map.passages.data[tile_id] & 0x10) == 0x10)
            return 160;
          return 40;
        }
        return 103;
      }
    }

    public void force_move_forward() {
      through = true;
      move_forward();
      through = false;
    }

    public override void move_down() {
      move_down(true);
    }

    public override void move_down(bool turn_enabled) {
      next_dir = 2;
      if (passable(x, y + 1))
        Globals.game_party.update_move(2, turn_enabled);
      base.move_down(turn_enabled);
    }

    public override void move_left() {
      move_left(true);
    }

    public override void move_left(bool turn_enabled) {
      next_dir = 4;
      if (passable(x - 1, y))
        Globals.game_party.update_move(4, turn_enabled);
      base.move_left(turn_enabled);
    }

    public override void move_right() {
      move_right(true);
    }

    public override void move_right(bool turn_enabled) {
      next_dir = 6;
      if (passable(x + 1, y))
        Globals.game_party.update_move(6, turn_enabled);
      base.move_right(turn_enabled);
    }

    public override void move_up() {
      move_up(true);
    }

    public override void move_up(bool turn_enabled) {
      next_dir = 8;
      if (passable(x, y - 1))
        Globals.game_party.update_move(8, turn_enabled);
      base.move_up(turn_enabled);
    }

    public override void move_lower_left() {
      if (passable(x - 1, y) && passable(x, y + 1))
        Globals.game_party.update_move(1, true);
      base.move_lower_left();
    }

    public override void move_lower_right() {
      if (passable(x + 1, y) && passable(x, y + 1))
        Globals.game_party.update_move(3, true);
      base.move_lower_right();
    }

    public override void move_upper_left() {
      if (passable(x - 1, y) && passable(x, y - 1))
        Globals.game_party.update_move(7, true);
      base.move_upper_left();
    }

    public override void move_upper_right() {
      if (passable(x + 1, y) && passable(x, y - 1))
        Globals.game_party.update_move(9, true);
      base.move_upper_right();
    }

    public override void jump(int x_plus, int y_plus) {
      int new_x = x + x_plus;
      int new_y = y + y_plus;
      if (((x_plus == 0 && y_plus == 0) || passable(new_x, new_y))) {
        Globals.game_party.update_move(5, new int[] { x_plus, y_plus });
      }
      base.jump(x_plus, y_plus);
    }

    public override void binary_write(BinaryWriter bw) {
      base.binary_write(bw);
      bw.Write(vehicle_type);
      bw.Write(vehicle_getting_on);
      bw.Write(vehicle_getting_off);
      bw.Write(transferring);
      bw.Write(new_map_id);
      bw.Write(new_x);
      bw.Write(new_y);
      bw.Write(new_direction);
      if (walking_bgm != null) {
        bw.Write(true);
        walking_bgm.binary_write(bw);
      } else
        bw.Write(false);
      bw.Write(_encounter_count);
      bw.Write(last_time_encounter_step);
      bw.Write(last_triggered_event_id);
    }
  }
  }
