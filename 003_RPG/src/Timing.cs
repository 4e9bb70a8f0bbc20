using System.IO;

namespace RPG
{
	/// <summary>
	/// An animation timing: at frame, play SE (may be null) and flash (scope 0 none, 1 target,
	/// 2 screen, 3 hide target) with flash_color for flash_duration frames.
	/// </summary>
	public class Timing : IBinarizable
	{
		public int frame;
		public SE SE;
		public int flash_scope;
		public MyColor flash_color = new MyColor(255, 255, 255, 255);
		public int flash_duration = 5;

		public void binary_write(BinaryWriter bw)
		{
			bw.Write(frame);
			bw.WriteOptional(SE);
			bw.Write(flash_scope);
			flash_color.binary_write(bw);
			bw.Write(flash_duration);
		}
		public void binary_read(BinaryReader br)
		{
			frame = br.ReadInt32();
			SE = br.ReadBoolean() ? new SE(br) : null;
			flash_scope = br.ReadInt32();
			flash_color = new MyColor(br);
			flash_duration = br.ReadInt32();
		}
	}
}
