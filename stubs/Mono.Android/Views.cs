// Stand-in for Android.Views, Android.Util and Android.Widget of .NET for Android: the activity's window,
// its views and system-UI flags, the display and its metrics, and the few widgets the ad banner builds.
// The display is this machine's desktop, taken as a 1280x720 landscape screen at the default density.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;

namespace Android.Views {
	[Flags]
	public enum WindowManagerFlags { KeepScreenOn = 0x80, Fullscreen = 0x400, ForceNotFullscreen = 0x800 }

	[Flags]
	public enum SystemUiFlags { HideNavigation = 0x2, Fullscreen = 0x4, LayoutFullscreen = 0x400, ImmersiveSticky = 0x1000 }

	public enum StatusBarVisibility { Visible = 0 }

	public enum ViewStates { Visible = 0, Gone = 8 }

	public class Window : Java.Lang.Object {
		WindowManagerFlags flags;

		internal Window(Context context) {
			Context = context;
			DecorView = new View(context);
		}

		public Context Context { get; }
		public virtual View DecorView { get; }

		public virtual void AddFlags(WindowManagerFlags f) { flags |= f; }
		public virtual void ClearFlags(WindowManagerFlags f) { flags &= ~f; }
		public virtual void SetFlags(WindowManagerFlags f, WindowManagerFlags mask) { flags = (flags & ~mask) | (f & mask); }
	}

	public interface IWindowManager {
		Display DefaultDisplay { get; }
	}

	class WindowManager : IWindowManager {
		public Display DefaultDisplay { get { return Display.Default; } }
	}

	public class Display : Java.Lang.Object {
		internal static readonly Display Default = new Display();
		const int width = 1280, height = 720;

		public float RefreshRate { get { return 60f; } }

		/// <summary>The app runs full screen, so its area is the whole screen.</summary>
		public void GetMetrics(DisplayMetrics outMetrics) { GetRealMetrics(outMetrics); }

		public void GetRealMetrics(DisplayMetrics outMetrics) {
			outMetrics.WidthPixels = width;
			outMetrics.HeightPixels = height;
			outMetrics.DensityDpi = DisplayMetricsDensity.Medium;
		}
	}

	/// <summary>
	/// Setting SystemUiVisibility raises SystemUiVisibilityChange when the flags change, as the
	/// system does once it has applied them. No layout pass happens here, so LayoutChange never fires.
	/// </summary>
	public class View : Java.Lang.Object {
		StatusBarVisibility system_ui_visibility;

		public View(Context context) { }

		public virtual ViewStates Visibility { get; set; }
		public Display Display { get { return Display.Default; } }

		public event EventHandler<LayoutChangeEventArgs> LayoutChange;
		public event EventHandler<SystemUiVisibilityChangeEventArgs> SystemUiVisibilityChange;

		public StatusBarVisibility SystemUiVisibility {
			get { return system_ui_visibility; }
			set {
				if (system_ui_visibility == value) return;
				system_ui_visibility = value;
				SystemUiVisibilityChange?.Invoke(this, new SystemUiVisibilityChangeEventArgs(value));
			}
		}

		public class LayoutChangeEventArgs : EventArgs {
		}

		public class SystemUiVisibilityChangeEventArgs : EventArgs {
			public SystemUiVisibilityChangeEventArgs(StatusBarVisibility visibility) { Visibility = visibility; }
			public StatusBarVisibility Visibility { get; }
		}
	}
}

namespace Android.Util {
	public enum DisplayMetricsDensity { Medium = 160 }

	public class DisplayMetrics : Java.Lang.Object {
		public int WidthPixels;
		public int HeightPixels;
		public DisplayMetricsDensity DensityDpi;
	}
}

namespace Android.Widget {
	using Android.Views;

	/// <summary>Nothing can touch a button here, so Click never fires.</summary>
	public class Button : View {
		public Button(Context context) : base(context) { }
		public event EventHandler Click;
	}

	public class LinearLayout : View {
		readonly List<View> children = new List<View>();
		public LinearLayout(Context context) : base(context) { }
		public void AddView(View child) { children.Add(child); }
	}

	public enum ToastLength { Short = 0, Long = 1 }

	/// <summary>A shown toast is written to the log.</summary>
	public class Toast : Java.Lang.Object {
		readonly string text;
		Toast(string text) { this.text = text; }

		public static Toast MakeText(Context context, string text, ToastLength duration) { return new Toast(text); }
		public void Show() { Console.WriteLine("[Toast] " + text); }
	}
}
