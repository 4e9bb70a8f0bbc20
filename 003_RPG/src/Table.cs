using System.IO;

namespace RPG
{
	/// <summary>
	/// Read-only 3-D table of shorts (x fastest, then y, then z), as RGSS Table: class parameters,
	/// element and state ranks, animation cells. Layout: xsize, ysize, zsize, then every short.
	/// </summary>
	public class Table : IBinarizable
	{
		private int xsize, ysize, zsize;
		public short[] data = new short[0];

		public Table(int xsize, int ysize = 1, int zsize = 1)
		{
			this.xsize = xsize;
			this.ysize = ysize;
			this.zsize = zsize;
			data = new short[xsize * ysize * zsize];
		}
		public Table(BinaryReader br)
		{
			binary_read(br);
		}
		/// <summary>
		/// -1 outside the table (RGSS gives nil): an animation frame with fewer than the 15 cells
		/// Sprite_Base reads shows the missing ones as hidden (pattern -1).
		/// </summary>
		public int this[int x, int y, int z]
		{
			get
			{
				if (x < 0 || y < 0 || z < 0 || x >= xsize || y >= ysize || z >= zsize)
					return -1;
				return data[x + (y + z * ysize) * xsize];
			}
		}
		public void binary_write(BinaryWriter bw)
		{
			bw.Write(xsize);
			bw.Write(ysize);
			bw.Write(zsize);
			foreach (short s in data)
				bw.Write(s);
		}
		public void binary_read(BinaryReader br)
		{
			xsize = br.ReadInt32();
			ysize = br.ReadInt32();
			zsize = br.ReadInt32();
			data = new short[xsize * ysize * zsize];
			for (int i = 0; i < data.Length; i++)
				data[i] = br.ReadInt16();
		}
	}
}
