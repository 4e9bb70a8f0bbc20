// Stand-in for Android.Content (Context, Intent, receivers), Android.Content.PM (packages, permissions)
// and Android.Content.Res of .NET for Android. The device is this machine: permissions are granted, only
// the app itself is installed, and starting another app's activity only writes the intent to the log.
using System;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Net;

namespace Android.Content {
	public abstract class Context : Java.Lang.Object {
		public const string ConnectivityService = "connectivity";

		public virtual Context ApplicationContext { get { return Application.Context; } }
		public virtual string PackageName { get { return ApplicationContext.PackageName; } }
		public virtual PackageManager PackageManager { get { return new PackageManager(); } }
		public virtual Resources Resources { get { return new Resources(); } }

		public virtual Permission CheckSelfPermission(string permission) { return Permission.Granted; }

		public virtual Java.Lang.Object GetSystemService(string name) {
			return name == ConnectivityService ? new ConnectivityManager() : null;
		}

		/// <summary>
		/// The network never changes here, so no broadcast will reach the receiver and there is no
		/// sticky intent to return.
		/// </summary>
		public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { return null; }

		public virtual void StartActivity(Intent intent) {
			Console.WriteLine("[Android] start activity: " + intent);
		}
	}

	public class ContextWrapper : Context {
		public virtual Context BaseContext { get { return ApplicationContext; } }
	}

	public class Intent : Java.Lang.Object {
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionDelete = "android.intent.action.DELETE";

		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

		public string Action { get; }
		public Android.Net.Uri Data { get; }

		public override string ToString() { return Data == null ? Action : Action + " " + Data; }
	}

	public class IntentFilter : Java.Lang.Object {
		public IntentFilter(string action) { }
	}

	public abstract class BroadcastReceiver : Java.Lang.Object {
		public abstract void OnReceive(Context context, Intent intent);
	}
}

namespace Android.Content.PM {
	public enum Permission { Granted = 0, Denied = -1 }

	[Flags]
	public enum PackageInfoFlags { Activities = 1 }

	public class PackageInfo : Java.Lang.Object {
		public string VersionName;
	}

	/// <summary>Only the app itself is installed on this device.</summary>
	public class PackageManager : Java.Lang.Object {
		public class NameNotFoundException : Java.Lang.Exception {
			public NameNotFoundException(string name) : base(name) { }
		}

		public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) {
			var app = Application.Current;
			if (app == null || packageName != app.PackageName) throw new NameNotFoundException(packageName);
			return new PackageInfo { VersionName = app.version_name };
		}
	}
}

namespace Android.Content.Res {
	public class Resources : Java.Lang.Object {
		public virtual Android.Util.DisplayMetrics DisplayMetrics {
			get {
				var metrics = new Android.Util.DisplayMetrics();
				Android.Views.Display.Default.GetMetrics(metrics);
				return metrics;
			}
		}
	}
}
