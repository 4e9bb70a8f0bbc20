/*
 * Extension helpers for lists, dictionaries and sequences: stack and queue style operations,
 * random picks and shuffles that use Globals.rangen unless a Random is passed, in-place
 * compaction, and integer totals and counts. Most of them change the list they are called on,
 * while ConvertAll, shuffle and CountEach build new collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RPG;

namespace ProjectOne {
	public static class Ext_Enumerable {
		public static IEnumerable<Tout> ConvertAll<Tin, Tout> (this IEnumerable<Tin> list, Func<Tin, Tout> func) {
			// Runs func on every element at once and returns a filled List, not a lazy sequence.
			List<Tout> a = new List<Tout>();
			foreach (Tin o in list) a.Add(func(o));
			return a;
		}
		public static void Compact<T1, T2>(this Dictionary<T1, T2> dict) where T2 : IEquatable<T2> {
			if (dict == null) return;
			T2 empty;
			empty = default(T2);
			// Keys are gathered first and removed after the loop, so the dictionary is not changed
			// while it is enumerated; any value equal to default(T2), such as 0 or false, is
			// removed.
			List<T1> to_reremove = new List<T1>();
			foreach (KeyValuePair<T1, T2> pair in dict) if (pair.Value.Equals(empty)) to_reremove.Add(pair.Key);
			foreach (T1 rem in to_reremove) dict.Remove(rem);
		}

    //alternative for: Array.IndexOf
    public static bool Contains(this int[] values, int value) {
      foreach (int i in values) {
        if (i == value) return true;
      }
      return false;
    }

		/// <summary>
		/// The element is removed by index, so with duplicates the last slot is the one removed.
		/// </summary>
		public static T pop<T>(this List<T> a) {
			// An empty list returns default(T), so a null or 0 result may also mean the list was
			// empty.
			if (a.Count > 0) {
				T last = a[a.Count - 1];
				a.RemoveAt(a.Count - 1);
				return last;
			}
			return default(T);
		}
		public static T shift<T>(this List<T> a) {
			// Index 0 is the first occurrence of its value, so Remove takes out exactly that slot;
			// an empty list gives default(T).
			if (a.Count > 0) {
				T last = a[0];
				a.Remove(last);
				return last;
			}
			return default(T);
		}
		/// <summary><para>Turns empty entries into non-empty ones</para></summary>
		/// <param name="a">List to compact</param>
		/// <example><para>menu_list.Compact() vs menu_list.RemoveNulls()</para></example>
		public static void Compact<T>(this List<T> a) {
			if (a == null) return;
			if (a.Count > 0) {
				// Each null slot before the last gets a copy of the nearest later non-null entry,
				// and the length never changes; for example [a, null, b] becomes [a, b, b].
				for (int et = 0; et < a.Count - 1; et++) if (a[et] == null) {
					for (int i = et + 1; i < a.Count; i++) if (a[i] != null) { a[et] = a[i]; break; }
					}
			}
		}
		public static void unshift<T>(this List<T> a, T data) {
			// At full capacity the last item is dropped first, so the count stays the same; for
			// example capacity 3 holding [1,2,3] becomes [0,1,2] after unshift(0).
			if (a.Count > 0 && a.Capacity == a.Count) a.RemoveAt(a.Count - 1);
			a.Insert(0, data);
		}
		public static List<T> push<T>(this List<T> a, T data) { a.Add(data); return a; }
		internal static T random<T>(this IEnumerable<T> a) {
			return random(a, null);
		}
		internal static T random<T>(this IEnumerable<T> a, Random r) {
			if (r == null) r = Globals.rangen;
			// For sequences that are not lists, Count() and ElementAt each enumerate the sequence.
			int count = a.Count();
			if (count == 0) return default(T);
			return a.ElementAt(r.Next(count));
		}
		public static List<T> shuffle<T>(this IEnumerable<T> a) {
			return shuffle(a, null);
		}
		internal static List<T> shuffle<T>(this IEnumerable<T> a, Random r) {
			if (r == null) r = Globals.rangen;
			var sh = new Queue<T>(a);
			var returns = new List<T>();
			// Each item goes in at a random index from 0 to the current result length, which gives
			// a random order of all the items.
			while (sh.Count > 0) { int ind = r.Next(returns.Count + 1); returns.Insert(ind, sh.Dequeue()); }
				return returns;
		}
		public static int sum(this List<int> a) {
			int re = 0;
			foreach (int o in a) re += o;
			return re;
		}
		public static int max(this List<int> a) {
			int re = int.MinValue;
			// An empty list returns int.MinValue.
			foreach (int o in a) if (o > re) re = o; return re;
		}
		public static Dictionary<int, int> CountEach(this IEnumerable<int> a) {
			Dictionary<int, int> ret = new Dictionary<int, int>();
			foreach (int o in a) { int c = 0; ret.TryGetValue(o, out c); ret[o] = c + 1; }
			return ret;
		}
		public static Dictionary<int, int> CountEach(this IEnumerable<int> a, float mult) {
			Dictionary<int, int> ret = new Dictionary<int, int>();
			foreach (int o in a) { int c = 0; ret.TryGetValue(o, out c); ret[o] = c + 1; }
			// Keys are copied to an array before the values are rewritten; each count is scaled
			// and then truncated toward zero, so 3 times 0.5 gives 1.
			foreach (int o in ret.Keys.ToArray()) { ret[o] = (int)(ret[o] * mult); }
				return ret;
		}
	}
}
