/*
 * Writes each placeholder picture the game loads as a solid-colour indexed PNG under the content
 * root. Write names each asset with its size, a background colour and optional rectangles. Png
 * turns that into a palette plus one byte index per pixel, compresses the rows with zlib, and
 * wraps them in IHDR, PLTE, tRNS, IDAT and IEND chunks. Chunk frames each chunk with a big-endian
 * length from Be and a CRC-32 from Crc.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace MakeContent
{
	/// <summary>
	/// Flat placeholder pictures (palette PNGs; MonoGame loads a raw .png when no .xnb exists) in
	/// the sizes the drawing code cuts them by. Pictures not listed here fall back to Cache's
	/// missing texture.
	/// </summary>
	static class Art
	{
		/// <summary>
		/// Colours are 0xAARRGGBB, so Clear has alpha 0 and becomes a fully transparent palette
		/// entry through tRNS.
		/// </summary>
		const uint Clear = 0x00000000, White = 0xFFFFFFFF, Grey = 0xFF808080;

		public static void Write()
		{
			Png("Graphics/eve", 1, 1, White);
			// The rectangle repaints rows 700 to 1079, the bottom 380 rows, over the background.
			Png("Graphics/System/Title/background", 1920, 1080, 0xFF203050, (0, 700, 1920, 380, 0xFF306040));
			Png("Graphics/System/Title/dorrirel_logo", 2, 2, Clear);
			Png("Graphics/System/Title", 544, 416, 0xFF203050);
			Png("Graphics/System/GameOver", 544, 416, 0xFF101040);
			// Window skin (RGSS2 layout): back 0,0; frame 64,0 (2-px border); cursor 64,64.
			Png("Graphics/System/Window", 128, 128, Clear, (0, 0, 64, 64, 0xC0183060), (64, 0, 64, 64, 0xFFE0E0E0),
				(66, 2, 60, 60, Clear), (64, 64, 32, 32, 0x80FFFFFF), (68, 68, 24, 24, 0x40FFFFFF));
			Png("Graphics/System/MessageBack", 544, 128, 0xA0000000);
			Png("Graphics/System/BigBalloon", 256, 128, 0xE0FFFFFF);
			Png("Graphics/System/Base", 32, 32, White);
			Png("Graphics/System/Shadow", 32, 12, 0x60000000);
			Png("Graphics/System/Balloon", 256, 320, 0xE0FFFFFF);
			Png("Graphics/System/MenuArrow", 16, 16, White);
			Png("Graphics/System/Pointer", 16, 16, White);
			foreach (string icon in new[] { "HelpIcon", "PauseIcon", "PlayIcon" })
				Png("Graphics/System/" + icon, 32, 32, 0x80FFFFFF);
			foreach (string bar in new[] { "ExperienceBar", "LevelUpBar" })
				Png("Graphics/System/" + bar, 160, 10, 0xFF404040);
			foreach (string bar in new[] { "ExperienceBarFull", "LevelUpFill" })
				Png("Graphics/System/" + bar, 160, 10, 0xFF40C0F0);
			Png("Graphics/System/Stars", 96, 16, 0xFFF0D040);
			Png("Graphics/System/IconSet", 384, 1536, 0xFF40A0D0);
			Png("Graphics/System/minimap", 256, 192, 0xFF306040);
			Png("Graphics/System/cross", 16, 16, 0xFF2020E0);
			Png("Graphics/System/flag", 16, 16, 0xFFE0E0E0);
			// Scene_Language's flags (by locale) and InputHelper's help overlay (by input mode).
			Png("Graphics/System/Flags/en", 96, 64, 0xFF203080, (0, 26, 96, 12, White), (42, 0, 12, 64, White), (0, 29, 96, 6, 0xFFC02030), (45, 0, 6, 64, 0xFFC02030));
			Png("Graphics/System/Flags/it", 96, 64, White, (0, 0, 32, 64, 0xFF209040), (64, 0, 32, 64, 0xFFD02030));
			Png("Graphics/System/Flags/ru", 96, 64, White, (0, 21, 96, 22, 0xFF2040B0), (0, 43, 96, 21, 0xFFD02030));
			Png("Graphics/System/Flags/es", 96, 64, 0xFFC02020, (0, 16, 96, 32, 0xFFF0C020));
			Png("Graphics/System/Flags/de", 96, 64, 0xFF101010, (0, 21, 96, 22, 0xFFD02020), (0, 43, 96, 21, 0xFFF0C020));
			Png("Graphics/System/Flags/cn", 96, 64, 0xFFD02020, (8, 8, 16, 16, 0xFFF0D020));
			foreach (string mode in new[] { "Keyboard", "Gamepad", "Touch" })
				Png("Graphics/System/Help_" + mode + "_ENG", 800, 480, 0xF0101828, (40, 40, 720, 48, 0xFF3050A0), (40, 120, 340, 320, 0xFF203050), (420, 120, 340, 320, 0xFF203050));
			// Tile sheets: A5 tiles 0..3 are the floor, wall, grass and road of the maps.
			foreach (var (name, w, h) in new[] { ("A1", 512, 384), ("A2", 512, 384), ("A3", 512, 256), ("A4", 512, 480), ("B", 512, 512), ("C", 512, 512), ("D", 512, 512), ("E1", 512, 512), ("E2", 512, 512), ("E3", 512, 512) })
				Png("Graphics/System/Tile" + name, w, h, Grey);
			// Only the four 32-px tiles along the top row get their own colours; the rest of the
			// sheet stays Grey.
			Png("Graphics/System/TileA5", 256, 512, Grey, (0, 0, 32, 32, 0xFF4080A0), (32, 0, 32, 32, 0xFF303040),
				(64, 0, 32, 32, 0xFF30A050), (96, 0, 32, 32, 0xFF60A0C0));
			// Characters: 4 x 2 characters of 3 x 4 frames (32 px); battlers: one character.
			Png("Graphics/Characters/Heroes", 384, 256, Clear, (0, 0, 96, 128, 0xFF2040E0), (96, 0, 96, 128, 0xFF40C0F0),
				(192, 0, 96, 128, 0xFF40E040), (288, 0, 96, 128, 0xFFC040C0));
			Png("Graphics/Characters/People", 384, 256, 0xFF4070D0);
			Png("Graphics/Characters/Objects", 384, 256, 0xFF205090);
			Png("Graphics/Faces/Heroes", 384, 192, Clear, (0, 0, 96, 96, 0xFF2040E0), (96, 0, 96, 96, 0xFF40C0F0),
				(192, 0, 96, 96, 0xFF40E040), (288, 0, 96, 96, 0xFFC040C0));
			Png("Graphics/Faces/People", 384, 192, 0xFF4070D0);
			Png("Graphics/Battlers/Heroes", 96, 128, 0xFF2040E0);
			Png("Graphics/Battlers/Slime", 96, 128, 0xFF40D040);
			Png("Graphics/Battlers/Bat", 96, 128, 0xFF804080);
			Png("Graphics/Battlers/Wolf", 96, 128, 0xFF707070);
			Png("Graphics/Battlers/Scheletro_01", 96, 128, 0xFFD0D0D0);
			// Animation cells are 192 px, 5 to a row.
			Png("Graphics/Animations/Hit", 960, 192, 0x80FFFFFF);
			Png("Graphics/Pictures/Sign", 200, 100, 0xFF30C0F0);
			// Scene_Adv: six advert backdrops, the right-hand panel (plain or with sale room), the
			// sale label, the game logos and the skip button.
			foreach (string ad in new[] { "buy_D1", "try_D2", "ddw_1", "ddw_2", "ddw_3", "nerd_surv_back" })
				Png("Graphics/System/Promo/DDBuyAssets/" + ad, 544, 416, 0xFF602030, (40, 120, 180, 180, 0xFFC08040));
			Png("Graphics/System/Promo/DDBuyAssets/Base_Full", 280, 416, 0xE0101830);
			Png("Graphics/System/Promo/DDBuyAssets/Base_Sale", 280, 416, 0xE0101830, (0, 0, 280, 120, 0xE0302040));
			Png("Graphics/System/Promo/DDBuyAssets/Etichetta", 300, 120, Clear, (20, 20, 180, 80, 0xFFD02020));
			foreach (string logo in new[] { "logoDD1", "logoDD2", "logoDD3", "logoNS" })
				Png("Graphics/System/Promo/DDBuyAssets/" + logo, 200, 80, 0xFFE0C040);
			Png("Graphics/System/Promo/DDBuyAssets/SkipButton", 140, 44, 0xC0000000);
		}

		/// <summary>
		/// A w x h picture filled with background (colours are 0xAARRGGBB), then with each
		/// rectangle (x, y, w, h, colour) in turn.
		/// </summary>
		static void Png(string asset, int w, int h, uint background, params (int x, int y, int w, int h, uint c)[] rects)
		{
			// The background is always palette index 0, and the zeroed pixel array starts every
			// pixel on it.
			var palette = new List<uint> { background };
			var pixels = new byte[w * h];
			foreach (var r in rects)
			{
				// A colour already in the palette reuses its index, so a rectangle in the
				// background colour also maps to 0.
				int index = palette.IndexOf(r.c);
				if (index < 0)
				{
					index = palette.Count;
					palette.Add(r.c);
				}
				// Every rectangle must lie inside the picture, or the pixel index goes out of
				// range.
				for (int y = r.y; y < r.y + r.h; y++)
					for (int x = r.x; x < r.x + r.w; x++)
						pixels[y * w + x] = (byte)index;
			}
			var rows = new MemoryStream();
			// leaveOpen is true so rows can still be read after the using block; disposing the
			// stream first flushes the compressed data.
			using (var z = new ZLibStream(rows, CompressionLevel.SmallestSize, true))
				for (int y = 0; y < h; y++)
				{
					// Each scanline must start with a filter-type byte, and 0 means the row is
					// stored unfiltered.
					z.WriteByte(0);
					z.Write(pixels, y * w, w);
				}
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			// Bit depth 8 with colour type 3 makes an indexed image, so each pixel byte is a
			// palette index; the last three zeros pick default compression, filtering and no
			// interlace.
			Chunk(png, "IHDR", Be(w), Be(h), new byte[] { 8, 3, 0, 0, 0 });
			var rgb = new List<byte>();
			var alpha = new List<byte>();
			foreach (uint c in palette)
			{
				// For example, 0xC0183060 gives R 0x18, G 0x30, B 0x60, and alpha 0xC0 goes to
				// tRNS in the same palette order.
				rgb.AddRange(new[] { (byte)(c >> 16), (byte)(c >> 8), (byte)c });
				alpha.Add((byte)(c >> 24));
			}
			Chunk(png, "PLTE", rgb.ToArray());
			Chunk(png, "tRNS", alpha.ToArray());
			Chunk(png, "IDAT", rows.ToArray());
			Chunk(png, "IEND");
			Program.WriteBytes(asset + ".png", png.ToArray());
		}

		static byte[] Be(int v)
		{
			// Writes the most significant byte first, as PNG requires; for example, 544 becomes 0,
			// 0, 2, 32.
			return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
		}

		static void Chunk(Stream s, string type, params byte[][] parts)
		{
			var body = new List<byte>(Encoding.ASCII.GetBytes(type));
			foreach (var p in parts)
				body.AddRange(p);
			// The length counts only the data, so the 4 ASCII type bytes at the start of body are
			// subtracted.
			s.Write(Be(body.Count - 4));
			s.Write(body.ToArray());
			// The CRC covers the type and the data but not the length field.
			s.Write(Be((int)Crc(body)));
		}

		static uint Crc(List<byte> data)
		{
			// Bitwise CRC-32 with the reflected polynomial, starting from all ones and
			// complementing the result, as the PNG chunk checksum requires.
			uint crc = 0xFFFFFFFF;
			foreach (byte b in data)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			return ~crc;
		}
	}
}
