// Stand-in for Android.OS (build info, bundle, external storage), Android.Net (connectivity, Uri),
// Android.Manifest, Android.Graphics and Android.Runtime of .NET for Android. The device is this machine:
// its name, maker and model are read from the system; external storage is a folder (EXTERNAL_STORAGE if
// set, as on Android, else ~/sdcard); the network is reported as it is here: none.
using System.IO;

namespace Android.OS {
	public class Bundle : Java.Lang.Object {
	}

	public enum BuildVersionCodes { Tiramisu = 33 }

	public static class Build {
		public static string Device { get { return System.Environment.MachineName; } }
		public static string Manufacturer { get { return Dmi("sys_vendor"); } }
		public static string Model { get { return Dmi("product_name"); } }

		public static class VERSION {
			public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.Tiramisu; } }
		}

		static string Dmi(string field) {
			try { return File.ReadAllText("/sys/class/dmi/id/" + field).Trim(); }
			catch (IOException) { return "unknown"; }
			catch (System.UnauthorizedAccessException) { return "unknown"; }
		}
	}

	public static class Environment {
		/// <summary>Created on first use, like a mounted card.</summary>
		public static Java.IO.File ExternalStorageDirectory {
			get {
				string path = System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE");
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "sdcard");
				Directory.CreateDirectory(path);
				return new Java.IO.File(path);
			}
		}
	}
}

namespace Android.Net {
	public class Uri : Java.Lang.Object {
		readonly string uri;
		Uri(string uri) { this.uri = uri; }
		public static Uri Parse(string uriString) { return new Uri(uriString); }
		public override string ToString() { return uri; }
	}

	public class ConnectivityManager : Java.Lang.Object {
		/// <summary>No network is active here.</summary>
		public virtual NetworkInfo ActiveNetworkInfo { get { return null; } }
	}

	public class NetworkInfo : Java.Lang.Object {
		public virtual bool IsConnected { get { return false; } }
	}
}

namespace Android {
	public static class Manifest {
		public static class Permission {
			public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
		}
	}
}

namespace Android.Graphics {
	public class Bitmap : Java.Lang.Object {
		public enum CompressFormat { Png }
	}
}

namespace Android.Runtime {
	public static class ResourceIdManager {
		/// <summary>
		/// On Android this maps a library's resource ids onto the app's; here the ids compiled into
		/// the Resource classes are the only ones, so there is nothing to map.
		/// </summary>
		public static void UpdateIdValues() { }
	}
}
