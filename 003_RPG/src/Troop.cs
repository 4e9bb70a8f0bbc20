using System.Collections.Generic;
using System.IO;

namespace RPG
{
	/// <summary>
	/// A troop: its enemies and its battle event pages.
	/// </summary>
	public class Troop : IBinarizable
	{
		public Member[] members = new Member[0];
		public List<Page> pages = new List<Page>();

		public static Troop[] LoadArray(BinaryReader reader)
		{
			return reader.ReadArray<Troop>();
		}
		/// <summary>
		/// Digests the parameters of every page command (see EventCommand.DigestParameters).
		/// </summary>
		public void DigestParameters()
		{
			foreach (Page page in pages)
				foreach (EventCommand command in page.list)
					command.DigestParameters();
		}
		public void binary_write(BinaryWriter bw)
		{
			members.binary_write(bw);
			pages.binary_write(bw);
		}
		public void binary_read(BinaryReader br)
		{
			members = br.ReadArray<Member>();
			pages = br.ReadList<Page>();
		}
	}
}
