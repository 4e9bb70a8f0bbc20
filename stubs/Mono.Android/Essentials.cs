// Stand-in for Xamarin.Essentials (device info, app cache folder). The device is this machine; as on
// Android, maker and model come from Android.OS.Build. The cache folder is the app's own folder under
// the user's local data folder.
using System.IO;

namespace Xamarin.Essentials {
	public enum DeviceType { Unknown, Physical, Virtual }

	public readonly struct DevicePlatform {
		readonly string name;
		DevicePlatform(string name) { this.name = name; }
		internal static DevicePlatform Android { get { return new DevicePlatform("Android"); } }
		public override string ToString() { return name; }
	}

	public readonly struct DeviceIdiom {
		readonly string name;
		DeviceIdiom(string name) { this.name = name; }
		internal static DeviceIdiom Desktop { get { return new DeviceIdiom("Desktop"); } }
		public override string ToString() { return name; }
	}

	public static class DeviceInfo {
		public static string Model { get { return Android.OS.Build.Model; } }
		public static string Manufacturer { get { return Android.OS.Build.Manufacturer; } }
		public static string Name { get { return System.Environment.MachineName; } }
		public static string VersionString { get { return System.Environment.OSVersion.Version.ToString(); } }
		public static DevicePlatform Platform { get { return DevicePlatform.Android; } }
		public static DeviceIdiom Idiom { get { return DeviceIdiom.Desktop; } }
		public static DeviceType DeviceType { get { return DeviceType.Physical; } }
	}

	public static class FileSystem {
		public static string CacheDirectory {
			get {
				string path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create),
					Android.App.Application.Context?.PackageName ?? "app", "cache");
				Directory.CreateDirectory(path);
				return path;
			}
		}
	}
}
