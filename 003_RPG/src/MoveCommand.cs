using System.IO;

namespace RPG
{
	/// <summary>
	/// One step of a MoveRoute as RGSS MoveCommand: code 0 ends the route; parameters use the
	/// EventCommand parameter layout (e.g. 14 jump {x, y}, 15 wait {frames}, 44 play {SE}).
	/// </summary>
	public class MoveCommand : IBinarizable
	{
		public int code;
		public object[] parameters = new object[0];

		public MoveCommand() { }
		/// <summary>
		/// From the plain form {code, {params}}: integers become int and the SE of code 44 an SE.
		/// </summary>
		internal MoveCommand(object[] raw)
		{
			code = (int)raw[0];
			parameters = EventCommand.digest_list(raw.Length > 1 ? (object[])raw[1] : null);
			if (code == 44)
				EventCommand.digest_audio<SE>(parameters, 0);
		}
		public void binary_write(BinaryWriter bw)
		{
			bw.Write(code);
			EventCommand.write_parameters(bw, parameters);
		}
		public void binary_read(BinaryReader br)
		{
			code = br.ReadInt32();
			parameters = EventCommand.read_parameters(br);
		}
	}
}
