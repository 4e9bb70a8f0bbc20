/*
 * Builds a readable device label from Android Build properties, always ending in " OSV:" and the
 * numeric SDK level. A lookup table is checked first; otherwise the manufacturer and model are
 * combined, with Capitalize uppercasing word starts.
 */
using Android.OS;
using System;
using System.Globalization;

namespace DoomAndDestinyFreeAndroid;

[Obsolete]
public static partial class OldDevices
{
    /// <summary>
    /// When an entry ends with "Device|Model", the text before its first '|' is returned as the
    /// label.
    /// </summary>
    private static string[] SUPPORTED_DEVICES = new string[]
    {
        "Wildfire|Wildfire",
        "Jelly Bean|Galaxy Nexus",
        ":/|SGH-T849",
        "Wildfire|HTC Wildfire",
        "Wildfire|Wildfire",
        "Bacon|Genom"
    };

	/***
     * Capitalize a string.
     * 
     * This is taken from:
     * http://stackoverflow.com/questions/4085429/is-there-a-convenient-way-to-capitalize-the-first-letter-of-each-word-in-a-strin
     * 
     * @param str The input string
     * @return Capitalized string
     */
	private static string Capitalize(string str)
    {
        // Null or empty input comes back unchanged.
        if (String.IsNullOrEmpty(str))
        {
            return str;
        }

        char[] arr = str.ToCharArray();

        bool capitalizeNext = true;
        string result = "";

        foreach (char chr in arr)
        {
            // Only letters are uppercased, so "1st place" becomes "1St Place".
            if (capitalizeNext && Char.IsLetter(chr))
            {
                result += Char.ToUpper(chr);
                capitalizeNext = false;
            }
            else
            {
                if (Char.IsWhiteSpace(chr))
                {
                    capitalizeNext = true;
                }
                result += chr;
            }
        }

        return result;
    }

    /***
     * @returns A string representing the current device
     */
	public static string GetDeviceName()
	{
        string device = String.Format("{0}|{1}", Build.Device, Build.Model);

        foreach (string value in SUPPORTED_DEVICES)
            if (value.EndsWith(device, StringComparison.Ordinal))
                return value.Split('|')[0] + " OSV:" + ((int)Build.VERSION.SdkInt).ToString();

        string manufacturer = Build.Manufacturer;
        string model = Build.Model;
        // A case-sensitive prefix check that avoids repeating the brand.
        if (model.StartsWith(manufacturer, StringComparison.Ordinal))
            return Capitalize(model) + " OSV:" + ((int)Build.VERSION.SdkInt).ToString();
        else if (manufacturer.Equals("htc", StringComparison.OrdinalIgnoreCase))
            manufacturer = manufacturer.ToUpper(CultureInfo.CreateSpecificCulture("en"));
        // Only the manufacturer is capitalized, e.g. "samsung" and "SM-G900" at SDK 23 give
        // "Samsung SM-G900 OSV:23".
        return Capitalize(manufacturer) + " " + model + " OSV:" + ((int)Build.VERSION.SdkInt).ToString();
	}
}
