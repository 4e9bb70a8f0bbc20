/*
 * Reads and writes one animation record of the database: binary_write puts the names, hues,
 * position and frame count in a fixed order, then the frames and timings, and binary_read takes
 * them back in that same order, since the stream carries no field tags.
 */
using System.Collections.Generic;
using System.IO;

namespace RPG
{
	/// <summary>
	/// A battle/map animation: its two sheets (Graphics/Animations, with hue), position (0 head,
	/// 1 centre, 2 feet, 3 screen), frames and timings.
	/// </summary>
	public class Animation : IBinarizable
	{
		public string animation1_name = "";
		public int animation1_hue;
		public string animation2_name = "";
		public int animation2_hue;
		public int position = 1;
		public int frame_max;
		public Frame[] frames = new Frame[0];
		public List<Timing> timings = new List<Timing>();

		public static Animation[] LoadArray(BinaryReader reader)
		{
			return reader.ReadArray<Animation>();
		}
		public void binary_write(BinaryWriter bw)
		{
			bw.WriteText(animation1_name);
			bw.Write(animation1_hue);
			bw.WriteText(animation2_name);
			bw.Write(animation2_hue);
			bw.Write(position);
			bw.Write(frame_max);
			frames.binary_write(bw);
			timings.binary_write(bw);
		}
		public void binary_read(BinaryReader br)
		{
			animation1_name = br.ReadText();
			animation1_hue = br.ReadInt32();
			animation2_name = br.ReadText();
			animation2_hue = br.ReadInt32();
			position = br.ReadInt32();
			frame_max = br.ReadInt32();
			// A frame slot whose presence flag was written false comes back null, so frames may
			// hold null entries.
			frames = br.ReadArray<Frame>();
			timings = br.ReadList<Timing>();
		}
	}
}
