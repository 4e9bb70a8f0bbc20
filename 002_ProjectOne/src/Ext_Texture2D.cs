/*
 * Extension helpers for textures: CPU-side pixel copies that fill, crop or rearrange regions
 * through GetData and SetData into new textures made by TextureFactory, a power-of-two test and
 * PNG export. The crops name their result after the source Tag plus a suffix, so a texture without
 * a Tag gets just the suffix. The fuller SavePngShort encodes into memory first and only then
 * creates the file, through a FileManager when one is given or directly on disk otherwise.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RPG;
using Common;

namespace ProjectOne
{
    public static class Ext_Texture2D
    {
        public static bool is_pow2(this Texture2D tex)
        {
            // x & (x-1) clears the lowest set bit and is zero only for powers of two or zero, e.g.
            // 64 & 63 = 0 but 96 & 95 = 64; both width and height must pass.
            if ((tex.Width & (tex.Width-1)) != 0 || (tex.Height & (tex.Height-1)) != 0)
                return false;
            return true;
        }

        public static void fill_rect(this Texture2D tex, int x, int y, int width, int height, Color color)
        {
            // One buffer of width*height copies of the color is written into the rectangle on mip
            // level 0.
            int area = width * height;
            Rectangle target_zone = new Rectangle (x,y,width,height);
            Color[] color_array = new Color[area];
            for (int i=0; i<color_array.Length; i++)
                color_array [i] = color;
            tex.SetData<Color> (0, target_zone, color_array, 0, area);
        }

        public static Texture2D Crop(this Texture2D source, GraphicsDevice device, int left, int top, int right, int bottom)
        {
            // The margins are removed from each side, e.g. a 100x80 source with left 10, right 20,
            // top 5 and bottom 5 gives a 70x70 texture read from (10,5).
            Texture2D target_tex = TextureFactory.MakeTexture (device, source.Width - left - right, source.Height - top - bottom, (source.Tag?.ToString())+"->Tex2DExt.Crop");
            Color[] array = new Color[target_tex.Width * target_tex.Height];
            source.GetData<Color> (0, new Rectangle (left, top, target_tex.Width, target_tex.Height), array, 0, array.Length);
            target_tex.SetData<Color> (array);
            return target_tex;
        }

        public static Texture2D Crop(this Texture2D source, GraphicsDevice device, Rectangle rect)
        {
            Texture2D target_tex = TextureFactory.MakeTexture (device, rect.Width, rect.Height, (source.Tag?.ToString())+"->Tex2DExt.Crop");
            Color[] array = new Color[target_tex.Width * target_tex.Height];
            source.GetData<Color> (0, rect, array, 0, array.Length);
            target_tex.SetData<Color> (array);
            return target_tex;
        }


        /// <summary>
        /// The source is treated as an n_x by n_y grid of equal cells; frame1_source_rect is the
        /// frame inside the first cell, and the same rectangle is copied out of every cell and
        /// packed edge to edge into the result.
        /// </summary>
        public static Texture2D MultiCrop(this Texture2D source, GraphicsDevice device, Rectangle frame1_source_rect, int n_x, int n_y)
        {
            Texture2D target_tex = TextureFactory.MakeTexture (device, frame1_source_rect.Width * n_x, frame1_source_rect.Height * n_y, (source.Tag?.ToString())+"->Tex2DExt.MultiCrop");
            
            Rectangle target_rect = frame1_source_rect;
            target_rect.X = 0;
            target_rect.Y = 0;
            int pixels = frame1_source_rect.Area ();
            for (int i = 0; i < n_x; i++) {
                for (int j = 0; j < n_y; j++) {
                    Rectangle source_rect = frame1_source_rect;
                    // The cell step divides after multiplying, e.g. a 256-wide source with n_x 4
                    // steps by 64, so column 2 reads 128 pixels right of the first frame and
                    // writes at 2 times the frame width.
                    source_rect.Offset(i*source.Width/n_x, j*source.Height/n_y);
                    Color[] array = new Color[pixels];
                    source.GetData<Color> (0, source_rect, array, 0, array.Length);
                    target_rect.X = i * target_rect.Width;
                    target_rect.Y = j * target_rect.Height;
                    target_tex.SetData<Color> (0, target_rect, array, 0, array.Length);
                }
            }
            return target_tex;
        }


        public static void SaveChannels(this Texture2D source)
        {
            SaveChannelPng (source, 0, "red");
            SaveChannelPng (source, 1, "green");
            SaveChannelPng (source, 2, "blue");
            SaveChannelPng (source, 3, "alpha");
        }

        public static void SaveChannelPng(this Texture2D source, short channel, string filename)
        {
            throw new System.Exception ();
        }
        public static void SavePngShort(this Texture2D source, string filename)
        {
            FileStream stream = new FileStream (filename + ".png", FileMode.Create);
            try
            {
                // Encoding errors are only logged, and the stream is closed afterwards either way.
                source.SaveAsPng (stream, source.Width, source.Height);
            }
            catch (System.Exception e)
            {
                Common.MyDebug.WriteLine (e);
            }
            stream.Close ();
        }

        public static void SavePngShort(this Texture2D source, string filename, bool save_depth = false, FileManager fm = null, bool save_to_clipboard = false)
        {
            if (source == null)
                return;
            using var memory_stream = new System.IO.MemoryStream ();
            try{
                source.SaveAsPng (memory_stream, source.Width, source.Height);
            }
            catch {
                if (Game1.Instance1?.GraphicsDevice != null) {
                    Game1.Instance1.GraphicsDevice.SetRenderTarget(null);
                    source.SaveAsPng (memory_stream, source.Width, source.Height);
                        }
            }
            
            System.IO.Stream target_stream = null;
            // An extension is added only when the name has none, so "ErrorPic" becomes
            // "ErrorPic.png" while "shot.jpg" is kept.
            if (!Path.HasExtension (filename)) /* ultimo ponto do filename */
                filename += ".png";

            string directory_name = Path.GetDirectoryName (filename);
            if (fm != null)
            {
                if (!string.IsNullOrWhiteSpace (directory_name) && !fm.DirectoryExists(directory_name))
                    fm.CreateDirectory (directory_name);
                target_stream = fm.CreateFile (filename);
            }
            else
            {
                if (!string.IsNullOrWhiteSpace (directory_name) && !System.IO.Directory.Exists (directory_name))
                    System.IO.Directory.CreateDirectory (directory_name);
                target_stream = new FileStream (filename, FileMode.Create);
                
            }

            memory_stream.Flush ();
            // SaveAsPng leaves the position at the end of the data; without rewinding, CopyTo
            // would copy nothing.
            memory_stream.Position = 0 ;
            memory_stream.CopyTo (target_stream, StorageSettings.FileStreamBufferSizeWrite);
            target_stream.Close ();

            MyDebug.WriteLine ("WARNING: image " + filename +".png saved to disk");
            return;

        }
    }
}
