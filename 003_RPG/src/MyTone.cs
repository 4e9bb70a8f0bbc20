using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace RPG
{
	/// <summary>
	/// Colour tone as RGSS Tone: red, green and blue shifts in -255..255, gray 0..255.
	/// </summary>
	public class MyTone : IBinarizable
	{
		public int red, green, blue, gray;

		public MyTone(int red, int green, int blue, int gray)
		{
			this.red = red;
			this.green = green;
			this.blue = blue;
			this.gray = gray;
		}
		public MyTone(BinaryReader br)
		{
			binary_read(br);
		}
		/// <summary>
		/// The tone scaled by 1/255 (a zero tone gives zero, the "no tone" value of a picture).
		/// </summary>
		public Vector4 ToVector4()
		{
			return new Vector4(red, green, blue, gray) / 255f;
		}
		/// <summary>
		/// Multiplicative tint for the whole screen: a shift of -255 darkens a channel to 0, zero or
		/// more leaves it as is; gray pulls the three channels toward their mean. Alpha is 1.
		/// </summary>
		public Vector4 toAlphaMultiplyColor()
		{
			Vector3 c = new Vector3(channel(red), channel(green), channel(blue));
			float mean = (c.X + c.Y + c.Z) / 3f;
			c = Vector3.Lerp(c, new Vector3(mean), MathHelper.Clamp(gray / 255f, 0f, 1f));
			return new Vector4(c, 1f);
		}
		private static float channel(int shift)
		{
			return MathHelper.Clamp((255 + shift) / 255f, 0f, 1f);
		}
		public void binary_write(BinaryWriter bw)
		{
			bw.Write(red);
			bw.Write(green);
			bw.Write(blue);
			bw.Write(gray);
		}
		public void binary_read(BinaryReader br)
		{
			red = br.ReadInt32();
			green = br.ReadInt32();
			blue = br.ReadInt32();
			gray = br.ReadInt32();
		}
	}
}
