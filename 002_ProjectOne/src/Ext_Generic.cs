/*
 * Small extension helpers for skill and battler lists, strings and numbers. They cover list
 * difference and de-duplication, UTF-8 bytes, rounding and clamping, string reversal, and
 * splitting text while leaving separators intact inside spans marked by an excluder character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RPG;
using Microsoft.Xna.Framework;

namespace ProjectOne {
	public static class Ext_Generic {
		public static List<global::RPG.Skill> Remove(this List<global::RPG.Skill> a, List<global::RPG.Skill> b) {
			// Works on a copy, so a is unchanged, and each element of b removes only its first
			// match.
			List<global::RPG.Skill> returns = new List<global::RPG.Skill>(a);
			foreach (var o in b) returns.Remove(o);
			return returns;
		}
		public static List<Game_Battler> uniq(this List<Game_Battler> a) {
			List<Game_Battler> re = new List<Game_Battler>();
			// Keeps the first occurrence of each battler in its original order; Contains decides
			// equality.
			foreach (Game_Battler gb in a) if (!re.Contains(gb)) re.Add(gb);
			return re;
		}
		public static byte[] ToByteArray(this string str) {
			UTF8Encoding encoding = new UTF8Encoding();
			return encoding.GetBytes(str);
		}
		/// <summary>
		/// log2(8) is 3, so 8 gives true; for 0 or negative input Math.Log returns -Infinity or
		/// NaN, and the test is false.
		/// </summary>
		public static bool is_pow2(this int value) { return Math.Log(value, 2.0) % 1 == 0; }
		public static int abs(this int value) { return Math.Abs(value); }
		/// <summary>
		/// If min exceeds max the result is min; clamp(15, 0, 10) gives 10.
		/// </summary>
		public static int clamp(this int value, int min, int max) { return Math.Max(Math.Min(value, max), min); }
		public static float abs(this float value) { return Math.Abs(value); }
		/// <summary>Returns closes integer value (for doubles)</summary><returns>Round value</returns>
		public static int round(this double value) { return (int)Math.Round(value); }
		public static bool empty(this string s) { return s == null || s.Length == 0; }
		public static string MyReplace(this string originale, string oldValue, string newValue) { return originale.Replace(oldValue, newValue); }
		public static string Reverse(this string originale) {
      char[] a = originale.ToCharArray();
			for (int et = 0; et < originale.Length; et++) a[et] = originale[originale.Length - 1 - et]; return new string(a);
		}
		public static string[] SplitExt(this string text, char separator, char split_excluder, StringSplitOptions options) {
			List<string> t = new List<string>();
			char[] texts = text.ToArray();
			bool to_split = true;t.Add("");
			for (int et = 0; et < texts.Length; et++) {
				// The excluder character toggles splitting and is itself dropped, and separators
				// stay as text while splitting is off; "a,'b,c',d" split on ',' with '\'' as
				// excluder gives a, then b,c, then d.
				if (texts[et] == separator && to_split)t.Add("");
				else if (texts[et] == split_excluder)to_split = !to_split;
				else t[t.Count - 1] += texts[et];
			}
			if (options == StringSplitOptions.RemoveEmptyEntries) {
				// Without this option, adjacent separators give empty strings, and an empty input
				// gives one empty entry.
				for (int i = 0; i < t.Count; i++) { if (t[i].Length == 0) { t.RemoveAt(i); i--; } }
			}
			return t.ToArray();
		}

	}
}
