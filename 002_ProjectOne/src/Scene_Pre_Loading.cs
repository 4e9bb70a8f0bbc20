using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Common;
using RPG;

namespace ProjectOne
{
    /// <summary>
    /// First scene Game1 pushes once the device is ready. It finishes the content the engine
    /// leaves for later (sound, fonts, number fonts, system textures, texts, map names), asks for
    /// a language on the first run, offers to copy the saves of the free edition when that is
    /// installed and nothing is saved yet, then restarts into Scene_Loading.
    /// </summary>
    class Scene_Pre_Loading : Scene_StartupBase
    {
        int step;
        static volatile bool copying;

        public Scene_Pre_Loading()
        {
            // Phase 1 also loads the font and the initial textures (number fonts, windowskin).
            if (!Globals.content_loaded)
                Globals.LoadContentSoft(1, null);
            Vocab.Load(false);
            try
            {
                Scene_Loading.Content_Load_Data(ref Globals.data_mapinfo, "MapInfos", true);
            }
            catch (Exception e)
            {
                // Map names only label quests and crash reports; the game runs without them.
                MyDebug.WriteLine(e);
            }
        }

        public override void Update()
        {
            base.Update();
            // Each step waits until every message (and the copy it may start) is over.
            if (copying || Globals.game_message.busy || Globals.game_message.visible || Messages_Manager.messageQueueSize > 0)
                return;
            switch (step++)
            {
                case 0:
                    // favored_language 0 means no language was ever chosen.
                    if (Preferences.instance.favored_language == 0)
                        Globals.scene_stack_push(new Scene_Language(true));
                    break;
                case 1:
                    if (Constants.has_dd1free_installed && !Scene_Title.has_saves)
                        offer_copy_from_free_version();
                    break;
                default:
                    ApplicationUtilities.restart_game(true);
                    break;
            }
        }

        void offer_copy_from_free_version()
        {
            var text = new List<string> { Vocab.copy_files_from_free_version, Vocab.permissions_for_copy, Vocab.permissions_for_copy_delete };
            Messages_Manager.EnqueueMessage(text, 0, Messages_Manager.CloseMode.UserClose, new[] { Vocab.Yes ?? "Yes", Vocab.No ?? "No" }, choice =>
            {
                if (choice != 0) return;
                copying = true;
                Task.Run(async () =>
                {
                    try
                    {
                        // Once the saves are copied the player is asked to remove the free edition.
                        if (await LoadSaveUtilities.Copy_Files_From_External_Folder_Async())
                            (Microsoft.Xna.Framework.Game.Activity as Activity1).Uninstall(Activity1.free_game_package_name);
                    }
                    catch (Exception e) { MyDebug.WriteLine(e); }
                    finally { copying = false; }
                });
            });
        }

        /// <summary>
        /// Copies the saves kept in the legacy external folder (/sdcard/Data/&lt;game&gt;/Saves, shared
        /// with older and free installations) into the game's save folder. An existing save is
        /// replaced only when overwrite is set or the external copy is newer. Returns the text shown
        /// to the player.
        /// </summary>
        internal static string Copy_Files_From_External_Folder(bool overwrite)
        {
            string external = Path.Combine(Path.GetDirectoryName(SystemPaths.CacheFolder(Game1.gameFolderName, false)), "Saves");
            int copied = 0;
            if (Directory.Exists(external) && Path.GetFullPath(external) != FileTools.Saves.getWinPath("."))
            {
                var source = new FileManager_StorageFolder(external, false);
                foreach (var file in source.GetAllFiles())
                {
                    try
                    {
                        if (!overwrite && FileTools.Saves.FileExists(file) && FileTools.Saves.GetLastWriteTime(file) >= source.GetLastWriteTime(file))
                            continue;
                        using (var from = source.OpenStreamRead(file))
                        using (var to = FileTools.Saves.OpenStreamWrite(file))
                            from.MyCopyTo(to);
                        copied++;
                    }
                    catch (Exception e)
                    {
                        // A file that fails stays behind; the others are still copied.
                        MyDebug.WriteLine(e);
                    }
                }
            }
            return string.Format("{0}: {1} ({2})", Vocab.copy_files_to_internal_folder, copied > 0 ? Vocab.completed : Vocab.no_saved_games_found_to_upload, copied);
        }
    }
}
