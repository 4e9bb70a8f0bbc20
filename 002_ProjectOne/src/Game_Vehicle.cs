/*
 * Map character for a boat, ship or airship, where type 0 to 2 selects which vehicle record in
 * data_system supplies the graphic, BGM and start position. refresh places it: a driven vehicle
 * follows the player, and a parked one is moved to its stored tile when it is on the current map.
 * pos and transparent hide it on other maps. Only the airship uses altitude: update raises it by
 * one per call while driven, up to 32, and lowers it after landing, while screen_y draws it higher
 * and movable holds it until it is fully airborne.
 */
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RPG;

namespace ProjectOne
{
	// Game_Vehicle
	//
	// The game object class for a vehicle. It contains functionality for
	// reflection of passage settings, script control, etc. It also can
	// load the vehicle graphic and BGM from the database.
	public class Game_Vehicle : Game_Character, IBinarizable
	{
		static int MAX_ALTITUDE=32;
		public int type; // 0:boat 1:ship 2:airship
		public int altitude; // ship, airship altitude
		public bool driving; // is currently riding?
		public int map_id;
		public BGM bgm;
		public Game_Vehicle(){}
		// Initialization
		//     type: vehicle type (0 to 2)
		public Game_Vehicle(int type) {
			initialize();
			this.type = type;
			this.altitude = 0;
			this.driving = false;
			this.direction = 4;
			this.walk_anime = false;
			this.step_anime = false;
			load_system_settings();
		}
		public override void binary_read(BinaryReader br){
			base.binary_read(br);
			type=br.ReadInt32();
			altitude=br.ReadInt32();
			driving=br.ReadBoolean();
			map_id=br.ReadInt32();
			// A flag written ahead of the BGM records whether one follows, in the same order
			// binary_write uses.
			if(br.ReadBoolean()){
				bgm=new BGM(br);
			}
		}
		// Loads a vehicle graphic, sound effect, and passage settings from the
		// database.
		public void load_system_settings() {
			global::RPG.System.Vehicle vehicle;
			switch(type) {
			case 0:
				vehicle = Globals.data_system.boat;
				break;
			case 1:
				vehicle = Globals.data_system.ship;
				break;
			case 2:
				vehicle = Globals.data_system.airship;
				break;
			default:
				// Any type outside 0 to 2 leaves the graphic, BGM and position unchanged.
				vehicle = null;
				break;
			}
			if(vehicle!=null) {
				character_name = vehicle.character_name;
				character_index = vehicle.character_index;
				bgm = vehicle.bgm;
				map_id = vehicle.start_map_id;
				x = vehicle.start_x;
				y = vehicle.start_y;
			}
		}
		public void refresh() {
			if(driving) {
				map_id = Globals.game_map.map_id;
				sync_with_player();
			} else if(map_id == Globals.game_map.map_id) {
				moveto(x, y);
			}
			switch(type) {
			case 0:
				priority_type = 1;
				move_speed = 5;
				break;
			case 1:
				priority_type = 1;
				move_speed = 5;
				break;
			case 2:
				// The airship takes priority 2 while driven and 0 when parked; boats and ships
				// always use 1.
				priority_type = driving ? 2 : 0;
				move_speed = 6;
				break;
			}
			walk_anime = driving;
			step_anime = driving;
		}
		// Set position
		// x: new x coordinate
		// y: new y coordinate
		public void set_location(int map_id, int x, int y) {
			this.map_id = map_id;
			this.x = x;
			this.y = y;
			refresh();
		}
		public override bool pos(int x, int y) {
			return map_id == Globals.game_map.map_id && base.pos(x, y);
		}
		public override bool transparent {
			get {
				return map_id != Globals.game_map.map_id;
			}
		}
		public void get_on() {
			driving = true;
			walk_anime = true;
			step_anime = true;
			// Only the airship raises its priority here; update lowers it again once altitude
			// reaches 0.
			if (type == 2)
				priority_type = 2;
			bgm.play();
		}
		public void get_off() {
			driving = false;
			walk_anime = false;
			step_anime = false;
			direction = 4;
		}
		public void sync_with_player() {
			x = Globals.game_player.x;
			y = Globals.game_player.y;
			real_x = Globals.game_player.real_x;
			real_y = Globals.game_player.real_y;
			direction = Globals.game_player.direction;
			// Followers are moved onto the player's tile and the party move list is emptied.
			foreach (var follower in Globals.game_party.followers) {
				follower.x = Globals.game_player.x;
				follower.y = Globals.game_player.y;
			}
			Globals.game_party.move_list.Clear();
			update_bush_depth();
		}
		public int speed {
			get {
				return move_speed;
			}
		}
		public override int screen_y {
			get {
				// At full altitude of 32 the sprite is drawn 32 units above its tile position.
				return base.screen_y - altitude;
			}
		}
		public bool movable {
			get {
				// An airship at altitude 20 cannot move; it must reach 32 first.
				if (type == 2 && altitude < Game_Vehicle.MAX_ALTITUDE)
					return false;
				return !moving;
			}
		}
		public override void update() {
			base.update();
			// Boats and ships return here, so their altitude never changes.
			if (type != 2)
				return;
			if (driving) {
				if (altitude < Game_Vehicle.MAX_ALTITUDE)
					altitude += 1;
			} else {
				if (altitude > 0) {
					altitude -= 1;
					if (altitude == 0)
						priority_type = 0;
				}
			}
		}
		
		/// <summary>
		/// Field order must match binary_read exactly, including the flag written ahead of the BGM.
		/// </summary>
		public override void binary_write(BinaryWriter bw){
			base.binary_write(bw);
			bw.Write(type);
			bw.Write(altitude);
			bw.Write(driving);
			bw.Write(map_id);
			if(bgm!=null){
				bw.Write(true);
				bgm.binary_write(bw);
			}else{
				bw.Write(false);
			}
		}
	}
}
