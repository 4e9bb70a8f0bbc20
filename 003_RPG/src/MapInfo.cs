using System.IO;

namespace RPG
{
	/// <summary>
	/// A map's entry in the map list (Globals.data_mapinfo, indexed by map id): its name.
	/// </summary>
	public class MapInfo : IBinarizable
	{
		public string name = "";

		public static MapInfo[] LoadArray(BinaryReader reader)
		{
			return reader.ReadArray<MapInfo>();
		}
		public void binary_write(BinaryWriter bw)
		{
			bw.WriteText(name);
		}
		public void binary_read(BinaryReader br)
		{
			name = br.ReadText();
		}
	}
}
