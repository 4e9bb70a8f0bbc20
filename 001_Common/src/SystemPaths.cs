/*
 * Builds per-game folder paths under the Android external storage root. For gameName "Quest",
 * saves go to <root>/Data/Quest/Saves, while support and cache data share <root>/Data/Quest/Data.
 */
using System;
using System.IO;

public static class SystemPaths {

	public static string UserDataFolder(string gameName,bool d2) {
		String userSavedDataRoot = "";
		// Only the path is built here; no folder is created.
		userSavedDataRoot = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath,"Data",gameName,"Saves");

		return userSavedDataRoot;
	}

	public static string ApplicationSupportFolder(string gameName,bool d2) {
		String applicationSupportRoot = "";
		applicationSupportRoot = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath,"Data",gameName,"Data");

		return applicationSupportRoot;
	}

	public static string CacheFolder(string gameName,bool d2) {
		String cacheFolder = "";
		// /sdcard is the external storage; this shares the "Data" folder with ApplicationSupportFolder.
		cacheFolder = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath,"Data",gameName,"Data");

		return cacheFolder;
	}
}
