using System.IO;

namespace RPG
{
	/// <summary>
	/// An enemy placed in a troop: which enemy, where, hidden until it appears, and whether it can
	/// die.
	/// </summary>
	public class Member : IBinarizable
	{
		public int enemy_id = 1;
		public int x, y;
		public bool hidden;
		public bool immortal;

		public void binary_write(BinaryWriter bw)
		{
			bw.Write(enemy_id);
			bw.Write(x);
			bw.Write(y);
			bw.Write(hidden);
			bw.Write(immortal);
		}
		public void binary_read(BinaryReader br)
		{
			enemy_id = br.ReadInt32();
			x = br.ReadInt32();
			y = br.ReadInt32();
			hidden = br.ReadBoolean();
			immortal = br.ReadBoolean();
		}
	}
}
