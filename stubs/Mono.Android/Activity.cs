// Stand-in for Android.App of .NET for Android: the activity (lifecycle, permissions, results of started
// activities), the application context and the [Activity] attribute. stubs/AndroidHost drives the lifecycle.
using System;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

[assembly: InternalsVisibleTo("AndroidHost")]

namespace Android.App {
	public enum Result { Canceled = 0, Ok = -1 }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute {
		public string Label { get; set; }
	}

	/// <summary>
	/// The app's process-wide context. The installed app is the assembly holding the first activity
	/// created: its name is the package name and its version the package version.
	/// </summary>
	public class Application : ContextWrapper {
		internal static Application Current;
		readonly string package_name;
		internal readonly string version_name;

		Application(System.Reflection.AssemblyName app) {
			package_name = app.Name;
			version_name = app.Version?.ToString();
		}

		public static Context Context { get { return Current; } }
		public override string PackageName { get { return package_name; } }
		public override Context ApplicationContext { get { return this; } }

		internal static void Register(Activity activity) {
			if (Current == null) Current = new Application(activity.GetType().Assembly.GetName());
		}
	}

	/// <summary>
	/// The base lifecycle steps have no work of their own here: there is no saved state, no window
	/// server and no other app to hand over to. The activity is created on the UI thread.
	/// </summary>
	public class Activity : ContextWrapper {
		internal static int ui_thread_id;
		static readonly IWindowManager window_manager = new WindowManager();
		readonly Window window;

		public Activity() {
			ui_thread_id = System.Environment.CurrentManagedThreadId;
			Application.Register(this);
			window = new Window(this);
		}

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnRestart() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

		// What the system calls to move the activity through its lifecycle (used by the host).
		internal void PerformCreate(Bundle savedInstanceState) { OnCreate(savedInstanceState); }
		internal void PerformPause() { OnPause(); }
		internal void PerformStop() { OnStop(); }
		internal void PerformDestroy() { OnDestroy(); }

		public virtual Window Window { get { return window; } }
		public virtual IWindowManager WindowManager { get { return window_manager; } }

		/// <summary>
		/// DesktopGL draws into its own window, so the content view has nothing to be attached to.
		/// </summary>
		public virtual void SetContentView(View view) { }

		/// <summary>Nothing is ever refused here, so no rationale is due.</summary>
		public virtual bool ShouldShowRequestPermissionRationale(string permission) { return false; }

		/// <summary>No dialog is shown: the answer (every permission is granted) comes back at once.</summary>
		public void RequestPermissions(string[] permissions, int requestCode) {
			var results = new Permission[permissions.Length];
			for (int i = 0; i < permissions.Length; i++) results[i] = CheckSelfPermission(permissions[i]);
			OnRequestPermissionsResult(requestCode, permissions, results);
		}

		/// <summary>
		/// The started activities (sign-in, achievements screen) finish at once: the intent goes to
		/// the log and comes back as the result data.
		/// </summary>
		public virtual void StartActivityForResult(Intent intent, int requestCode) {
			StartActivity(intent);
			OnActivityResult(requestCode, Result.Ok, intent);
		}
	}
}
