using System.IO;
using Microsoft.Xna.Framework;

namespace RPG
{
	/// <summary>
	/// An encounter area: a tile rectangle on a map with its own troop list. The name starts with
	/// the expected party level ("12_Forest"), which Scene_Loading parses into expected_level.
	/// </summary>
	public class Area : IBinarizable
	{
		public int id;
		public string name = "";
		public int map_id;
		public Rectangle rect;
		public int[] encounter_list = new int[0];
		public int expected_level;

		public static Area[] LoadArray(BinaryReader reader)
		{
			return reader.ReadArray<Area>();
		}
		public void binary_write(BinaryWriter bw)
		{
			bw.Write(id);
			bw.WriteText(name);
			bw.Write(map_id);
			bw.Write(rect.X);
			bw.Write(rect.Y);
			bw.Write(rect.Width);
			bw.Write(rect.Height);
			encounter_list.binary_write(bw);
		}
		public void binary_read(BinaryReader br)
		{
			id = br.ReadInt32();
			name = br.ReadText();
			map_id = br.ReadInt32();
			rect = new Rectangle(br.ReadInt32(), br.ReadInt32(), br.ReadInt32(), br.ReadInt32());
			encounter_list = br.ReadArrayInt32();
		}
	}
}
