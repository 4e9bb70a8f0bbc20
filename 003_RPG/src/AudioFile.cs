using System.IO;

namespace RPG
{
	/// <summary>
	/// A sound named in the game data: file name under Audio/&lt;kind&gt;/, volume 0–100 and pitch in
	/// percent (100 = normal). An empty name means silence. Playing goes through the shared Sound.
	/// </summary>
	public abstract class AudioFile : IBinarizable
	{
		public static SoundManager Sound;

		public string name = "";
		public int volume = 100;
		public int pitch = 100;

		protected AudioFile() { }
		protected AudioFile(BinaryReader br) { binary_read(br); }

		public abstract void play();

		public void binary_write(BinaryWriter bw)
		{
			bw.Write(name ?? "");
			bw.Write(volume);
			bw.Write(pitch);
		}

		public void binary_read(BinaryReader br)
		{
			name = br.ReadString();
			volume = br.ReadInt32();
			pitch = br.ReadInt32();
		}

		/// <summary>
		/// Writes the layout of a silent sound, so a reader can always build one where none was set.
		/// </summary>
		public static void WriteEmpty(BinaryWriter bw)
		{
			bw.Write("");
			bw.Write(100);
			bw.Write(100);
		}
	}
}
