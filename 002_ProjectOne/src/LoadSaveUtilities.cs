/*
 * Saves the game into four slot folders and loads it back. The live game state in Globals is
 * written as one binary blob, savegame_mono.bin, with a screenshot beside it. Loading reads that
 * blob, or a set of per-part .bin files when no blob exists, and puts the parts back into Globals.
 * continue_loading must run after a load: it rebuilds the map scene and resumes the music that the
 * load stored in last_bgm and last_bgs. The class also packs and restores numbered backup zips and
 * pushes slot blobs to Globals.ServiceProvider.
 */
using Microsoft.Xna.Framework;
using RPG;
using static RPG.FileTools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
namespace ProjectOne
{
    internal class LoadSaveUtilities
    {
        /// <summary>
        /// Music to resume in continue_loading. It is set by loadDb, load_single_blob and
        /// prepareDataBase, and cleared by destroy.
        /// </summary>
        public static BGM last_bgm;
        public static BGS last_bgs;
        private static byte[] metadata_sp_cloud_data;
        private static long metadata_sp_cloud_time;
        private static int metadata_sp_cloud_completion;
        static internal void destroy()
        {
            last_bgs = null;
            last_bgm = null;
        }
        public static List<string> get_file_names()
        {
            var ret = new List<string>();
            return ret;
        }
        /// <summary>
        /// Returns the four slot folder names, Save01 to Save04, or TrialSave01 to TrialSave04 in a
        /// trial build. The save, clear, backup and cloud methods all iterate this list.
        /// </summary>
        public static List<string> get_folder_names()
        {
            var ret = new List<string>();
            for (int i = 1; i <= 4; i++)
            {
                if (Globals.IsTrial)
                    ret.Add(String.Format("TrialSave0{0}", i));
                else
                    ret.Add(String.Format("Save0{0}", i));
            }
            return ret;
        }
        /// <summary>
        /// Second half of a load. It expects load to have already replaced game_map, game_player
        /// and last_bgm/last_bgs. It re-sets up the current map, may move the player, drops the
        /// cached screen texture and replaces the whole scene stack with a fresh Scene_Map.
        /// </summary>
        public static void continue_loading()
        {
            Globals.game_map.setup(Globals.game_map._map_id);
            fix_player_position();
            if (Globals.screenTex != null)
                MC.Dispose(Globals.screenTex);
            Globals.screenTex = null;
            Globals.clear_stack();
            Globals.scene_stack_push(new Scene_Map());
            Globals.Graphics.fadein(10);
            // Both tracks are faded before the saved ones start, so the music from the previous
            // scene doesn't keep playing over them.
            BGM.fade(1500);
            BGS.fade(1500);
            if (last_bgm != null)
                last_bgm.play();
            if (last_bgs != null)
                last_bgs.play();
        }
        /// <summary>
        /// Reads only the slot header from base.bin. It also records the saved music, which load's
        /// per-part path relies on.
        /// </summary>
        internal static SaveDataBase loadDb(string filename)
        {
            var dbase = Saves.readFromFile<SaveDataBase>(filename + "/base.bin");
            last_bgs = dbase.last_BGS;
            last_bgm = dbase.last_BGM;
            return dbase;
        }
        /// <summary>
        /// Restores Globals from the slot folder. The single blob is preferred; the per-part branch
        /// reads the same objects from separate files in the same order and applies the same
        /// post-processing.
        /// </summary>
        internal static void load(string filename)
        {
            var single_blob = Path.Combine(filename, "savegame_mono.bin");
            if (Saves.FileExists(single_blob))
            {
                using (Stream redstream = Saves.OpenStreamRead(single_blob))
                    load_single_blob(redstream);
            }
            else
            {
                Common.MyDebug.WriteLine("begin_load");
                var dbase = loadDb(filename);// this reads last_BGS and last_BGM
                var game = Saves.readFromFile<SaveDataGame>(filename + "/game.bin");
                Globals.game_system = game.game_system;
                Globals.game_message = game.game_message;
                Globals.game_switches = game.game_switches;
                Globals.game_variables = game.game_variables;
                if (Globals.game_variables.extra_follower == 0) Globals.game_variables.extra_follower = 0;
                Globals.game_self_switches = Saves.readFromFile<Game_SelfSwitches>(filename + "/self_switches.bin");
                Globals.game_actors = Saves.readFromFile<Game_Actors>(filename + "/actors.bin");
                Globals.game_party = Saves.readFromFile<Game_Party>(filename + "/party.bin");
                // Runs only after game_actors has been replaced, so the reset sees the loaded
                // actors rather than the ones from the previous session.
                Globals.game_party.actor_reset_leader_passive();
                Globals.game_map = Saves.readFromFile<Game_Map>(filename + "/map.bin");
                // game_set and game_map point to the same loaded object.
                Globals.game_set = Globals.game_map;
                Globals.game_player = Saves.readFromFile<Game_Player>(filename + "/player.bin");
                Globals.AutolightSettings = Saves.readFromFile<Autolight_Settings>(filename + "/autolight.bin");
                Globals.game_options = Saves.readFromFile<Game_Options>(filename + "/options.bin");
                Globals.game_options.apply();
                // A save made under a different data version_id gets its map set up again from
                // map_id and the camera re-centred on the player.
                if (Globals.game_system.version_id != Globals.data_system.version_id)
                {
                    Globals.game_map.setup(Globals.game_map.map_id);
                    Globals.game_player.center(Globals.game_player.x, Globals.game_player.y);
                }
                // Achievements always start from a new object, and only the saved step counts are
                // copied in. If reading or copying throws, the error is swallowed and the fresh,
                // empty achievements are kept.
                Globals.game_achieves = new Game_Achievements();
                try
                {
                    var ach_dict = Saves.readFromFile<Game_Achievements>(filename + "/achieves.bin");
                    foreach (var a in ach_dict.Values)
                        Globals.game_achieves.SetSteps(a.id, a.steps);
                }
                catch (Exception) { };
                fix_stuff();
                Globals.game_variables.game_version = 3820;
                Common.MyDebug.WriteLine("end_load");
            }
        }
        /// <summary>
        /// Reads a savegame_mono.bin stream in the order save_single_blob wrote it: first the
        /// SaveDataBase header, then SaveDataGameMonolitic. Disposing the BinaryReader also closes
        /// the stream.
        /// </summary>
        internal static void load_single_blob(Stream stream)
        {
            using (BinaryReader br = new BinaryReader(stream))
            {
                Common.MyDebug.WriteLine("begin_load");
                var dbase = br.ReadIBinarizable<SaveDataBase>();
                last_bgs = dbase.last_BGS;
                last_bgm = dbase.last_BGM;
                var game = br.ReadIBinarizable<SaveDataGameMonolitic>();
                Globals.game_system = game.game_system;
                Globals.game_message = game.game_message; 
                Globals.game_switches = game.game_switches; 
                Globals.game_variables = game.game_variables;
                if (Globals.game_variables.extra_follower == 0) Globals.game_variables.extra_follower = 0;
                Globals.game_self_switches = game.game_selfswitches;
                Globals.game_actors = game.game_actors;
                Globals.game_party = game.game_party;
                Globals.game_party.actor_reset_leader_passive();
                Globals.game_map = game.game_map;
                Globals.game_set = game.game_map;
                Globals.game_player = game.game_player;
                Globals.AutolightSettings = game.AutolightSettings;
                Globals.game_options = game.game_options;
                Globals.game_options.apply();
                if (Globals.game_system.version_id != Globals.data_system.version_id)
                {
                    Globals.game_map.setup(Globals.game_map.map_id);
                    Globals.game_player.center(Globals.game_player.x, Globals.game_player.y);
                }
                Globals.game_achieves = new Game_Achievements();
                try
                {
                    var ach_dict = game.game_achieves;
                    foreach (var a in ach_dict.Values)
                        Globals.game_achieves.SetSteps(a.id, a.steps);
                }
                catch (Exception) { }
                fix_stuff();
                Globals.game_variables.game_version = 3820;
                Common.MyDebug.WriteLine("end_load");
            }
        }
        /// <summary>
        /// Builds the slot header that a slot list can show without loading the full game. It has
        /// side effects on live state: save_count goes up by one, version_id is stamped with the
        /// current data version, and last_bgm/last_bgs take the currently playing tracks.
        /// </summary>
        static SaveDataBase prepareDataBase()
        {
            List <string> names = new List <string>();
            List<int> indxs = new List<int>();
            List<int> lvls = new List<int>();
            foreach (var a in Globals.game_party.members())
            {
                names.Add(a.character_name);
                indxs.Add(a.character_index);
                lvls.Add(a.level);
            }
            Globals.game_system.save_count++;
            Globals.game_system.version_id = Globals.data_system.version_id;
            last_bgm = Globals.Sound.LastBGM;
            last_bgs = Globals.Sound.LastBGS;
            var database = new SaveDataBase()
            {
                names = names,
                indxs = indxs,
                lvls = lvls,
                ticks = Common.Time.getSystemTicks(),
                last_BGM = last_bgm,
                last_BGS = last_bgs,
                timeplayed = Globals.game_party.stats.total_time(),
                episode = Math.Min(Math.Max(Globals.game_variables.episode_number, 1), Globals.max_episode)
            };
            return database;
        }
        /// <summary>
        /// Serialises the header and then the whole game state into one byte array. The order here
        /// must match the reads in load_single_blob.
        /// </summary>
        public static byte[] save_single_blob()
        {
            var database = prepareDataBase();
            var gameData = new SaveDataGameMonolitic()
            {
                game_message = Globals.game_message,
                game_switches = Globals.game_switches,
                game_system = Globals.game_system,
                game_variables = Globals.game_variables,
                game_selfswitches = Globals.game_self_switches,
                game_map = Globals.game_map,
                game_actors = Globals.game_actors,
                game_party = Globals.game_party,
                game_player = Globals.game_player,
                AutolightSettings = Globals.AutolightSettings,
                game_options = Globals.game_options,
                game_achieves = Globals.game_achieves
            };
            // 512 KiB is only the starting capacity; the MemoryStream grows if the save is larger.
            using (MemoryStream ms = new MemoryStream(512 * 1024))
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    database.binary_write(bw);
                    gameData.binary_write(bw);
                    ms.Position = 0;
                    return ms.ToArray();
                }
        }
        /// <summary>
        /// Writes the blob locally and hands the same bytes to the service provider. All work
        /// happens between BeginStorageAccess and EndStorageAccess.
        /// </summary>
        public static void save(string dirname)
        {
            Saves.BeginStorageAccess(StorageAccessRequest.Write, true);
            var curerntSaveContent = save_single_blob();
            Saves.writeToFile(Path.Combine(dirname, "savegame_mono.bin"), curerntSaveContent);
            // The commit is not awaited, so save returns before it finishes. The continuation runs
            // only when the task faults and just logs the exception.
            Globals.ServiceProvider.CommitDataToSave(dirname, curerntSaveContent, Globals.game_party.stats.total_time() * 1000, 0).ContinueWith
                (t => Console.WriteLine(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            if (Globals.screenTex != null)
                XnaExtensions.SavePng(Saves, Path.Combine(dirname, "pic"), Globals.screenTex, 4);
            Common.MyDebug.WriteLine("Flagging backup request");
            Saves.EndStorageAccess(StorageAccessRequest.Write, true);
        }
        /// <summary>
        /// Post-load adjustments applied by both load paths: actors 1 to 4 rebuild their experience
        /// lists, and the party's onepedia and quest data are reset and fixed.
        /// </summary>
        static void fix_stuff()
        {
            Globals.game_switches.is_free = true;
            for (int i = 1; i < 5; i++)
                Globals.game_actors[i].make_exp_list();
            Globals.game_party.reset_onepedia();
            Globals.game_party.fix_quests();
        }
        /// <summary>
        /// Runs only while game_version is below 1. If several events are named SAFEPLACE, the last
        /// one iterated wins, and nothing happens when none exists.
        /// </summary>
        static void fix_player_position()
        {
            // Older savegame versions: reposition the player at a SAFEPLACE event.
            if (Globals.game_variables.game_version < 1)
            if (Globals.game_map.events != null)
            {
                var events = new Game_Event[Globals.game_map.events.Count];
                Globals.game_map.events.Values.CopyTo(events, 0);
                int X = -1, Y = -1;
                foreach (var E in events)
                {
                    if (E.eve.name == "SAFEPLACE")
                    {
                        X = E.x;
                        Y = E.y;
                    }
                }
                if (X >= 0 && Y >= 0)
                    Globals.game_player.reserve_transfer(Globals.game_map.map_id, X, Y, Globals.game_player.direction);
            }
            
        }
        /// <summary>
        /// Deletes every current slot before extracting, so the slots end up holding only what the
        /// zip contains.
        /// </summary>
        internal static void restore_backup_file(string filename)
        {
            clear_saves();
            ZipSaves.extractFile(filename);
        }
        /// <summary>
        /// Commits each slot's savegame_mono.bin one after another, awaiting each commit. Missing
        /// files and null reads are skipped. The method returns true whenever it completes without
        /// throwing.
        /// </summary>
        static internal async Task<bool> send_updated_files_to_cloud()
        {
            // get_file_names returns an empty list, so this loop makes no calls.
            foreach (var f in get_file_names())
            {
                if (Saves.FileExists(f))
                {
                    var bytes = Saves.getBytes(f);
                    if (bytes != null)
                        await Globals.ServiceProvider.CommitDataToSave(f, bytes, 0, 0);
                }
            }
            foreach (var f in get_folder_names())
            {
                var single_blob = Path.Combine(f, "savegame_mono.bin");
                if (Saves.FileExists(single_blob))
                {
                    var bytes = Saves.getBytes(single_blob);
                    if (bytes != null)
                        await Globals.ServiceProvider.CommitDataToSave(f, bytes, 0, 0);
                }
            }
            return true;
        }
        /// <summary>
        /// Each delete has its own try, so a failure on one entry doesn't stop the rest from being
        /// deleted.
        /// </summary>
        static internal void clear_saves()
        {
            foreach (var f in get_file_names())
                try
                {
                    Saves.DeleteFile(f);
                }
                catch { }
            foreach (var f in get_folder_names())
                try
                {
                    Saves.DeleteDirectory(f);
                }
                catch { }
        }
        /// <summary>
        /// Not anchored, so it matches backup_N.zip anywhere inside a file name.
        /// </summary>
        static internal System.Text.RegularExpressions.Regex backup_reg = new System.Text.RegularExpressions.Regex(@"backup_(\d+)\.zip");
        /// <summary>
        /// Returns the highest N among backup_N.zip files, or -1 when there are none. For example,
        /// backup_3.zip and backup_7.zip give 7.
        /// </summary>
        static internal int get_last_backup_id()
        {
            var files = Saves.GetFiles(".", "*.zip");
            int ret = -1;
            foreach (var f in files)
            {
                var m = backup_reg.Match(f);
                int i = -1;
                if (m.Success)
                    if (int.TryParse(m.Groups[1].Value, out i))
                        ret =Math.Max(ret, i);
            }
            return ret;
        }
        /// <summary>
        /// Each matching zip adds its size divided by 1000 with integer division, so a 1500-byte
        /// file adds 1 and a 999-byte file adds 0.
        /// </summary>
        static internal long get_backup_size()
        {
            var files = Saves.GetFiles(".", "*.zip");
            long ret = 0;
            foreach (var f in files)
            {
                var m = backup_reg.Match(f);
                if (m.Success)
                    ret += Saves.GetFileSize(f) / 1000;
            }
            return ret;
        }
        /// <summary>
        /// Names the new zip one above the current highest id. With no backups it becomes
        /// backup_0.zip; after backup_7.zip it becomes backup_8.zip.
        /// </summary>
        static internal string backup_saves_extra()
        {
            var file = string.Format("backup_{0}.zip", get_last_backup_id() + 1);
            ZipSaves.packFolders(file, get_folder_names().Concat( get_file_names()), true);
            return file;
        }
        /// <summary>
        /// Rescans after every delete and always removes the current highest id. For example, with
        /// ids 0, 2 and 5 it deletes 5, then 2, then 0, and stops when get_last_backup_id returns
        /// -1.
        /// </summary>
        static internal void delete_backups()
        {
            var Lid = get_last_backup_id();
            while (Lid >= 0)
            {
                Saves.DeleteFile(string.Format("backup_{0}.zip", Lid));
                Lid = get_last_backup_id();
            }
        }

        /// <summary>
        /// Runs the copy on a pool task; the returned task and its result are not observed.
        /// </summary>
        internal static void Start_Copy_Files_From_External_Folder()
        {
            Task.Factory.StartNew(Copy_Files_From_External_Folder_Async);
        }

        /// <summary>
        /// Keeps a CodeClose "In progress" message on screen. If file access is not yet permitted,
        /// it starts the permission request and blocks, polling every 100 ms until the request
        /// ends.
        /// </summary>
        static internal async Task<bool> Copy_Files_From_External_Folder_Async()
        {
            Messages_Manager.ShowMessage("In progress", 1, Messages_Manager.CloseMode.CodeClose);
            var activity = Microsoft.Xna.Framework.Game.Activity as Activity1;
            if (!Constants.FileAccessPermitted)
            {
                activity.StartEnforcePermissions();
                while (activity.isRequestingPermissions) System.Threading.Thread.Sleep(100);
            }
            // Checked again after the request. On denial the progress message is closed, an error
            // is shown and an explanation is queued behind it.
            if (!Constants.FileAccessPermitted)
            {
                Messages_Manager.TerminateMessage();
                Messages_Manager.ShowErrorMessage("Error: Permissions denied.");
                Messages_Manager.EnqueueMessage("To copy the data from external storage, the app needs the Storage permission. You can enable the Storage Permission manually from the Application Settings under Permissions.", 1, Messages_Manager.CloseMode.UserClose);
                return false;
            }
            // Each existing slot blob is committed before Scene_Pre_Loading performs the copy and
            // its result text replaces the progress message.
            foreach (var f in get_folder_names())
            {
                var single_blob = Path.Combine(f, "savegame_mono.bin");
                if (Saves.FileExists(single_blob))
                {
                    var bytes = Saves.getBytes(single_blob);
                    if (bytes != null)
                        await Globals.ServiceProvider.CommitDataToSave(f, bytes, 0, 0);
                }
            }
            Messages_Manager.ShowMessage(Scene_Pre_Loading.Copy_Files_From_External_Folder(true), 1, Messages_Manager.CloseMode.UserClose);
            return true;
        }
    }
}
