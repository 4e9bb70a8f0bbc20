using System.Diagnostics;

namespace Common {
	/// <summary>
	/// Debug output of the game; it reaches the trace listeners (the debug log file that crash
	/// reports attach).
	/// </summary>
	public static class MyDebug {
		public static void WriteLine(object value) {
			Debug.WriteLine(value);
		}
	}
}
