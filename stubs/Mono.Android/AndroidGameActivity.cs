// Stand-in for what MonoGame for Android has and MonoGame DesktopGL lacks: the base activity
// (AndroidGameActivity), the static Game.Activity, GraphicsDeviceManager.HideSystemUI, the game view
// (GameWindow.RootView), GraphicsDevice.PrintDiagnostics and Threading.IsOnUIThread.
using System;
using System.Runtime.CompilerServices;
using Android.Views;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework {
	public class AndroidGameActivity : Android.App.Activity {
	}

	/// <summary>The UI thread is the one the activity was created on.</summary>
	public static class Threading {
		public static bool IsOnUIThread() { return Environment.CurrentManagedThreadId == Android.App.Activity.ui_thread_id; }
	}
}

/// <summary>
/// In the global namespace so the members are found wherever Game, GameWindow, GraphicsDevice or
/// GraphicsDeviceManager are, whatever the file imports.
/// </summary>
public static class AndroidGameExtensions {
	static AndroidGameActivity activity;
	static readonly ConditionalWeakTable<GameWindow, View> root_views = new ConditionalWeakTable<GameWindow, View>();
	static readonly ConditionalWeakTable<GraphicsDevice, object> print_diagnostics = new ConditionalWeakTable<GraphicsDevice, object>();

	extension(Game) {
		/// <summary>The activity the game runs in.</summary>
		public static AndroidGameActivity Activity {
			get { return activity; }
			set { activity = value; }
		}
	}

	extension(GraphicsDeviceManager) {
		/// <summary>Sticky immersive mode: status and navigation bars hidden.</summary>
		public static void HideSystemUI(View view) {
			view.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.LayoutFullscreen | SystemUiFlags.Fullscreen
				| SystemUiFlags.HideNavigation | SystemUiFlags.ImmersiveSticky);
		}
	}

	extension(GameWindow window) {
		/// <summary>The view the game draws into, one per window.</summary>
		public View RootView {
			get { return root_views.GetValue(window, w => new View(activity)); }
		}
	}

	extension(GraphicsDevice device) {
		/// <summary>Asks the device to print its state once; the drawing code clears it after.</summary>
		public bool PrintDiagnostics {
			get { return print_diagnostics.TryGetValue(device, out _); }
			set {
				if (value) print_diagnostics.AddOrUpdate(device, new object());
				else print_diagnostics.Remove(device);
			}
		}
	}
}
