/*
 * Save-slot summary panel. initialize measures the slot label, makes a 1x1 black texture and calls
 * load_gamedata. load_gamedata picks a save file in the slot and reads a SaveDataBase from it for
 * party names, sprite indices, levels, a creation timestamp and a preview picture. Draw shows the
 * slot label, the picture fitted into the middle of the panel, the party with levels, and the
 * creation date and time. Once set_error has stored a message, Draw shows only that message.
 * dispose_pic and Dispose release loaded textures but leave Cap_-named pictures alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RPG;

namespace ProjectOne
{
    internal class Window_FileInfo : Window_Base
    {
        public Texture2D pic;
        public Texture2D black;
        private Rectangle picRect;
        private List<string> characters_names = new List<string>();
        private List<int> characters_indxs = new List<int>();
        private List<int> characters_lvls = new List<int>();
        public string filename;
        private string file_path;
        public bool file_exist;
        private float name_width;
        private int file_index;
        public string time_stamp_date;
        public string time_stamp_time;
        private string error_text;

        public Window_FileInfo(int file_index, string filename)
        {
            initialize(file_index, filename);
        }

        public void initialize(int file_index, string filename)
        {
            base.initialize(new Rectangle(0, 236, 544, 180));
            this.file_index = file_index;
            this.filename = filename;
            black = TextureFactory.MakeTexture(Globals.Device, 1, 1, "FileInfo_Window.initialize");
            // Fills the single pixel with black.
            black.SetData<Color>(new Color[] { Color.Black });
            string text = Vocab.File + string.Format(" {0}", file_index + 1);
            name_width = Globals.Fonts[0].MeasureString(text).X;
            load_gamedata();
        }

        public override void Dispose()
        {
            dispose_pic();
            if (black != null)
                MC.Dispose(black);
            if (characters_names != null)
                characters_names.Clear();
            if (characters_indxs != null)
                characters_indxs.Clear();
            if (characters_lvls != null)
                characters_lvls.Clear();
            base.Dispose();
        }

        public void load_gamedata()
        {
            // Looks for savegame_mono.bin inside the slot folder first.
            file_path = System.IO.Path.Combine(filename, "savegame_mono.bin");
            file_exist = FileTools.Saves.FileExists(file_path);
            if (!file_exist)
            {
                // The fallback path is plain concatenation, so filename must supply any separator
                // before base.bin.
                file_path = filename + "base.bin";
                file_exist = FileTools.Saves.FileExists(file_path);
            }

            load_Base();
        }

        private void load_Base()
        {
            if (file_exist)
            {
                // Clears any earlier error before a new read.
                set_error(null);
                try
                {
                    var sdata = FileTools.Saves.readFromFile<SaveDataBase>(file_path);
                    characters_names = sdata.names;
                    characters_indxs = sdata.indxs;
                    characters_lvls = sdata.lvls;
                    time_stamp_date = Time.getDateString(sdata.ticks);
                    time_stamp_time = Time.getTimeString(sdata.ticks);
                    // The previous picture is released before a new one replaces it.
                    dispose_pic();
                    // preRegister is called before the picture loads and register after it, which
                    // brackets the new texture with MC.
                    MC.preRegister();
                    pic = FileTools.Saves.LoadPng(filename + "pic", Globals.Device);
                    // If no png is found, the episode's Cap_ picture is taken from Cache instead.
                    if (pic == null)
                        pic = Cache.Picture(string.Format("Cap_{0}", sdata.episode));
                    MC.register(pic, "PNG.FileInfo_Window.load_base");
                    picRect = new Rectangle(rectangle.Left, rectangle.Top, rectangle.Width, rectangle.Height);
                }
                catch (Exception e)
                {
                    MyDebug.WriteLine("Error reading base file:" + e.Message);
                    // A failed read counts as a missing file, which clears the picture below.
                    file_exist = false;
                }
            }

            if (!file_exist)
            {
                dispose_pic();
                pic = null;
            }
        }

        private void dispose_pic()
        {
            // Textures named with a Graphics/Pictures/Cap_ or Cap_ prefix are not disposed here;
            // unnamed textures are.
            if (pic != null &&
                !pic.IsDisposed &&
                (pic.Name == null ||
                 !(pic.Name.StartsWith("Graphics/Pictures/Cap_") || pic.Name.StartsWith("Cap_"))))
            {
                MC.Dispose(pic);
            }
        }

        public override void Draw()
        {
            base.Draw();
            fontColor = normal_color;

            // An error replaces the whole panel content.
            if (error_text != null)
            {
                draw_text_now(12, 4, contents.Width - 16, 24, error_text);
                return;
            }

            string file = Vocab.File + string.Format(" {0}", file_index + 1);
            draw_text_now(4 + WLH / 2, WLH / 2, 200, WLH, file);
            name_width = Globals.Fonts[0].MeasureString(file).X;
            if (file_exist && pic != null)
            {
                // The picture area is 144 pixels in from each side and 16 from the top and bottom,
                // which is 256 by 148 in the 544 by 180 window.
                picRect = new Rectangle(rectangle.Left + 144, rectangle.Top + 16,
                                          rectangle.Width - 288, rectangle.Height - 32);
                float wRat = (float)pic.Width / (float)picRect.Width;
                float hRat = (float)pic.Height / (float)picRect.Height;
                // Fits the picture inside the area while keeping its aspect ratio. A 640 by 240
                // picture gives wRat 2.5 and hRat about 1.62, so its height becomes 96 and its top
                // moves down (148 - 96) / 2 = 26.
                if (wRat > hRat)
                {
                    int newHeight = (int)(pic.Height / wRat);
                    picRect.Y += (picRect.Height - newHeight) / 2;
                    picRect.Height = newHeight;
                }
                else
                {
                    int newWidth = (int)(pic.Width / hRat);
                    picRect.X += (picRect.Width - newWidth) / 2;
                    picRect.Width = newWidth;
                }
                Globals.SpriteBatch.Draw(pic, picRect, null, Color.White, 0f, Vector2.Zero,
                                         SpriteEffects.None, 1);
                // The party and timestamp are drawn only when a picture has loaded.
                draw_party_characters(496, 52);
                draw_playtime(WLH, 34 + WLH / 2, 128, 1);
            }
        }

        public void draw_party_characters(int x, int y)
        {
            // Figure the total desired height.
            int hOffest = 108 / Math.Max(characters_names.Count - 1, 1);

            // Label spacing spreads over 108 pixels. With 4 characters it is 108 / 3 = 36,
            // matching the 36-pixel sprite step; a lone character divides by 1.
            for (int chara_index = 0; chara_index < characters_names.Count; chara_index++)
            {
                string character_name = characters_names[chara_index];
                int character_index = characters_indxs[chara_index];

                draw_character(character_name, character_index, x, y + chara_index * 36);
                // Levels are right-aligned in 64 pixels, to the left of the sprite and 30 pixels
                // higher.
                draw_text_now(x - 82, y - 30 + chara_index * hOffest, 64, WLH,
                              "LvL:" + characters_lvls[chara_index], 2);
            }
        }

        public void draw_playtime(int x, int y, int width, int align)
        {
            fontColor = normal_color;
            // Three lines a WLH apart: the created label, the date, then the time.
            draw_text_now(x, y, width, WLH, Vocab.created + " :", align);
            y += WLH;
            draw_text_now(x, y, width, WLH, time_stamp_date, align);
            y += WLH;
            draw_text_now(x, y, width, WLH, time_stamp_time, align);
        }

        public override void Update()
        {
            base.Update();
            // Update the size and location of the picture as necessary.
            if (pic != null)
            {
                // Scales the picture to a third of its size and centers it across 544 pixels, 12
                // below the top. A 600-pixel-wide picture becomes 198 wide, starting (544 - 198) /
                // 2 = 173 from the left. Draw builds its own picRect before drawing.
                picRect = new Rectangle(rectangle.Left + (int)(544 - pic.Width * .33f) / 2,
                                        rectangle.Top + 12,
                                        (int)(pic.Width * .33f), (int)(pic.Height * .33f));
            }
        }

        internal void set_error(Exception exc)
        {
            // null clears the error, so Draw shows the slot again.
            if (exc == null)
            {
                error_text = null;
                return;
            }

            string[] stacktrace = null;
            if (exc.StackTrace != null)
            {
                // remove lines with zero length
                stacktrace = exc.StackTrace.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).ToArray();
                // Splitting on CR and LF with RemoveEmptyEntries drops the empty pieces left
                // between CRLF pairs.
                if (stacktrace != null)
                {
                    for (int i = 0; i < stacktrace.Length; i++)
                    {
                        if (stacktrace[i] != null)
                        {
                            stacktrace[i] = stacktrace[i].Trim();
                            // Each stack line is trimmed and cut to 100 characters.
                            if (stacktrace[i].Length > 100)
                                stacktrace[i] = stacktrace[i].Remove(100);
                        }
                    }
                }
            }

            error_text = exc.Message;
            // Only the first three stack lines follow the message.
            if (stacktrace != null && stacktrace.Length > 0)
                error_text += "\n" + string.Join("\n", stacktrace.Take(3));
        }
    }
}
