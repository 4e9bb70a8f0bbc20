/*
 * Recolours textures by rotating their hue. ModifyHue is the entry point: it makes a same-sized
 * render target and fills it through ModifyHue_Cpu2, which reads the packed pixels, builds a 3x3
 * colour matrix from the angle and maps every pixel through mat3.PreMultiply. ModifyHue_Cpu takes
 * another route: it converts pixels to HSV once per source texture, caches the result, then shifts
 * the hue and converts back to RGB. Two static flags turn the feature off, so later calls hand
 * back the input texture untouched.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RPG
{
	public static class ImageTools
	{
		public static bool isModifyHueSupported { get { return isTextureGetDataSupported && isTextureSetDataSupported; } }
		// Colour/hue/saturation/value adjustment
		private static mat3 M1 = new mat3(
		0.213f, 0.213f, 0.213f,
		0.715f, 0.715f, 0.715f,
		0.072f, 0.072f, 0.072f);
		private static mat3 M2 = new mat3(
		0.787f, -0.213f, -0.213f,
	   -0.715f, 0.285f, -0.715f,
	   -0.072f, -0.072f, 0.928f);
		private static mat3 M3 = new mat3(
	   -0.213f, 0.143f, -0.787f,
	   -0.715f, 0.14f, 0.715f,
		0.928f, -0.283f, 0.072f);
		public static bool isTextureGetDataSupported = true;
		public static bool isTextureSetDataSupported = true;
		/// <summary>
		/// Returns a new render target, not the input, when recolouring works. Cache.Device must be
		/// set first, so Cache.initialize has to run before this.
		/// </summary>
		public static Texture2D ModifyHue(int delta, Texture2D immagine)
		{
			if (!isModifyHueSupported) return immagine;
			try
			{
				RenderTarget2D output = new RenderTarget2D(Cache.Device, immagine.Width, immagine.Height, false, SurfaceFormat.Color, DepthFormat.None, 1, RenderTargetUsage.PreserveContents);
				ModifyHue_Cpu2(delta, immagine, ref output);
				return output;
			}
			catch
			{
				// Any failure turns off GetData support, so isModifyHueSupported stays false and
				// later calls return the original at once.
				isTextureGetDataSupported = false;
				return immagine;
			}
		}
		public static void ModifyHue_Cpu2(int delta, Texture2D immagine, ref RenderTarget2D output)
		{
			// With delta 0, cos is 1 and sin is 0, so mat is M1 + M2, which works out to the
			// identity matrix and leaves colours unchanged.
			float radians = MathHelper.ToRadians(-delta);
			mat3 mat = M1 + M2.Multiply((float)Math.Cos(radians)) + M3.Multiply((float)Math.Sin(radians));
			uint[] packed_color_array = new uint[immagine.Width * immagine.Height];
			immagine.GetData(packed_color_array);
			for (int i = 0; i < packed_color_array.Length; i++)
				packed_color_array[i] = mat.PreMultiply(packed_color_array[i]);
			output.SetData(packed_color_array);
		}
		/// <summary>
		/// Keyed by source texture, so a texture is converted to HSV only on its first call. The
		/// Color array is reused as the output buffer on every later call.
		/// </summary>
		private static Dictionary<Texture2D, vec3[]> tex2HSVmap = new Dictionary<Texture2D, vec3[]>();
		private static Dictionary<Texture2D, Color[]> tex2emptydata = new Dictionary<Texture2D, Color[]>();
		public static void ModifyHue_Cpu(int delta, Texture2D immagine, ref RenderTarget2D output)
		{
			vec3[] cache;
			Color[] Data;
			if (!tex2HSVmap.ContainsKey(immagine))
			{
				Data = new Color[immagine.Width * immagine.Height];
				cache = new vec3[immagine.Width * immagine.Height];
				immagine.GetData(Data);
				for (int j = 0; j < Data.Length; j++)
				{
					Color c = Data[j];
					cache[j] = RGBtoHSV(ref c);
				}
				tex2HSVmap.Add(immagine, cache);
				tex2emptydata.Add(immagine, Data);
			}
			else
			{
				cache = tex2HSVmap[immagine];
				Data = tex2emptydata[immagine];
			}
			// Hue is added without wrapping. HSVtoRGB folds values outside 0 to 360 back into
			// range.
			for (int i = 0; i < cache.Length; i++)
			{
				float[] data = HSVtoRGB(new vec3(cache[i].X + delta, cache[i].Y, cache[i].Z));
				// Alpha is read back from the same reused buffer, so each pixel keeps its first
				// alpha.
				Data[i] = new Color(data[0], data[1], data[2], (Data[i].A / 255f));
			}
			output.SetData(Data);
		}
		private static float[] HSVtoRGB(vec3 HSV)
		{
			// The double modulo keeps the sector in 0 to 5 for negative hues. For -30, floor(-0.5)
			// is -1, -1 % 6 is -1, and (-1 + 6) % 6 is 5. For 380 the sector is 6 % 6 = 0, with f
			// = 0.333.
			var hi = ((int)Math.Floor(HSV.X / 60f) % 6 + 6) % 6;
			var f = HSV.X / 60f - (float)Math.Floor(HSV.X / 60f);
			var p = HSV.Z * (1 - HSV.Y);
			var q = HSV.Z * (1 - f * HSV.Y);
			var t = HSV.Z * (1 - (1 - f) * HSV.Y);
			float[] rett = new float[3];
			switch (hi)
			{
				case 0:
					rett = new float[] { HSV.Z, t, p };
					break;

				case 1:
					rett = new float[] { q, HSV.Z, p };
					break;

				case 2:
					rett = new float[] { p, HSV.Z, t };
					break;

				case 3:
					rett = new float[] { p, q, HSV.Z };
					break;

				case 4:
					rett = new float[] { t, p, HSV.Z };
					break;

				case 5:
				default:
					rett = new float[] { HSV.Z, p, q };
					break;
			}
			return rett;
		}
		private static vec3 RGBtoHSV(ref Color color)
		{
			var r = color.R / 255f;
			var g = color.G / 255f;
			var b = color.B / 255f;
			var max = Math.Max(Math.Max(r, g), b);
			var min = Math.Min(Math.Min(r, g), b);
			var delta = max - min;
			float h;
			// Treats near-zero delta as grey. Hue is then set to 0, since there is no dominant
			// channel.
			if (delta < 0.0000000000000000001)
			{
				h = 0;
			}
			else if (r == max)
			{
				// % can return negative values in C# (but will never in IDL), so ensure positive hue
				h = (60 * (g - b) / delta + 360) % 360;
			}
			else if (g == max)
			{
				h = 60 * (b - r) / delta + 120;
			}
			else
			{
				h = 60 * (r - g) / delta + 240;
			}
			float s;
			if (max == 0)
			{
				s = 0;
			}
			else
			{
				// For pure red (255,0,0): max 1, min 0, so h = (0 + 360) % 360 = 0, s = 1 and v =
				// 1.
				s = 1 - (min / max);
			}
			float v = max;
			if (float.IsNaN(h))
				h = 0;

			return new vec3(h, s, v);
		}
	}
	/// <summary>
	/// In the HSV code, X holds hue in degrees, Y saturation and Z value, the last two in 0 to 1.
	/// </summary>
	public struct vec3
	{
		public readonly float X, Y, Z;
		public vec3(float x, float y, float z)
		{
			X = x; Y = y; Z = z;
		}
	}
	public struct mat3
	{
		public readonly float a11, a12, a13, a21, a22, a23, a31, a32, a33;
		public mat3(float a11, float a12, float a13,
			float a21, float a22, float a23,
			float a31, float a32, float a33)
		{
			this.a11 = a11;
			this.a12 = a12;
			this.a13 = a13;
			this.a21 = a21;
			this.a22 = a22;
			this.a23 = a23;
			this.a31 = a31;
			this.a32 = a32;
			this.a33 = a33;
		}
		public static mat3 operator +(mat3 a, mat3 b)
		{
			return new mat3(
			a.a11 + b.a11, a.a12 + b.a12, a.a13 + b.a13,
			a.a21 + b.a21, a.a22 + b.a22, a.a23 + b.a23,
			a.a31 + b.a31, a.a32 + b.a32, a.a33 + b.a33);
		}
		public mat3 Multiply(float rhs)
		{
			return new mat3(
			a11 * rhs, a12 * rhs, a13 * rhs,
			a21 * rhs, a22 * rhs, a23 * rhs,
			a31 * rhs, a32 * rhs, a33 * rhs);
		}
		/// <summary>
		/// Treats the colour as a row vector times the matrix. Pixels with alpha below half come
		/// back as 0, fully transparent. Others keep their alpha, and each channel is clamped to a
		/// byte.
		/// </summary>
		internal uint PreMultiply(uint packed_color)
		{
			var a = (byte)(packed_color >> 24) / 255f;
			if (a < 0.5f) return 0;
			var r = (byte)(packed_color >> 16);
			var g = (byte)(packed_color >> 8);
			var b = (byte)packed_color;
			return (clamp((a11 * r) + (a21 * g) + (a31 * b)) << 16)
				| (clamp((a12 * r) + (a22 * g) + (a32 * b)) << 8)
				| (clamp((a13 * r) + (a23 * g) + (a33 * b)))
				| ((clamp(a * 255f) << 24));
		}
		private uint clamp(float f)
		{
			var i = (int)f;
			// One unsigned compare covers 0 to 255, since negative ints cast to large uints.
			// Outside that range, 300 gives 255 and -3 gives 0.
			if ((uint)i <= 255) return (uint)i;
			return i >= 0 ? (uint)255 : 0;
		}
	}
}
