using System;
using System.Collections;
using System.IO;

namespace RPG
{
	/// <summary>
	/// One line of an event script: code, indent and the parameters Game_Interpreter casts
	/// (int, bool, string, string[], BGM/BGS/ME/SE, MyTone, MyColor, MoveRoute).
	/// Parameters are stored as: Int32 count, then per value a type byte (ParamType) and the value.
	/// </summary>
	public class EventCommand : IBinarizable
	{
		public int code;
		public int indent;
		public object[] parameters = new object[0];

		private enum ParamType : byte { Null, Int, Bool, String, Float, Array, StringArray, IntArray, BGM, BGS, ME, SE, Tone, Color, MoveRoute }

		public EventCommand() { }
		public EventCommand(BinaryReader br)
		{
			binary_read(br);
		}
		public void binary_write(BinaryWriter bw)
		{
			bw.Write(code);
			bw.Write(indent);
			write_parameters(bw, parameters);
		}
		public void binary_read(BinaryReader br)
		{
			code = br.ReadInt32();
			indent = br.ReadInt32();
			parameters = read_parameters(br);
		}

		/// <summary>
		/// Turns parameters kept in plain form (numbers of any integer type, object[] lists) into
		/// the shapes Game_Interpreter casts to: every integer becomes int; choices (102) a string[];
		/// audio (132/241 BGM, 245 BGS, 133/249 ME, 250 SE) from {name, volume, pitch}; tones
		/// (223, 234) from {red, green, blue, gray}; the flash colour (224) from {r, g, b, a}; the
		/// move route (205) from {repeat, skippable, wait, {{code, {params}}, ...}}. Parameters that
		/// already have their shape are left alone, so digesting twice changes nothing.
		/// </summary>
		public void DigestParameters()
		{
			parameters = digest_list(parameters);
			object[] p = parameters;
			switch (code)
			{
				case 102:
					if (p.Length > 0 && p[0] is object[] choices)
						p[0] = Array.ConvertAll(choices, c => (string)c);
					break;
				case 132:
				case 241:
					digest_audio<BGM>(p, 0);
					break;
				case 245:
					digest_audio<BGS>(p, 0);
					break;
				case 133:
				case 249:
					digest_audio<ME>(p, 0);
					break;
				case 250:
					digest_audio<SE>(p, 0);
					break;
				case 205:
					if (p.Length > 1 && p[1] is object[] route)
						p[1] = new MoveRoute(route);
					break;
				case 223:
					digest_tone(p, 0);
					break;
				case 234:
					digest_tone(p, 1);
					break;
				case 224:
					if (p.Length > 0 && p[0] is IList c)
						p[0] = new MyColor(Convert.ToSingle(c[0]), Convert.ToSingle(c[1]), Convert.ToSingle(c[2]), Convert.ToSingle(c[3]));
					break;
			}
		}
		private static void digest_tone(object[] p, int i)
		{
			if (p.Length > i && p[i] is IList t)
				p[i] = new MyTone(Convert.ToInt32(t[0]), Convert.ToInt32(t[1]), Convert.ToInt32(t[2]), Convert.ToInt32(t[3]));
		}
		internal static void digest_audio<T>(object[] p, int i) where T : AudioFile, new()
		{
			if (p.Length > i && p[i] is object[] a)
			{
				T audio = new T();
				audio.name = (string)a[0];
				audio.volume = a.Length > 1 ? (int)a[1] : 100;
				audio.pitch = a.Length > 2 ? (int)a[2] : 100;
				p[i] = audio;
			}
		}
		/// <summary>
		/// A null list becomes empty; integers of any width become int, nested lists likewise.
		/// </summary>
		internal static object[] digest_list(object[] p)
		{
			if (p == null)
				return new object[0];
			for (int i = 0; i < p.Length; i++)
			{
				if (p[i] is long || p[i] is short || p[i] is byte || p[i] is sbyte || p[i] is ushort || p[i] is uint)
					p[i] = Convert.ToInt32(p[i]);
				else if (p[i] is object[] inner)
					digest_list(inner);
			}
			return p;
		}

		internal static void write_parameters(BinaryWriter bw, object[] p)
		{
			p = p ?? new object[0];
			bw.Write(p.Length);
			foreach (object value in p)
				write_value(bw, value);
		}
		internal static object[] read_parameters(BinaryReader br)
		{
			object[] p = new object[br.ReadInt32()];
			for (int i = 0; i < p.Length; i++)
				p[i] = read_value(br);
			return p;
		}
		private static void write_value(BinaryWriter bw, object value)
		{
			// string[] is also an object[] (array covariance), so it is matched first.
			switch (value)
			{
				case null: bw.Write((byte)ParamType.Null); break;
				case int i: bw.Write((byte)ParamType.Int); bw.Write(i); break;
				case bool b: bw.Write((byte)ParamType.Bool); bw.Write(b); break;
				case string s: bw.Write((byte)ParamType.String); bw.Write(s); break;
				case float f: bw.Write((byte)ParamType.Float); bw.Write(f); break;
				case double d: bw.Write((byte)ParamType.Float); bw.Write((float)d); break;
				case string[] sa:
					bw.Write((byte)ParamType.StringArray);
					bw.Write(sa.Length);
					foreach (string s in sa)
						bw.Write(s ?? "");
					break;
				case object[] a: bw.Write((byte)ParamType.Array); write_parameters(bw, a); break;
				case int[] ia: bw.Write((byte)ParamType.IntArray); ia.binary_write(bw); break;
				case BGM m: bw.Write((byte)ParamType.BGM); m.binary_write(bw); break;
				case BGS m: bw.Write((byte)ParamType.BGS); m.binary_write(bw); break;
				case ME m: bw.Write((byte)ParamType.ME); m.binary_write(bw); break;
				case SE m: bw.Write((byte)ParamType.SE); m.binary_write(bw); break;
				case MyTone t: bw.Write((byte)ParamType.Tone); t.binary_write(bw); break;
				case MyColor c: bw.Write((byte)ParamType.Color); c.binary_write(bw); break;
				case MoveRoute r: bw.Write((byte)ParamType.MoveRoute); r.binary_write(bw); break;
				case long or short or byte or sbyte or ushort or uint:
					bw.Write((byte)ParamType.Int); bw.Write(Convert.ToInt32(value)); break;
				default:
					throw new InvalidDataException("EventCommand parameter of type " + value.GetType().Name + " cannot be stored");
			}
		}
		private static object read_value(BinaryReader br)
		{
			ParamType type = (ParamType)br.ReadByte();
			switch (type)
			{
				case ParamType.Null: return null;
				case ParamType.Int: return br.ReadInt32();
				case ParamType.Bool: return br.ReadBoolean();
				case ParamType.String: return br.ReadString();
				case ParamType.Float: return br.ReadSingle();
				case ParamType.Array: return read_parameters(br);
				case ParamType.StringArray:
					string[] sa = new string[br.ReadInt32()];
					for (int i = 0; i < sa.Length; i++)
						sa[i] = br.ReadString();
					return sa;
				case ParamType.IntArray: return br.ReadArrayInt32();
				case ParamType.BGM: return new BGM(br);
				case ParamType.BGS: return new BGS(br);
				case ParamType.ME: return new ME(br);
				case ParamType.SE: return new SE(br);
				case ParamType.Tone: return new MyTone(br);
				case ParamType.Color: return new MyColor(br);
				case ParamType.MoveRoute: return br.ReadIBinarizable<MoveRoute>();
				default: throw new InvalidDataException("Unknown EventCommand parameter type " + (int)type);
			}
		}
	}
}
