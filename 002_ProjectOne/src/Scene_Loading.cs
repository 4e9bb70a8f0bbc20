using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
#if __ANDROID__
using Color=Microsoft.Xna.Framework.Color;
using Rectangle=Microsoft.Xna.Framework.Rectangle;
#else
using System.Drawing;
#endif
using Common;
using RPG;

namespace ProjectOne
{
    class Scene_Loading : Scene_StartupBase
    {
        private static int loading_state = 0;
        public static bool database_loaded = false;
        public static bool _load_thread_finished = false;
        private bool avoid_multithreading = false;
        private bool started = false;

        public Scene_Loading(bool avoid_multithreading)
        {
            this.avoid_multithreading = avoid_multithreading;
        }

        public override void terminate()
        {
            Cache.ReleaseSystem("TitleBW");
            base.terminate();
        }

        public void play_title_music()
        {
            Globals.data_system.title_bgm.play();
            Globals.Sound.stop_BGS();
            Globals.Sound.stop_ME();
        }
        
        public override void start()
        {
            loading_state = 0;
            if (!database_loaded)
            {
                start_load_database();
            }
            
            set_longoperation_status(0f);//Progress at 0%
            
            play_title_music();

            started = true;
            base.start();
        }
        
        public override void Update()
        {
            base.Update();
            if (!started)
            {
                start();
                return;
            }
            update_loading_status();
            if (database_loaded)
            {
                Globals.clear_stack();
                Globals.scene_stack_push(new Scene_Title(false, true));
            }
        }

        private bool loading_complete
		{
			get { return Scene_Loading._load_thread_finished; }
		}
		
		private void update_loading_status()
        {
			if (database_loaded)
			{
				return;
			}
			if (loading_complete)
			{
				database_loaded = true;
			}
		}
		
		private void Simple_Monothreaded_Start()
		{
			if (avoid_multithreading)
			{
		        load_database_thread();
			}
			else
			{
		        Common.ExceptionSupport.HandleExceptions(System.Threading.Tasks.Task.Factory.StartNew(load_database_thread));
			}
		}
		
		public void load_database_thread()
		{
            Globals.data_world_encounters = Cache.Map(445);
			Content_Load_Data(ref Globals.data_actors, "Actors", true);
			Content_Load_Data(ref Globals.data_armors, "Armors", true);
			Content_Load_Data(ref Globals.data_classes, "Classes", true);
			Content_Load_Data(ref Globals.data_enemies, "Enemies", true);
			Content_Load_Data(ref Globals.data_items, "Items", true);
			Content_Load_Data(ref Globals.data_skills, "Skills", true);
            global::RPG.Animations.Init();
			Content_Load_Data(ref Globals.data_weapons, "Weapons", true);
			XNAPostProcessItems();
			loading_state += 1;
			Content_Load_Data(ref Globals.data_troops, "Troops", false);
			Content_Load_Data(ref Globals.data_animations, "Animations", false);
			Content_Load_Data(ref Globals.data_common_events, "CommonEvents", false);
			Content_Load_Data(ref Globals.data_areas, "Areas", false);
			List<global::RPG.Area> sorted_areas = new List<global::RPG.Area>(Globals.data_areas);
			sorted_areas.Sort(Comparers.AreaIdSorter);
			Globals.data_areas = sorted_areas.ToArray();
			XNAParseAreasNames();
			foreach (Troop troop in Globals.data_troops)
			{
				troop.DigestParameters();
			}
			foreach (CommonEvent common_event in Globals.data_common_events)
			{
				foreach (EventCommand eventcommand in common_event.list)
				{
					eventcommand.DigestParameters();
				}
			}
			loading_state += 1;

			Content_Load_Data(ref Globals.data_states, "States", false);
			foreach (global::RPG.Enemy enemy in Globals.data_enemies) {
				if (enemy != null) {
					foreach (string str in enemy.tags) {
						if (!Globals.data_tags.Contains(str))
							Globals.data_tags.Add(str);
					}
				}
			}
            //localize help pages
            ReadHelpPages();
			Globals.item_dictionary =
				Cache.LoadDictionary(Paths.item, Paths.item_en);
			Globals.item_dictionary_en = Cache.LoadDictionary(Paths.item_en);
			Globals.event_dictionary =
				Cache.LoadDictionary(Paths.data, Paths.data_en);
			Globals.quest_dictionary =
				Cache.LoadDictionary(Paths.quests, Paths.quests_en);
			_load_thread_finished = true;
		}

        private static void ReadHelpPages()
        {
            LocalDictionary help_dic = Cache.LoadDictionary(Paths.HelpPages, Paths.HelpPages_en);
            List<string> HelpNames = new List<string>();
            List<string> HelpText = new List<string>();
            List<string> HelpNamesEng = new List<string>();
            foreach (var kvp in help_dic)
            {
                HelpNamesEng.Add(kvp.Key);
                HelpNames.Add(kvp.Value[0]);
                HelpText.Add(string.Join("\n", kvp.Value));
            }
            Vocab.HelpPagesHeaders = HelpNamesEng.ToArray();
            Vocab.HelpPagesNames = HelpNames.ToArray();
            Vocab.HelpPages = HelpText.ToArray();
        }
		
		private static void loc_skill(string[] loc, global::RPG.Skill i)
		{
			if (loc == null || i == null) return;
			if (loc.Length >= 1)
				i.loc_name = loc[0] ?? "name";
			if (loc.Length >= 2)
				i.description = loc[1] ?? "description";
			if (loc.Length >= 3)
				i.message1 = loc[2] ?? "message1";
			if (loc.Length >= 4)
				i.message2 = loc[3] ?? "message2";
		}
		
		public static void localize<T>(LocalDictionary local_dictionary,
			T[] items, string prefix, Func<T, int> id, Action<string[], T> action)
		{
			localize<T>(local_dictionary, items, prefix, id, action, "{0}{1:000}");
		}
		
		public static void localize<T>(LocalDictionary local_dictionary,
			T[] items, string prefix, Func<T, int> id, Action<string[], T> action,
			string keyformat)
		{
			string[] loc;
			foreach(var i in items)
			{
				if (i != null &&
					local_dictionary.TryGetValue(
						string.Format(keyformat, prefix, id(i)), out loc
					))
				{
					if (loc != null)
					{
						try
						{
							action(loc, i);
						}
						catch (Exception) { } //Handle bad formats 
					}
				}
			}
		}
		
		public void start_load_database()
		{
			Simple_Monothreaded_Start();
            Content_Load_Data(ref Globals.data_system, "System");
			//START JUST AFTER SYSTEM LOAD
            Content_Load_Data(ref Globals.data_system.passages, "Passages", false);
            loading_state += 1;
		}

        public static void Content_Load_Data<T>(ref T data, string filename)
            where T : IBinarizable, new()
        {
            data = Globals.Content.Load_Binary<T>("Data", filename);
            loading_state += 1;
        }

        public static void Content_Load_Data<T>(ref T[] data_array, string filename, bool localized)
            where T : IBinarizable, new()
        {
            string folder = localized ? Vocab.data_folder : "Data";
            try
            {
                data_array = Globals.Content.Load_BinaryA<T>(folder, filename);
            }
            catch
            {
				folder = "Data";
                data_array = Globals.Content.Load_BinaryA<T>(folder, filename);
			}
	        loading_state += 1;
        }
		
		private void XNAPostProcessItems()
		{
			Globals.itemNames = new System.Collections.Generic.Dictionary<string, int[]>();
			Globals.itemNamesEng = new System.Collections.Generic.Dictionary<string, int[]>();//Item Name (Lowercase), { 0: ID, 1: Icon }
			foreach (global::RPG.Armor armor in Globals.data_armors)
				add_to_itemNames(armor);
			foreach (global::RPG.Weapon armor in Globals.data_weapons)
				add_to_itemNames(armor);
			foreach (global::RPG.Item armor in Globals.data_items)
				add_to_itemNames(armor);
		}

		private static void add_to_itemNames(global::RPG.BaseItem arm)
		{
			if (arm == null) return;
			if (arm.loc_name != null)
			{
				string lowercase = arm.loc_name.ToLowerInvariant();
				string lowercase_eng = arm.name.ToLowerInvariant();
				int type = arm is global::RPG.Armor ? 2 : arm is global::RPG.Weapon ? 1 : 0;
				if (!Globals.itemNames.ContainsKey(lowercase))
					Globals.itemNames.Add(lowercase, new int[] { type, arm.id, arm.icon_index });
				//This Is For Getting RPGQuests
				if (!Globals.itemNamesEng.ContainsKey(lowercase_eng))
					Globals.itemNamesEng.Add(lowercase_eng, new int[] { type, arm.id, arm.icon_index });
			}
		}
		
		private void XNAParseAreasNames()
		{
			foreach (global::RPG.Area area in Globals.data_areas)
			{
				string[] areaname = area.name.Split('_');
				try {
				    area.expected_level = int.Parse(areaname[0]);
				}
				catch { }
			}
		}

        public void confirm_player_location()
        {
            if (Globals.data_system.start_map_id == 0)
                throw new Exception("Player start location not set.");
        }

        public static void create_game_objects()
        {
            Globals.game_temp        = new Game_Temp();
            Globals.game_message     = new Game_Message();
            Globals.game_system      = new Game_System();
            Globals.game_switches    = new Game_Switches();
            Globals.game_variables   = new Game_Variables();
            Globals.game_self_switches = new Game_SelfSwitches();
            Globals.game_actors      = new Game_Actors();
            Globals.game_party       = new Game_Party();
            Globals.game_troop       = new Game_Troop();
            Globals.game_map         = new Game_Map();
            Globals.game_battle      = new Game_Battle();
            Globals.game_set         = Globals.game_map;
            Globals.game_player      = new Game_Player();
			Globals.game_sidequests = new System.Collections.Generic.List<Game_Sidequest>();
            Globals.game_achieves = new Game_Achievements();
			create_sidequests(
				Cache.LoadDictionary(Paths.Sidequests, Paths.Sidequests_en)
			);
		}

		private static void create_sidequests(LocalDictionary sq_dictionary)
		{
			LocalDictionary en_dict = null;
			foreach (string key in sq_dictionary.Keys)
			{
				Game_Sidequest[] sidequests = Sidequest_Factory.Create(key, sq_dictionary[key]);
				if (sidequests.Length == 0)
				{//Crash Avoid
					en_dict = (en_dict ?? Cache.LoadDictionary(Paths.Sidequests_en));
					if (!en_dict.ContainsKey(key))
					    continue;
					sidequests = Sidequest_Factory.Create(key, en_dict[key]);
					foreach (var sq in sidequests)
					{
						var sentence = new string[] { "" };
						if (sq_dictionary.TryGetValue(key, out sentence) && sentence.Length > 0)
							sq.description_loc = sentence[0];
					}
				}
				//each entry, see if exists, Chain to existing or add
				foreach (var sidequest in sidequests)
				{
					if (sidequest == null) continue;
					//Chain
					foreach (var sq in Globals.game_sidequests)
					{
						if (sq.key == sidequest.key)
						{
							sq.Chain(sidequest);
							break;
						}
					}
					Globals.game_sidequests.Add(sidequest);
				}
			}
		}
    }
}
