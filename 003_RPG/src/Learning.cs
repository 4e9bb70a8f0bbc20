using System.IO;

namespace RPG
{
	/// <summary>
	/// A skill a class learns at a level.
	/// </summary>
	public class Learning : IBinarizable
	{
		public int level = 1;
		public int skill_id = 1;

		public void binary_write(BinaryWriter bw)
		{
			bw.Write(level);
			bw.Write(skill_id);
		}
		public void binary_read(BinaryReader br)
		{
			level = br.ReadInt32();
			skill_id = br.ReadInt32();
		}
	}
}
