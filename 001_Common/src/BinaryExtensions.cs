/*
 * Extension methods that write and read the binary layout of the save data. Every collection
 * starts with an Int32 count, strings and IBinarizable elements each carry a bool presence flag
 * before their body, and a dictionary is written as its key list followed by its value list. A
 * Read method must mirror the binary_write that produced the bytes and run in the same order,
 * because nothing in the stream names a type or field. SDictionary is the dictionary type the
 * readers build, and FixedList is a List that drops its oldest items past a size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

public static class BinaryExtensions
{
	public static bool IsEOF(this BinaryReader br)
	{
		// Counts the last byte as the end of the stream: with Length 10, Position 9 already
		// returns true. A stream that cannot seek always reports true.
		if (br.BaseStream.CanSeek)
			return br.BaseStream.Position >= br.BaseStream.Length - 1;
		return true;
	}

	public static SDictionary<string, int> ReadDictionaryStringInt32(this BinaryReader br)
	{
		// Keys and values come back as two separate lists, so values must hold at least as many
		// entries as keys. A repeated key keeps its last value because the indexer overwrites.
		var keys = br.ReadListString();
		var values = br.ReadListInt32();

		var rv = new SDictionary<string, int>(keys.Count);
		for(int i=0;i<keys.Count;i++)
			if (keys != null)
				rv[keys[i]] = values[i];
		return rv;
	}

	public static SDictionary<int, int> ReadDictionaryInt32Int32(this BinaryReader br)
	{
		// Same pairing as the string version, with an Int32 key list followed by an Int32 value
		// list matched by index.
		var keys = br.ReadListInt32();
		var values = br.ReadListInt32();

		var rv = new SDictionary<int, int>(keys.Count);
		for (int i = 0; i < keys.Count; i++)
			rv[keys[i]] = values[i];
		return rv;
	}


	public static SDictionary<int, bool> ReadDictionaryInt32Bool(this BinaryReader br)
	{
		var keys = br.ReadListInt32();
		var values = br.ReadListBool();

		var rv = new SDictionary<int, bool>(keys.Count);
		for (int i = 0; i < keys.Count; i++)
			rv[keys[i]] = values[i];
		return rv;
	}

	/// <summary>
	/// A color written as its PackedValue (UInt32).
	/// </summary>
	public static Microsoft.Xna.Framework.Color ReadColor(this BinaryReader br)
	{
		return new Microsoft.Xna.Framework.Color(br.ReadUInt32());
	}

	/// <summary>
	/// A record written straight by its binary_write (no presence flag before it).
	/// </summary>
	public static T ReadIBinarizable<T>(this BinaryReader br) where T : IBinarizable, new()
	{
		var rv = new T();
		rv.binary_read(br);
		return rv;
	}

	public static bool[] ReadArrayBool(this BinaryReader br)
	{
		// A negative count makes the array allocation throw, so the stream must sit on a count
		// written by the matching binary_write.
		var count = br.ReadInt32();
		var rv = new bool[count];
		for (int i = 0; i < count; i++)
			rv[i] = br.ReadBoolean();
		return rv;
	}


	public static long[] ReadArrayInt64(this BinaryReader br)
	{
		var count = br.ReadInt32();
		var rv = new long[count];
		for(int i=0;i<count;i++)
			rv[i] = br.ReadInt64();
		return rv;
	}

	public static int[] ReadArrayInt32(this BinaryReader br)
	{
		var count = br.ReadInt32();
		var rv = new int[count];
		for (int i = 0; i < count; i++)
			rv[i] = br.ReadInt32();
		return rv;
	}

	public static List<string> ReadListString(this BinaryReader br)
	{
		var count = br.ReadInt32();
		var rv = new List<string>(count);
		// Each entry starts with a bool flag; false stands for a null string and no text follows
		// it.
		for (int i = 0; i < count; i++)
			if (br.ReadBoolean()) rv.Add(br.ReadString());
			else rv.Add(null);
		return rv;
	}
	public static List<float> ReadListSingle(this BinaryReader br)
	{
		var count = br.ReadInt32();
		var rv = new List<float>(count);
		for (int i = 0; i < count; i++)
		{
			rv.Add(br.ReadSingle());
		}
		return rv;
	}

	public static List<int> ReadListInt32(this BinaryReader br)
	{
		var count = br.ReadInt32();
		var rv = new List<int>(count);
		for (int i = 0; i < count; i++)
		{
			rv.Add(br.ReadInt32());
		}
		return rv;
	}

	public static List<bool> ReadListBool(this BinaryReader br)
	{
		var count = br.ReadInt32();
		var rv = new List<bool>(count);
		for (int i = 0; i < count; i++)
		{
			rv.Add(br.ReadBoolean());
		}
		return rv;
	}
	
	
	
	/// <summary>
	/// Dictionary writers emit Keys, then Values, as lists. Dictionary enumerates both in the same
	/// order, so the entries pair up again by index when read back.
	/// </summary>
	public static void binary_write(this Dictionary<int,bool> enumerable, BinaryWriter bw)
	{
		enumerable.Keys.ToList().binary_write(bw);
		enumerable.Values.ToList().binary_write(bw);
	}

	public static void binary_write(this Dictionary<int, int> enumerable, BinaryWriter bw)
	{
		enumerable.Keys.ToList().binary_write(bw);
		enumerable.Values.ToList().binary_write(bw);
	}

	public static void binary_write(this Dictionary<string, int> enumerable, BinaryWriter bw)
	{
		enumerable.Keys.ToList().binary_write(bw);
		enumerable.Values.ToList().binary_write(bw);
	}

	public static void binary_write<T>(this Dictionary<int, T> enumerable, BinaryWriter bw)
		where T : IBinarizable
	{
		enumerable.Keys.ToList().binary_write(bw);
		enumerable.Values.ToList().binary_write(bw);
	}

	public static void binary_write<T>(this Dictionary<T, bool> enumerable, BinaryWriter bw)
		where T : IBinarizable
	{
		enumerable.Keys.ToList().binary_write(bw);
		enumerable.Values.ToList().binary_write(bw);
	}

	public static void binary_write(this long[] enumerable, BinaryWriter bw)
	{
		bw.Write(enumerable.Length);
		foreach (var o in enumerable)
			bw.Write(o);
	}

	public static void binary_write(this int[] enumerable, BinaryWriter bw)
	{
		bw.Write(enumerable.Length);
		foreach (var o in enumerable)
			bw.Write(o);
	}

	public static void binary_write(this bool[] enumerable, BinaryWriter bw)
	{
		bw.Write(enumerable.Length);
		foreach (var o in enumerable)
			bw.Write(o);
	}

	public static void binary_write<T>(this T[] enumerable, BinaryWriter bw)
		where T : IBinarizable
	{
		// A null array is written as count 0, so it reads back as an empty array, not null.
		if (enumerable == null)
			bw.Write(0);
		else
		{
			bw.Write(enumerable.Length);
			foreach (var o in enumerable)
			{
				// A null element costs one false byte, so a reader must check the flag before
				// calling binary_read.
				if (o == null)
					bw.Write(false);
				else
				{
					bw.Write(true);
					o.binary_write(bw);
				}
			}
		}
	}

	public static void binary_write(this List<float> enumerable, BinaryWriter bw)
	{
		bw.Write(enumerable.Count);
		foreach (var o in enumerable)
			bw.Write(o);
	}

	public static void binary_write(this List<bool> enumerable, BinaryWriter bw)
	{
		bw.Write(enumerable.Count);
		foreach (var o in enumerable)
			bw.Write(o);
	}

	public static void binary_write(this List<int> enumerable, BinaryWriter bw)
	{
		bw.Write(enumerable.Count);
		foreach (var o in enumerable)
			bw.Write(o);
	}

	public static void binary_write(this List<string> enumerable, BinaryWriter bw)
	{
		bw.Write(enumerable.Count);
		foreach (var o in enumerable)
		{
			if (o == null)
				bw.Write(false);
			else
			{
				bw.Write(true);
				bw.Write(o);
			}
		}
	}

	public static void binary_write<T>(this List<T> enumerable, BinaryWriter bw)
		where T : IBinarizable
	{
		bw.Write(enumerable.Count);
		foreach (var o in enumerable)
		{
			if (o == null)
				bw.Write(false);
			else
			{
				bw.Write(true);
				o.binary_write(bw);
			}
		}
	}

	/// <summary>
	/// Wraps Stream.CopyTo, which copies from the source's current position to its end.
	/// </summary>
	public static void MyCopyTo(this Stream FromStream, Stream ToStream)
	{
		FromStream.CopyTo(ToStream);
	}



}

public partial class SDictionary<TKey, TValue> : Dictionary<TKey, TValue>, System.Xml.Serialization.IXmlSerializable
{
	/// <summary>
	/// Presizes the dictionary to the count read from the stream.
	/// </summary>
	public SDictionary(int size) : base(size) { }
	public SDictionary() { }
}

/// <summary>
/// A List that keeps at most maxsize items and drops the oldest first. Only Add through a FixedList
/// reference trims, because it hides List.Add with new; calls through a List&lt;T&gt; reference,
/// Insert or AddRange do not trim. With size 3, adding a fourth item removes the one at index 0.
/// </summary>
public class FixedList<T>: List<T>
{
	int maxsize;
	public FixedList(int size)
	{
		maxsize = size;
	}

	public new void Add(T item)
	{
		base.Add(item);
		while (Count > maxsize) RemoveAt(0);
	}
}
