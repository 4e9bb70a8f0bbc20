using System;
using System.IO;

namespace RPG
{
	/// <summary>
	/// Notes in the saves folder the phase the game is in (Startup until the title is reached, then
	/// GamePlay; None after a clean exit). A phase other than None found at start-up means the last
	/// run ended without exiting: it is reported to the InsightsPool, as EmulateCrash does on demand.
	/// </summary>
	public static class ShutDownDetect
	{
		const string filename = "ShutDown.bin";

		public static void StartUp()
		{
			var last = CrashPhase.None;
			try
			{
				if (FileTools.Saves.FileExists(filename))
					using (var br = FileTools.Saves.OpenStreamBinaryRead(filename))
						last = (CrashPhase)br.ReadInt32();
			}
			catch { /* unreadable: treated as a clean exit */ }
			if (last != CrashPhase.None)
				EmulateCrash(last);
			Record(CrashPhase.Startup);
		}

		public static void LoadingCompleted() { Record(CrashPhase.GamePlay); }

		public static void Exiting() { Record(CrashPhase.None); }

		/// <summary>
		/// Reports an unclean shutdown in the given phase, as if one had been detected.
		/// </summary>
		public static void EmulateCrash(CrashPhase phase)
		{
			InsightsPool.AddMessage(new Exception("Unclean shutdown during " + phase)).Parameters["Phase"] = phase.ToString();
		}

		static void Record(CrashPhase phase)
		{
			try
			{
				using (var bw = new BinaryWriter(FileTools.Saves.CreateFile(filename)))
					bw.Write((int)phase);
			}
			catch { /* no storage: nothing to note */ }
		}
	}
}
