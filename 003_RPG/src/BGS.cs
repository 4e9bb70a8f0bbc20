using System.IO;

namespace RPG
{
	/// <summary>
	/// Background sound: a looped effect (rain, wind) playing beside the music.
	/// </summary>
	public class BGS : AudioFile
	{
		public BGS() { }
		public BGS(BinaryReader br) : base(br) { }

		public override void play() { Sound?.play_bgs(this); }

		public static void fade(int time) { Sound?.fade_bgs(time); }
		public static void Pause() { Sound?.pause_bgs(true); }
		public static void Unpause() { Sound?.pause_bgs(false); }
	}
}
