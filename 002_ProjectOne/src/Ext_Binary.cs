/*
 * Binary helpers in which each collection starts with an Int32 count and each element has a
 * boolean presence flag in front of it, so Write<T> output reads back through Read<T>.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.IO;

using RPG;

namespace ProjectOne {
	public static class Ext_Binary {
		public static List<SelfSwitchKey> ReadListSWK(this BinaryReader br) {
			int len = br.ReadInt32();
			List<SelfSwitchKey> ret = new List<SelfSwitchKey>(len);
			// A false flag gives a default-constructed key and reads no more bytes for that slot.
			for (int et = 0; et < len; et++) if (br.ReadBoolean()) ret.Add(new SelfSwitchKey(br));
			else ret.Add(new SelfSwitchKey());
			return ret;
		}
		public static SDictionary<SelfSwitchKey, bool> ReadDictionarySWKBool(this BinaryReader br) {
			// Keys and values come as two lists paired by index; a repeated key keeps its last
			// value.
			List<SelfSwitchKey> keys = br.ReadListSWK();
			List<bool> vals = br.ReadListBool();
			SDictionary<SelfSwitchKey, bool> ret = new SDictionary<SelfSwitchKey, bool>(keys.Count);
			for (int et = 0; et < keys.Count; et++) ((Dictionary<SelfSwitchKey, bool>)ret)[keys[et]] = vals[et];
			return ret;
		}
		public static T[] Read<T>(this BinaryReader br) where T : IBinarizable, new() {
			int len = br.ReadInt32();
			T[] ret = new T[len];
			// A false flag leaves the slot at default, null for reference types.
			for (int et = 0; et < len; et++) if (br.ReadBoolean()) { ret[et] = new T(); ret[et].binary_read(br); }
				return ret;
		}
		public static void Write<T>(this BinaryWriter bw, T[] array) where T : IBinarizable, new() {
			int len = array.Length;
			bw.Write(len);
			for (int et = 0; et < len; et++) if (array[et] != null) { bw.Write(true); array[et].binary_write(bw); } else bw.Write(false);
		}
	}
}
