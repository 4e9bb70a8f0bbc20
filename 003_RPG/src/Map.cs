using System;
using System.Collections.Generic;
using System.IO;

namespace RPG
{
	/// <summary>
	/// A map as RGSS Map: size, scrolling, audio, encounters, parallax, the tile table
	/// (x, y, layer 0..2) and the events by id.
	/// </summary>
	public class Map : IBinarizable, IDisposable
	{
		public int width, height;
		public int scroll_type;
		public bool autoplay_bgm;
		public BGM bgm = new BGM();
		public bool autoplay_bgs;
		public BGS bgs = new BGS();
		public bool disable_dashing;
		public int[] encounter_list = new int[0];
		public float encounter_step = 30;
		public string parallax_name = "";
		public bool parallax_loop_x, parallax_loop_y;
		public int parallax_sx, parallax_sy;
		public ShortTable data;
		public Dictionary<int, Event> events = new Dictionary<int, Event>();

		public Map() : this(17, 13) { }
		/// <summary>
		/// An empty size x size map (ids past 1000 in Cache.Map).
		/// </summary>
		public Map(int size) : this(size, size) { }
		/// <summary>
		/// An empty map with no events, all tiles 0.
		/// </summary>
		public Map(int width, int height)
		{
			this.width = width;
			this.height = height;
			data = new ShortTable(width, height, 3);
		}
		public Map(BinaryReader reader)
		{
			binary_read(reader);
		}
		/// <summary>
		/// The tile table under the name Game_Battle reads.
		/// </summary>
		public ShortTable Table
		{
			get { return data; }
		}
		/// <summary>
		/// Tile id at (x, y) on layer z; 0 off the map.
		/// </summary>
		public int getValue(int x, int y, int z)
		{
			if (x < 0 || y < 0 || z < 0 || x >= data.sizex || y >= data.sizey || z >= data.sizez)
				return 0;
			return data[x, y, z];
		}
		/// <summary>
		/// Digests the parameters of every command on every event page (see
		/// EventCommand.DigestParameters); Cache.Map calls it after loading.
		/// </summary>
		public void DigestParameters()
		{
			foreach (Event e in events.Values)
				foreach (Event.Page page in e.pages)
					foreach (EventCommand command in page.list)
						command.DigestParameters();
		}
		public void Dispose()
		{
			events.Clear();
			data = new ShortTable(0, 0, 0);
		}
		public void binary_write(BinaryWriter bw)
		{
			bw.Write(width);
			bw.Write(height);
			bw.Write(scroll_type);
			bw.Write(autoplay_bgm);
			bgm.binary_write(bw);
			bw.Write(autoplay_bgs);
			bgs.binary_write(bw);
			bw.Write(disable_dashing);
			encounter_list.binary_write(bw);
			bw.Write(encounter_step);
			bw.WriteText(parallax_name);
			bw.Write(parallax_loop_x);
			bw.Write(parallax_loop_y);
			bw.Write(parallax_sx);
			bw.Write(parallax_sy);
			data.binary_write(bw);
			bw.Write(events.Count);
			foreach (var pair in events)
			{
				bw.Write(pair.Key);
				pair.Value.binary_write(bw);
			}
		}
		public void binary_read(BinaryReader br)
		{
			width = br.ReadInt32();
			height = br.ReadInt32();
			scroll_type = br.ReadInt32();
			autoplay_bgm = br.ReadBoolean();
			bgm = new BGM(br);
			autoplay_bgs = br.ReadBoolean();
			bgs = new BGS(br);
			disable_dashing = br.ReadBoolean();
			encounter_list = br.ReadArrayInt32();
			encounter_step = br.ReadSingle();
			parallax_name = br.ReadText();
			parallax_loop_x = br.ReadBoolean();
			parallax_loop_y = br.ReadBoolean();
			parallax_sx = br.ReadInt32();
			parallax_sy = br.ReadInt32();
			data = br.ReadIBinarizable<ShortTable>();
			int count = br.ReadInt32();
			events = new Dictionary<int, Event>(count);
			for (int i = 0; i < count; i++)
				events[br.ReadInt32()] = new Event(br);
		}
	}
}
