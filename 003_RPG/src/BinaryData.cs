using System.Collections.Generic;
using System.IO;

namespace RPG
{
	/// <summary>
	/// Reading side of the database layout. Nested records are written by their own binary_write;
	/// an optional record or an array slot is preceded by a presence flag (false = null), and an
	/// array is an Int32 count followed by its slots, as BinaryExtensions.binary_write(T[]) writes it.
	/// A string is a presence flag and then the BinaryWriter string, so null survives.
	/// </summary>
	public static class BinaryData
	{
		public static void WriteOptional(this BinaryWriter bw, IBinarizable data)
		{
			bw.Write(data != null);
			if (data != null)
				data.binary_write(bw);
		}
		public static void WriteText(this BinaryWriter bw, string text)
		{
			bw.Write(text != null);
			if (text != null)
				bw.Write(text);
		}
		public static string ReadText(this BinaryReader br)
		{
			return br.ReadBoolean() ? br.ReadString() : null;
		}
		public static T[] ReadArray<T>(this BinaryReader br) where T : IBinarizable, new()
		{
			int count = br.ReadInt32();
			T[] result = new T[count];
			for (int i = 0; i < count; i++)
				if (br.ReadBoolean())
					result[i] = br.ReadIBinarizable<T>();
			return result;
		}
		public static List<T> ReadList<T>(this BinaryReader br) where T : IBinarizable, new()
		{
			return new List<T>(br.ReadArray<T>());
		}
	}
}
