using System;
using System.IO;

namespace RPG
{
	/// <summary>
	/// A move route as RGSS MoveRoute: the commands, and whether it repeats, skips blocked steps
	/// and makes the starting interpreter wait (event command 205) until it ends.
	/// </summary>
	public class MoveRoute : IBinarizable
	{
		public bool repeat = true;
		public bool skippable;
		public bool wait;
		public MoveCommand[] list = new MoveCommand[] { new MoveCommand() };

		public MoveRoute() { }
		/// <summary>
		/// From the plain form {repeat, skippable, wait, {{code, {params}}, ...}} (see
		/// EventCommand.DigestParameters).
		/// </summary>
		internal MoveRoute(object[] raw)
		{
			repeat = (bool)raw[0];
			skippable = (bool)raw[1];
			wait = (bool)raw[2];
			list = Array.ConvertAll((object[])raw[3], c => new MoveCommand((object[])c));
		}
		public void binary_write(BinaryWriter bw)
		{
			bw.Write(repeat);
			bw.Write(skippable);
			bw.Write(wait);
			list.binary_write(bw);
		}
		public void binary_read(BinaryReader br)
		{
			repeat = br.ReadBoolean();
			skippable = br.ReadBoolean();
			wait = br.ReadBoolean();
			list = br.ReadArray<MoveCommand>();
		}
	}
}
