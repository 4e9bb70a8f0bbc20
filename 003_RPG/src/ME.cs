using System.IO;

namespace RPG
{
	/// <summary>
	/// Music effect (fanfare): played once in place of the BGM, which resumes when it ends.
	/// </summary>
	public class ME : AudioFile
	{
		public ME() { }
		public ME(BinaryReader br) : base(br) { }

		public override void play() { Sound?.play_me(this); }

		public static void fade(int time) { Sound?.fade_me(time); }
	}
}
