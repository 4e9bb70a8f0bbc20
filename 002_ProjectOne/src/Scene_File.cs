/*
 * Save and load screen, working in one of two modes. When the platform provides its own save
 * selection, start hands the work to ServiceProvider.ShowSave or ShowLoad, and their callbacks
 * only set flags that the next Update acts on. Otherwise the scene builds four slot windows plus
 * help and file-info windows, and drives the cursor, saving and loading itself. A load always
 * finishes one frame later through continue_loading. Slot changes are also recorded against a
 * fixed sequence that toggles developer mode, and leaving returns either to the background scene
 * or not, depending on where the screen was opened from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common;
using RPG;

namespace ProjectOne
{
    class Scene_File : Scene_Base
    {
        public bool saving;

        /// <summary>
        /// Number of save slots. item_max, the row arithmetic and make_filename all rely on it.
        /// </summary>
        int MAX_SAVEFILES = 4;

        // エキストラスロットを使う際はここを調整
        int index;
        int item_max;
        /// <summary>
        /// First visible row, with two slots per row. selected_window_index subtracts top_row * 2
        /// from index to find which window shows the selection.
        /// </summary>
        int top_row;

        int last_index;
        Window_Help help_window;
        Window_FileInfo fileinfo_window;
        List<Window_SaveFile> savefile_windows;
        /// <summary>
        /// Both flags are set from callbacks or from do_load, and are consumed at the top of the
        /// next Update, so the follow-up action runs one frame later.
        /// </summary>
        bool wait_one_frame_to_load = false;
        bool wait_one_frame_to_close = false;

        /// <summary>
        /// Window index selected before this frame's input, used by refreshFileinfos to deselect
        /// the previous window.
        /// </summary>
        public int last_selected_window_index;

        public FromScene from = FromScene.NotSet;

        Window_Message message_window;

        public Scene_File(bool saving, FromScene from)
        {
            this.from = from;
            this.saving = saving;
            start();
        }

        public override Screen_Type screen_type { get { return Screen_Type.MenuScreen; } }
        public override Scene_Type scene_type { get { return Scene_Type.Menu; } }

        public override void start()
        {
            if (Globals.ServiceProvider.implements_platform_save_selection)
            {
                if (saving)
                {
                    // Stays empty when there is no screen texture, so the save preview then has no
                    // image data.
                    TextureSource preview_source_screenshot = new TextureSource();
                    if (Globals.screenTex != null)
                    {
                        // Crops the screenshot to the map's size in pixels, using 32 px tiles. For
                        // a 544x416 screen and a 10x10 map, dw = 224 and dh = 96, so a 320x320
                        // region is read. A map larger than the screen gives 0 and keeps the full
                        // texture.
                        int dw = Math.Max(Globals.screenTex.Width - (Globals.game_map.width * 32), 0);
                        int dh = Math.Max(Globals.screenTex.Height - (Globals.game_map.height * 32), 0);
                        var sourceRectangle = new Microsoft.Xna.Framework.Rectangle(0, 0, Globals.screenTex.Width - dw, Globals.screenTex.Height - dh);
                        var data = new Microsoft.Xna.Framework.Color[sourceRectangle.Width * sourceRectangle.Height];
                        // Reads from mip level 0 of the screen texture.
                        Globals.screenTex.GetData(0, sourceRectangle, data, 0, data.Length);
                        preview_source_screenshot.data = data;
                        preview_source_screenshot.rectangle = sourceRectangle;
                    }
                    // The preview callback also schedules closing the scene, and next_frame_close
                    // is passed as the final callback as well.
                    Globals.ServiceProvider.ShowSave(
                        LoadSaveUtilities.save_single_blob,
                        () => { next_frame_close(); return preview_source_screenshot; },
                        next_frame_close
                    );
                }
                else
                {
                    Globals.ServiceProvider.ShowLoad(
                        (data) =>
                        {
                            // The loaded bytes are read through a stream, and the load is
                            // completed by continue_loading on the next Update.
                            using (var ms = new MemoryStream(data))
                            {
                                LoadSaveUtilities.load_single_blob(ms);
                            }
                            wait_one_frame_to_load = true;
                        }, next_frame_close);
                }
            }
            else
            {
                help_window = new Window_Help();
                // Order matters: SelectLatestFileIndex reads savefile_windows, and the file-info
                // window reads index and selected_window_index, which are only set after the slot
                // windows exist.
                create_savefile_windows();
                SelectLatestFileIndex();
                create_showfileinfo_windows();
                for (int i = 0; i < savefile_windows.Count; i++)
                {
                    savefile_windows[i].Update();
                }
                help_window.Update();
                fileinfo_window.Update();
                // Marks the window under the initial index so it is highlighted on the first
                // frame.
                savefile_windows[selected_window_index].selected = true;
            }
        }

        void next_frame_close()
        { wait_one_frame_to_close = true; }

        private void SelectLatestFileIndex()
        {
            if (saving)
            {
                // Saving reopens on the slot used last; loading picks the slot with the newest
                // timestamp.
                index = Globals.game_temp.last_file_index;
                help_window.set_text(Vocab.SaveMessage);
            }
            else
            {
                index = latest_file_index;
                help_window.set_text(Vocab.LoadMessage);
            }
        }

        public override void terminate()
        {
            // help_window is only created in the built-in mode, so the windows are disposed only
            // when they were actually made.
            if (help_window != null)
            {
                help_window.Dispose();
                dispose_item_windows();
                fileinfo_window.Dispose();
            }
            FileTools.Saves.CleanUp();
            base.terminate();
        }

        protected override void returnScene()
        {
            // Screens opened from the map, the pause menu or an event return to the background
            // scene.
            var useBackgroundScene =
                from == FromScene.Map
                || from == FromScene.Pause
                || from == FromScene.Event;
            returnToBackGroundScene(useBackgroundScene);
        }

        /// <summary>
        /// Slot numbers counted from 1. Visiting slots in this order toggles developer mode.
        /// </summary>
        static int[] unlockSequence = { 4, 2, 3, 1, 4 };

        /// <summary>
        /// Static, so recorded slot changes persist across instances of this scene.
        /// </summary>
        static FixedList<int> sequence = new FixedList<int>(unlockSequence.Length);

        public override void Update()
        {
            if (Globals.ServiceProvider.implements_platform_save_selection)
            {
                base.Update();
                // The deferred load takes the whole frame; no further input handling runs this
                // frame.
                if (wait_one_frame_to_load)
                {
                    wait_one_frame_to_load = false;
                    LoadSaveUtilities.continue_loading();
                    return;
                }
                if (wait_one_frame_to_close)
                {
                    wait_one_frame_to_close = false;
                    returnScene();
                    return;
                }
            }
            else
            {
                // Only present after developer mode has been toggled. It is updated before the
                // base scene.
                if (message_window != null) { message_window.Update(); }
                base.Update();
                if (wait_one_frame_to_load)
                {
                    wait_one_frame_to_load = false;
                    LoadSaveUtilities.continue_loading();
                    return;
                }
                help_window.Update();
                update_savefile_windows();
                update_savefile_selection();
            }
        }

        // savefile_windowsを作成するメゾット
        public void create_savefile_windows()
        {
            savefile_windows = new List<Window_SaveFile>();
            for (int i = 0; i < MAX_SAVEFILES; i++)
            {
                // Window i starts out showing slot i.
                savefile_windows.Add(new Window_SaveFile(i, make_filename(i), i));
            }
            item_max = MAX_SAVEFILES;
        }

        private void create_showfileinfo_windows()
        {
            fileinfo_window = new Window_FileInfo(index,
                savefile_windows[selected_window_index].filename);
        }

        public void dispose_item_windows()
        {
            foreach (var window in savefile_windows)
            { window.Dispose(); }
        }

        public void update_savefile_windows()
        {
            foreach (var window in savefile_windows)
            { window.Update(); }
        }

        public void update_savefile_selection()
        {
            // Once a load is pending, all input is ignored.
            if (wait_one_frame_to_load) { return; }

            update_return_scene();

            if (Globals.Input.click(Command.ACCEPT))
            {
                // ファイルの決定
                determine_savefile();
                return;
            }
            last_index = index;
            last_selected_window_index = selected_window_index;
            if (Globals.Input.click(Command.DOWN))
            { cursor_down(Globals.Input.click(Command.DOWN)); }
            if (Globals.Input.click(Command.UP))
            { cursor_up(Globals.Input.click(Command.UP)); }
            // RIGHT and LEFT move a whole row, two slots, always wrapping. With four slots, index
            // 1 moves to 3 and back.
            if (Globals.Input.click(Command.RIGHT))
            { cursor_down(true); cursor_down(true); }
            if (Globals.Input.click(Command.LEFT))
            { cursor_up(true); cursor_up(true); }

            // 今のindexと変わっている場合savefile_windows[index].selection == true
            if (index != last_index) { updateCallDebugMode(index); refreshFileinfos(); }
        }

        internal void updateCallDebugMode(int index)
        {
            if (sequence == null) return;
            // Records the slot number counted from 1. The comparison below only runs once the list
            // holds as many entries as the sequence.
            sequence.Add(index + 1);
            if (sequence.Count != unlockSequence.Length) return;
            for (var i = 0; i < unlockSequence.Length; i++)
                if (unlockSequence[i] != sequence[i]) return;

            ToggleDevMode();
        }

        internal void ToggleDevMode()
        {
            Constants.developer_mode_enabled = !Constants.developer_mode_enabled;
            if (Globals.game_message == null) Globals.game_message = new Game_Message();
            if (message_window == null)
            {
                message_window = new Window_Message(false, false);
                message_window.z = 200;
            }
            // The message window created above displays this message, and draw shows it on top of
            // the menu.
            Messages_Manager.ShowMessage("Developer mode is now " + (Constants.developer_mode_enabled ? "ENABLED" : "DISABLED"));
            Scene_Base.invalidatePauseMenu();
        }

        private void refreshFileinfos()
        {
            Globals.Sound.play_cursor();
            // Deselects the window selected before the input, highlights the current one, reloads
            // the file info for its slot, and takes its picture as the scene image.
            savefile_windows[last_selected_window_index].selected = false;
            savefile_windows[selected_window_index].selected = true;
            fileinfo_window.initialize(index, savefile_windows[selected_window_index].filename);
            fileinfo_window.Update();
            image = fileinfo_window.pic;
        }

        public void determine_savefile()
        {
            if (saving)
            {
                Globals.Sound.play_save();
                do_save();
            }
            else
            {
                // Loading an empty slot only plays the buzzer and returns early, so the last file
                // index is left unchanged.
                if (savefile_windows[selected_window_index].file_exist)
                {
                    Globals.Sound.play_load();
                    do_load();
                }
                else
                {
                    Globals.Sound.play_buzzer();
                    return;
                }
            }

            // Reached after any save attempt, including a failed one, and after any load of an
            // existing file.
            Globals.game_temp.last_file_index = index;
        }

        public void cursor_down(bool wrap)
        {
            // Without wrap the cursor stops at the last slot; with wrap, 3 goes to 0.
            if (index < item_max - 1 || wrap)
            {
                index = (index + 1) % item_max;
            }
            // Scrolls row by row while the selected slot falls outside the four windows counted
            // from top_row.
            while ((index - top_row * 2 + item_max) % item_max > 3) { row_down(); }
        }

        private void row_down()
        {
            // top_row cycles through MAX_SAVEFILES / 2 rows. With four slots it alternates:
            // (0+1+2)%2 = 1 and (1+1+2)%2 = 0.
            top_row = (top_row + 1 + MAX_SAVEFILES / 2) % (MAX_SAVEFILES / 2);
            // savefile_windowsの内容をtop_rowの変更に合わせて初期化したい
            for (int i = 0; i < savefile_windows.Count; i++)
            {
                // Window i shows slot (top_row * 2 + i) mod 4. With top_row 1 the windows show
                // slots 2, 3, 0 and 1.
                int item_index = (top_row * 2 + i) % MAX_SAVEFILES;
                savefile_windows[i].initialize(item_index, make_filename(item_index), i);
            }
        }

        public void cursor_up(bool wrap)
        {
            if (index > 0 || wrap)
            {
                // Adding item_max keeps the result non-negative, so index 0 with wrap becomes 3.
                index = (index - 1 + item_max) % item_max;
            }
        }

        private void row_up()
        {
            // Mirrors row_down, stepping top_row back by one row with the same wrap.
            top_row = (top_row - 1 + MAX_SAVEFILES / 2) % (MAX_SAVEFILES / 2);
            // savefile_windowsの内容をtop_rowの変更に合わせて初期化したい
            for (int i = 0; i < savefile_windows.Count; i++)
            {
                int item_index = (top_row * 2 + i) % MAX_SAVEFILES;
                savefile_windows[i].initialize(item_index, make_filename(item_index), i);
            }
        }

        public static string make_filename(int file_index)
        {
            if (Globals.IsTrial)
            {
                // Trial builds use separate save names. Slot 0 becomes "TrialSave01//" instead of
                // "Save01//", with the number padded to two digits.
                return string.Format("TrialSave{0:00}//", file_index + 1);
            }
            return string.Format("Save{0:00}//", file_index + 1);
        }

        // saveデータが一つでも存在すればそのうちもっともタイムスタンプが新しいものを表示する。ない場合は0
        public int latest_file_index
        {
            get
            {
                // This getter also overwrites the index field. Slots with no timestamp newer than
                // the default DateTime leave the result at 0. On ties the earlier slot wins,
                // because the comparison is strict.
                index = 0;
                DateTime latest_time = new DateTime();
                for (int i = 0; i < savefile_windows.Count; i++)
                {
                    if (savefile_windows[i].time_stamp > latest_time)
                    {
                        latest_time = savefile_windows[i].time_stamp;
                        index = i;
                    }
                }
                return index;
            }
        }

        public int oldest_or_free_file_index
        {
            get
            {
                index = 0;
                // Starting at DateTime.MaxValue means the first slot older than that is taken, and
                // ties keep the earlier slot. Like latest_file_index, this getter writes the index
                // field.
                DateTime oldest_time = DateTime.MaxValue;
                for (int i = 0; i < savefile_windows.Count; i++)
                {
                    var ts = savefile_windows[i].time_stamp;
                    if (ts < oldest_time)
                    {
                        oldest_time = ts;
                        index = i;
                    }
                }
                return index;
            }
        }

        public string do_save()
        {
            // A slot flagged with a Generic file error refuses the save with a buzzer. Any other
            // state is written.
            if (savefile_windows[selected_window_index].file_error != FileError.Generic)
            {
                // On failure the error is shown in the file-info window and its message returned;
                // on success the scene returns at once.
                var result = try_write_save_data(savefile_windows[selected_window_index].filename);
                if (result != null)
                {
                    fileinfo_window.set_error(result);
                    MyDebug.WriteLine(result);
                    return result.Message;
                }
                returnScene();
            }
            else
            {
                Globals.Sound.play_buzzer();
            }
            return null;
        }

        public string do_load()
        {
            //load
            var result = read_save_data(savefile_windows[selected_window_index].filename);
            if (result != null)
            {
                fileinfo_window.set_error(result);
                MyDebug.WriteLine(result);
                return result.Message;
            }
            // continue_loading is deferred to the next Update, and a 20-frame fade-in is started.
            wait_one_frame_to_load = true;
            Globals.Graphics.fadein(20);
            return null;
        }

        public Exception try_write_save_data(string filename)
        {
            try
            {
                save_data(filename);
                return null;
            }
            catch (Exception e)
            {
                // Unwraps to the innermost exception so that the error shown is the underlying
                // cause.
                while (e.InnerException != null) { e = e.InnerException; }
                return e;
            }
        }

        static void save_data(string dirname)
        {
            LoadSaveUtilities.save(dirname);
        }

        public Exception read_save_data(string filename)
        {
            try
            {
                LoadSaveUtilities.load(filename);
                // In trial builds, the trial switch is forced on after any load.
                if (Globals.IsTrial) { Globals.game_switches.is_trial = true; }
                return null;
            }
            catch (Exception e)
            {
                while (e.InnerException != null) { e = e.InnerException; }
                return e;
            }
        }

        public override void draw()
        {
            base.draw();
            // The message window is only created by the developer-mode toggle, where its z is set
            // to 200.
            if (message_window != null && message_window.visible)
            {
                Globals.SpriteBatchBegin("Scene_File.draw", DrawContext.Menu, Microsoft.Xna.Framework.Graphics.SpriteSortMode.FrontToBack);
                message_window.Draw();
                Globals.SpriteBatch.End();
            }
        }

        protected override void DrawBackTex()
        {
            // When opened from the map, the background texture is not drawn.
            if (from != FromScene.Map) { base.DrawBackTex(); }
            return;
        }

        /// <summary>
        /// Position of the selection among the windows: index 1 with top_row 1 gives (1 - 2 + 4) %
        /// 4 = 3.
        /// </summary>
        public int selected_window_index { get { return (index - top_row * 2 + MAX_SAVEFILES) % MAX_SAVEFILES; } }

        public static bool can_save
        {
            get
            {
                // Saving is refused during battle, when no map scene is on the stack, or while the
                // map's event interpreter is running.
                if (Globals.scene is Scene_Battle) { return false; }
                if (Globals.scene_stack_get_map() == null || Globals.game_map.interpreter.running()) { return false; }
                return true;
            }
        }
    }
}
