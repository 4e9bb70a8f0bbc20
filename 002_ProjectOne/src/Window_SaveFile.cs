using System;
using System.IO;
using Common;
using Microsoft.Xna.Framework;
using RPG;

namespace ProjectOne
{
    /// <summary>
    /// One save slot: its number, party sprites and save time. The four windows form two columns
    /// of two between the help window and the file info window, so position 2 sits right of 0.
    /// </summary>
    internal class Window_SaveFile : Window_Base
    {
        public string filename;
        public bool file_exist;
        public FileError file_error;
        public DateTime time_stamp;
        public bool selected;
        private int file_index;
        private SaveDataBase header;

        public Window_SaveFile(int file_index, string filename, int position)
        {
            initialize(file_index, filename, position);
        }

        public void initialize(int file_index, string filename, int position)
        {
            base.initialize(new Rectangle(position / 2 * 272, 56 + position % 2 * 90, 272, 90));
            this.file_index = file_index;
            this.filename = filename;
            load_gamedata();
        }

        /// <summary>
        /// Reads the header like Window_FileInfo: savegame_mono.bin first, then the older base.bin.
        /// A header that cannot be parsed leaves the slot empty, so it can be overwritten; storage
        /// that cannot be accessed marks the slot Generic, which Scene_File refuses to save to.
        /// </summary>
        private void load_gamedata()
        {
            header = null;
            file_error = FileError.None;
            time_stamp = new DateTime();
            try
            {
                string path = Path.Combine(filename, "savegame_mono.bin");
                if (!FileTools.Saves.FileExists(path))
                    path = filename + "base.bin";
                file_exist = FileTools.Saves.FileExists(path);
                if (!file_exist)
                    return;
                header = FileTools.Saves.readFromFile<SaveDataBase>(path);
                time_stamp = new DateTime(header.ticks);
            }
            catch (Exception e)
            {
                MyDebug.WriteLine("Error reading save slot " + filename + ": " + e.Message);
                header = null;
                file_exist = false;
                if (e is IOException || e is UnauthorizedAccessException)
                    file_error = FileError.Generic;
            }
        }

        public override void Update()
        {
            base.Update();
            cursor_rect = selected ? new Rectangle(WLH / 2, WLH / 2, rectangle.Width - WLH, WLH) : Rectangle.Empty;
        }

        public override void Draw()
        {
            base.Draw();
            fontColor = normal_color;
            int width = rectangle.Width - WLH - 8;
            draw_text_now(4 + WLH / 2, WLH / 2, width, WLH, Vocab.File + string.Format(" {0}", file_index + 1));
            if (header == null)
                return;
            for (int i = 0; i < header.names.Count; i++)
                draw_character(header.names[i], header.indxs[i], WLH + 16 + i * 34, rectangle.Height - WLH / 2);
            draw_text_now(4 + WLH / 2, WLH / 2 + WLH, width, WLH, Time.getDateString(header.ticks), 2);
            draw_text_now(4 + WLH / 2, WLH / 2 + WLH * 2, width, WLH, Time.getTimeString(header.ticks), 2);
        }
    }
}
