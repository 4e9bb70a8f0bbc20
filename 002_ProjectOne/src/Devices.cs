/*
 * Builds one display string for the current device from Xamarin.Essentials DeviceInfo values.
 */
using Android.OS;
using System;
using Xamarin.Essentials;

public static class Devices {

    public static string GetDeviceName()
    {
        String maker = DeviceInfo.Model;
        String brand = DeviceInfo.Manufacturer;
        String user = DeviceInfo.Name;
        String version = DeviceInfo.VersionString;
        DevicePlatform platform = DeviceInfo.Platform;
        DeviceIdiom idiom = DeviceInfo.Idiom;
        DeviceType devicetype = DeviceInfo.DeviceType;
        // Joins manufacturer, model and version with spaces, then appends the user-set device name
        // in quotes with no space before it, e.g. maker M, model X, version 10, name N give M X
        // 10"N".
        return brand + " " + maker + " " + version + "\"" + user + "\"";
    }
}
