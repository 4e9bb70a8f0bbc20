using System.IO;

namespace RPG
{
	/// <summary>
	/// Sound effect: played once, several may overlap.
	/// </summary>
	public class SE : AudioFile
	{
		public SE() { }
		public SE(BinaryReader br) : base(br) { }

		public override void play() { Sound?.play_SE("Audio/SE/" + name, volume, pitch); }

		/// <summary>
		/// Stops every sound effect still playing.
		/// </summary>
		public static void Stop() { Sound?.stop_SE(); }
	}
}
