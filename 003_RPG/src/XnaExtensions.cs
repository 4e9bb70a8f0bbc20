using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RPG
{
	/// <summary>
	/// Reads packaged Content/&lt;asset&gt;.bin data (same layout as the synced copies read by
	/// MyContentManager) and writes save-slot pictures. The readers throw when the file is missing.
	/// </summary>
	public static class XnaExtensions
	{
		public static T Content_Load_Binary1<T>(string assetName) where T : IBinarizable, new()
		{
			using (var br = OpenContent(assetName))
			{
				var result = new T();
				result.binary_read(br);
				return result;
			}
		}

		/// <summary>
		/// An Int32 count, then a presence flag per element; a false flag leaves that slot null.
		/// </summary>
		public static T[] Content_Load_Binary_D2<T>(string assetName) where T : IBinarizable, new()
		{
			using (var br = OpenContent(assetName))
			{
				T[] result = new T[br.ReadInt32()];
				for (int i = 0; i < result.Length; i++)
				{
					if (br.ReadBoolean())
					{
						result[i] = new T();
						result[i].binary_read(br);
					}
				}
				return result;
			}
		}

		/// <summary>
		/// The whole file is copied to memory, so nothing stays open while a loading thread reads.
		/// </summary>
		static BinaryReader OpenContent(string assetName)
		{
			var ms = new MemoryStream();
			using (var s = TitleContainer.OpenStream(Path.Combine("Content", assetName + ".bin")))
				s.CopyTo(ms);
			ms.Position = 0;
			return new BinaryReader(ms);
		}

		/// <summary>
		/// Writes texture as a PNG named filename through fm, shrunk by scale (every scale-th pixel).
		/// </summary>
		public static void SavePng(FileManager fm, string filename, Texture2D texture, int scale)
		{
			int w = texture.Width / scale, h = texture.Height / scale;
			var src = new Color[texture.Width * texture.Height];
			texture.GetData(src);
			var dst = new Color[w * h];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					dst[y * w + x] = src[y * scale * texture.Width + x * scale];
			using (var small = new Texture2D(texture.GraphicsDevice, w, h))
			using (var stream = fm.CreateFile(filename))
			{
				small.SetData(dst);
				small.SaveAsPng(stream, w, h);
			}
		}
	}
}
