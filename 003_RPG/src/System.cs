using System.IO;

namespace RPG
{
	/// <summary>
	/// Game-wide settings as RGSS System: starting party and position, vehicles, title, battle-end
	/// and game-over music, the data version. The passage tables are loaded apart (Data/Passages,
	/// a ShortTable[]) into passages and are not part of this record.
	/// </summary>
	public class System : IBinarizable
	{
		public int version_id;
		public int[] party_members = new int[0];
		public int start_map_id, start_x, start_y;
		public Vehicle boat = new Vehicle(), ship = new Vehicle(), airship = new Vehicle();
		public BGM title_bgm = new BGM();
		public ME battle_end_me;
		public ME gameover_me = new ME();
		public ShortTable[] passages;

		public System() { }
		public System(BinaryReader reader)
		{
			binary_read(reader);
		}
		public void binary_write(BinaryWriter bw)
		{
			bw.Write(version_id);
			party_members.binary_write(bw);
			bw.Write(start_map_id);
			bw.Write(start_x);
			bw.Write(start_y);
			boat.binary_write(bw);
			ship.binary_write(bw);
			airship.binary_write(bw);
			title_bgm.binary_write(bw);
			bw.WriteOptional(battle_end_me);
			gameover_me.binary_write(bw);
		}
		public void binary_read(BinaryReader br)
		{
			version_id = br.ReadInt32();
			party_members = br.ReadArrayInt32();
			start_map_id = br.ReadInt32();
			start_x = br.ReadInt32();
			start_y = br.ReadInt32();
			boat = br.ReadIBinarizable<Vehicle>();
			ship = br.ReadIBinarizable<Vehicle>();
			airship = br.ReadIBinarizable<Vehicle>();
			title_bgm = new BGM(br);
			battle_end_me = br.ReadBoolean() ? new ME(br) : null;
			gameover_me = new ME(br);
		}

		/// <summary>
		/// Boat, ship or airship: its graphic, music and starting place.
		/// </summary>
		public class Vehicle : IBinarizable
		{
			public string character_name = "";
			public int character_index;
			public BGM bgm = new BGM();
			public int start_map_id, start_x, start_y;

			public void binary_write(BinaryWriter bw)
			{
				bw.WriteText(character_name);
				bw.Write(character_index);
				bgm.binary_write(bw);
				bw.Write(start_map_id);
				bw.Write(start_x);
				bw.Write(start_y);
			}
			public void binary_read(BinaryReader br)
			{
				character_name = br.ReadText();
				character_index = br.ReadInt32();
				bgm = new BGM(br);
				start_map_id = br.ReadInt32();
				start_x = br.ReadInt32();
				start_y = br.ReadInt32();
			}
		}
	}
}
