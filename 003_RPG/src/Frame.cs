using System.IO;

namespace RPG
{
	/// <summary>
	/// One animation frame: cell_data [cell, plane, 0] with planes pattern (-1 hides the cell),
	/// x, y, zoom, angle, mirror, opacity, blend type.
	/// </summary>
	public class Frame : IBinarizable
	{
		public Table cell_data = new Table(0, 8);

		public void binary_write(BinaryWriter bw)
		{
			cell_data.binary_write(bw);
		}
		public void binary_read(BinaryReader br)
		{
			cell_data = new Table(br);
		}
	}
}
