using System.IO;

namespace RPG
{
	/// <summary>
	/// Background music: one song at a time, looped; an ME interrupts it and it restarts after.
	/// </summary>
	public class BGM : AudioFile
	{
		public BGM() { }
		public BGM(BinaryReader br) : base(br) { }

		public override void play() { Sound?.play_bgm(this); }

		/// <summary>
		/// Fades the music out over time milliseconds; from now on no BGM counts as playing.
		/// </summary>
		public static void fade(int time) { Sound?.fade_bgm(time); }
		public static void Pause() { Sound?.pause_bgm(true); }
		public static void Unpause() { Sound?.pause_bgm(false); }
	}
}
