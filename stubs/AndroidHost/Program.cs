// Stand-in for the Android host: the system side that starts the app's launcher activity and drives its
// lifecycle. On DesktopGL, Game.Run() blocks inside OnCreate until the game window closes; the activity
// is then paused, stopped and destroyed, as Android does when the app is closed.
namespace AndroidHost {
	static class Program {
		static void Main() {
			var activity = new ProjectOne.Activity1();
			activity.PerformCreate(null);
			activity.PerformPause();
			activity.PerformStop();
			activity.PerformDestroy();
		}
	}
}
