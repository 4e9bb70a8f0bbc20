using System.IO;

namespace RPG
{
	/// <summary>
	/// A common event: trigger 0 none (called), 1 autorun, 2 parallel, both while switch_id is on.
	/// </summary>
	public class CommonEvent : IBinarizable
	{
		public int id;
		public int trigger;
		public int switch_id = 1;
		public EventCommand[] list = new EventCommand[] { new EventCommand() };

		public static CommonEvent[] LoadArray(BinaryReader reader)
		{
			return reader.ReadArray<CommonEvent>();
		}
		public void binary_write(BinaryWriter bw)
		{
			bw.Write(id);
			bw.Write(trigger);
			bw.Write(switch_id);
			list.binary_write(bw);
		}
		public void binary_read(BinaryReader br)
		{
			id = br.ReadInt32();
			trigger = br.ReadInt32();
			switch_id = br.ReadInt32();
			list = br.ReadArray<EventCommand>();
		}
	}
}
