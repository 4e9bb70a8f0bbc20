// Stand-in for what MonoGame for Android has and MonoGame DesktopGL lacks: the base activity
// (AndroidGameActivity), the static Game.Activity, GraphicsDeviceManager.HideSystemUI, the game view
// (GameWindow.RootView) with its touch screen, GraphicsDevice.PrintDiagnostics and Threading.IsOnUIThread.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Android.Views;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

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
		/// <summary>The view the game draws into, one per window. Its touch screen is this machine's mouse.</summary>
		public View RootView {
			get { return root_views.GetValue(window, w => { unsafe { SDL_AddEventWatch(&finger, IntPtr.Zero); } return new View(activity); }); }
		}
	}

	// DesktopGL feeds no touches (not even with TouchPanel.EnableMouseTouchPoint), so the view passes SDL's
	// mouse events to the touch panel as MonoGame for Android passes the view's finger events: left button
	// down, drag and up (SDL_MOUSEMOTION, _BUTTONDOWN, _BUTTONUP = 0x400..0x402) are touch 0 Moved, Pressed,
	// Released (1..3). The button is byte 16 of the event, in a motion bit 0 of the button mask there; x, y follow.
	static readonly MethodInfo add_touch = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static,
		new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) });
	[DllImport("libSDL2-2.0.so.0")] static extern unsafe void SDL_AddEventWatch(delegate* unmanaged<IntPtr, int*, int> filter, IntPtr userdata);
	[UnmanagedCallersOnly] static unsafe int finger(IntPtr userdata, int* e) {
		uint kind = (uint)e[0] - 0x400;
		if (kind <= 2 && (kind == 0 ? e[4] & 1 : (byte)e[4]) == 1)
			add_touch.Invoke(null, new object[] { 0, (TouchLocationState)(kind + 1), new Vector2(e[5], e[6]) });
		return 1;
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
