using System;
using System.IO;

namespace RPG
{
	/// <summary>
	/// Writable 3-D table of shorts (x fastest, then y, then z): map tiles (x, y, layer) and
	/// passage flags by tile id. Same layout as Table: sizex, sizey, sizez, then every short.
	/// </summary>
	public class ShortTable : IBinarizable
	{
		public int sizex, sizey, sizez;
		public short[] data = new short[0];

		public ShortTable() { }
		public ShortTable(int sizex, int sizey = 1, int sizez = 1)
		{
			this.sizex = sizex;
			this.sizey = sizey;
			this.sizez = sizez;
			data = new short[sizex * sizey * sizez];
		}
		public short this[int x, int y, int z]
		{
			get { return data[x + (y + z * sizey) * sizex]; }
			set { data[x + (y + z * sizey) * sizex] = value; }
		}
		/// <summary>
		/// True when a cell in [imin, imax) x [jmin, jmax) x [kmin, kmax) satisfies the predicate.
		/// x and y wrap around the table (looping maps ask for columns past the edge); z is clipped.
		/// </summary>
		public bool test(int imin, int imax, int jmin, int jmax, int kmin, int kmax, Func<short, bool> predicate)
		{
			if (sizex == 0 || sizey == 0)
				return false;
			for (int k = Math.Max(kmin, 0); k < Math.Min(kmax, sizez); k++)
				for (int j = jmin; j < jmax; j++)
				{
					int y = ((j % sizey) + sizey) % sizey;
					for (int i = imin; i < imax; i++)
						if (predicate(this[((i % sizex) + sizex) % sizex, y, k]))
							return true;
				}
			return false;
		}
		public void binary_write(BinaryWriter bw)
		{
			bw.Write(sizex);
			bw.Write(sizey);
			bw.Write(sizez);
			foreach (short s in data)
				bw.Write(s);
		}
		public void binary_read(BinaryReader br)
		{
			sizex = br.ReadInt32();
			sizey = br.ReadInt32();
			sizez = br.ReadInt32();
			data = new short[sizex * sizey * sizez];
			for (int i = 0; i < data.Length; i++)
				data[i] = br.ReadInt16();
		}
	}
}
