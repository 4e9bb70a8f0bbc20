/*
 * Holds the game's user-visible text as static fields. Some fields start with English defaults and
 * the rest stay null until a per-language dictionary fills them. Load builds a path from lang,
 * passes the loaded dictionary to set_dictionary, which copies single values and string arrays
 * into the fields and then calls ReadDoom_Specific for the remaining keys and the derived tables.
 * After loading, callers read the fields directly or use helpers that pick text by numeric code,
 * by the player's preferred input device, or by a language suffix on asset names. lang must be set
 * before Load, localize or Font_Suffix is used.
 */
using System;
using System.Collections.Generic;
using RPG;
using Common;
using Microsoft.Xna.Framework;


namespace ProjectOne
{
    /// <summary>
    /// Static, so one set of strings serves the whole process. Switching language means setting
    /// lang and calling Load(true). That overwrites only the fields whose keys the new dictionary
    /// holds; any other field keeps the value from the previous language or its initializer.
    /// </summary>
    static class Vocab
    {
        // Single entities
        public static bool reload_on_update;
        /// <summary>
        /// English default that stays unless the dictionary has a non-empty "language_abbrev"
        /// entry. Load builds its path from lang, not from this field.
        /// </summary>
        public static string language_abbrev = "ENG";
        /// <summary>
        /// set_dictionary has no key for this field, so it keeps its initializer unless other code
        /// assigns it.
        /// </summary>
        public static string game_service = "Google";

        // Achievements
        public static string achi_word = "Achievement";
        /// <summary>
        /// Carries one {0} placeholder for the achievement name. string.Format(achi_earned_descr,
        /// "X") yields "Great job!  You earned an achievement: X". The dictionary key of the same
        /// name replaces it.
        /// </summary>
        public static string achi_earned_descr = "Great job!  You earned an achievement: {0}";
        public static string achi_earned = "Achievement Earned";
        /// <summary>
        /// achi_locked and achi_perc have no initializer, so they stay null until the dictionary
        /// supplies their keys.
        /// </summary>
        public static string achi_locked;
        public static string achi_perc;
        public static string push_new_message_received = "News from Doom and Destiny!";

        /// <summary>
        /// login_format and logout_format have no dictionary key here. string.Format(login_format,
        /// "Name") gives "Name Login".
        /// </summary>
        public static string login_format = "{0} Login";
        public static string logout_format = "{0} Logout";
        public static string show_achievements = "Show Achievements";
        public static string sync_achievements = "Sync Achievements";
        /// <summary>
        /// Takes two arguments. string.Format(sync_status_format, 3, 10) gives "Synchronizing
        /// 3/10". No dictionary key replaces it.
        /// </summary>
        public static string sync_status_format = "Synchronizing {0}/{1}";

        // Common
        public static string[] achi = new string[0];
        public static string[] achi_descr = new string[0];
        /// <summary>
        /// Loaded first in set_dictionary under the "data_folder" key. Load itself uses the literal
        /// "Data/" prefix, so changing this value does not change where the vocabulary file is read
        /// from.
        /// </summary>
        public static string data_folder = "Data";

        // Advertisement
        public static string adv_buy_now = "Shop";
        public static string adv_maybe_later = "No thanks";
        public static string adv_more_info = "I'd like to know more...";

        // Scene Ad
        public static string scene_adv_buy = "BUY NOW";
        public static string scene_adv_download = "DOWNLOAD";
        public static string scene_adv_regret = "OR REGRET IT FOREVER!";
        public static string scene_adv_try = "TRY FOR FREE!";
        public static string scene_adv_skip = "Skip Ad";
        public static string scene_adv_buy_D1_l1 = "NO MORE ADS!";
        public static string scene_adv_buy_D1_l2 = "20 hours of comedy adventure";
        public static string scene_adv_buy_D1_l3 = "15 extra hours of side-quests";
        public static string scene_adv_buy_D1_l4 = "100 levels nerdy customization";
        public static string scene_adv_buy_D1_l5 = "300 preposterous enemies";
        public static string scene_adv_buy_D1_l6 = "One epic Flying Spaghetti Monster!";
        public static string scene_adv_try_D2_l1 = "HAVING FUN WITH";
        public static string scene_adv_try_D2_l2 = "?";
        public static string scene_adv_try_D2_l3 = "YOU SHOULD TRY";
        public static string scene_adv_ns = "CHOOSE";
        public static string scene_adv_ns_l2 = "CUSTOMIZE";
        public static string scene_adv_ns_l3 = "SURVIVE";

        // Permissions
        public static string permissions_required = "The game needs access to the Files permission to correctly work at the moment. You can add theese permissions in the App Settings, under the permissions tab.";
        public static string permissions_for_copy = "We have detected a previous installation of Do&De.To copy the saved games we will need access to external files.";
        public static string permissions_for_copy_delete = "You will then be prompted to delete the Free version.";

        // Backups
        public static string download_saves_warning = "WARNING: This will overwrite all local data";
        public static string create_backup = "Create Backup";
        public static string recover_backup = "Recover Backup";
        public static string clear_backups = "Clear All Backups {0} kB";
        public static string backup_success = "Backup Success";
        public static string delete_backups_success = "Cleared all backups";
        public static string recover_backup_success = "Recover Backup Success";
        internal static string copy_files_to_internal_folder = "Copy files to internal folder";
        internal static string copy_files_from_free_version = "Copy files from free version";


        /// <summary>
        /// A const is fixed when compiled, so Load can never replace it.
        /// </summary>
        public const string opInProgress = "...";

        // Stats
        public static string atk;
        public static string def;
        public static string spi;
        public static string agi;
        public static string xp_plus;
        public static string bon;
        public static string res;
        public static string cri;
        public static string ini;
        public static string eva;

        public static string mdmg;

        // Single help pages
        public static string[] HelpPagesCompiled;

        public static string ShopCancel;
        public static string ExpTotal;
        public static string ExpNext;
        public static string SaveMessage;
        public static string LoadMessage;
        public static string File;

        public static string Emerge;
        public static string Preemptive;
        public static string Surprise;
        public static string EscapeStart;

        public static string PartyName;
        public static string EscapeFailure;
        public static string Victory;
        public static string Defeat;
        public static string LevelUp;

        public static string DoAttack;
        public static string DoGuard;
        public static string DoEscape;
        public static string DoWait;
        public static string UseItem;

        public static string CriticalToEnemy;
        public static string CriticalToActor;
        public static string ActorDamage;
        public static string ActorRecovery;
        public static string ActorEvasion;
        public static string ActorNoDamage;
        public static string ActorLoss;
        public static string ActorDrain;
        public static string ActorNoHit;

        public static string EnemyRecovery;
        public static string EnemyDamage;
        public static string EnemyNoDamage;
        public static string EnemyLoss;
        public static string EnemyDrain;
        public static string EnemyNoHit;
        public static string EnemyEvasion;

        public static string ActionFailure;

        public static string completion;
        public static string powers;
        public static string options;
        public static string op_help;
        public static string op_skills;
        public static string op_enemies;
        public static string op_weapons;
        public static string op_armors;
        public static string op_items;
        public static string op_states;


        public static string[] HelpPagesNames;
        public static string[] HelpPages;
        public static string[] HelpPagesHeaders;
        /// <summary>
        /// Unlike most fields it has a default, so a dictionary without "help" leaves "Help" in
        /// place.
        /// </summary>
        public static string help = "Help";

        public static string onepedia;
        public static string easy;
        public static string normal;
        public static string hard;

        public static string inventory;
        public static string op_main_quests;
        public static string op_side_quests;
        public static string op_completed_quests;
        public static string questlog;
        public static string credits;
        public static string tokens;
        public static string StatusChange;
        public static string Ko;

        // STATS
        public static string initiative_roll;
        public static string level;
        public static string level_a;
        public static string hp;
        public static string hp_a;
        public static string mp;
        public static string mp_a;
        public static string dmg;
        public static string cp_a;
        public static string cp;

        // ARMORS
        public static string weapon;
        public static string armor1;
        public static string armor2;
        public static string armor3;
        public static string armor4;

        // OPTIONS
        public static string weapon1;
        public static string weapon2;
        public static string attack;
        public static string item;
        public static string skill;
        public static string guard;
        public static string equip;
        public static string status;
        public static string fight;
        public static string escape;
        public static string save;
        public static string game_end;
        public static string shutdown;
        public static string to_title;
        public static string resume;
        public static string new_game;
        public static string cancel;
        public static string gold;

        // QUESTS
        public static string quest_defeat;
        public static string quest_recover;
        public static string quest_discover;

        // CONDITIONS
        public static string continue_;
        public static string save_game;

        //ITEMS
        public static string[] Scopes;
        public static string state_no_more;
        public static string state_has_still;
        public static string item_found;
        public static string damages;
        public static string heals;
        public static string removes;
        public static string skills;
        public static string drops;
        public static string Causes;

        /// <summary>
        /// Rebuilt as a new dictionary on every load, so entries from a previously loaded language
        /// do not survive. Its keys are fixed English tags, and its values are localized.
        /// </summary>
        public static Dictionary<string, string> tagdic;
        /// <summary>
        /// Private and filled from the "elements" entry in ReadDoom_Specific.
        /// </summary>
        static string[] elements;
        public static string some_gold_found;
        public static string gold_owned;
        public static string created;
        public static string secrets;


        public static string stat_damage;
        public static string NotSet;
        public static string None;
        public static string AbsorbEffect;

        public static string ShopBuy;
        public static string ShopSell;

        public static string Possession;
        public static string ObtainExp;
        public static string ObtainGold;
        public static string ObtainItem;
        public static string ObtainSkill;

        public static string leader;
        public static string tactics;
        public static string stats;

        //VICTORY
        public static string[] VictoryItems;
        public static string[] VictoryExperience;
        public static string[] VictoryLevel;
        public static string[] VictoryQuests;


        public static string stats_total;
        public static string stats_episode;
        public static string stats_level;
        public static string cast;
        public static string quest_overall;

        public static string help_to_use_an_item;
        public static string help_to_equip_a_weapon;
        public static string help_to_equip_gear;
        public static string help_to_use_a_healing;
        public static string help_to_equip_a_power;
        public static string help_to_equip_utility;
        public static string help_to_equip_ring;
        public static string help_to_equip_armor;
        public static string help_to_equip_accessory;
        public static string help_key_items;
        public static string help_formation;
        public static string help_formation_bis;

        //INVENTORY
        public static string[] inventory_categories;
        public static string always_active;
        public static string to_equip;
        public static string usable_on;
        public static string default_costs;
        public static string nondefault_costs;
        public static string specials;
        public static string variance;
        public static string element;
        public static string effect;
        public static string stun_res;
        public static string state_resistances;
        public static string elemental_resistances;
        public static string GuardsFrom;
        public static string AfterBattles;
        public static string Consumable;
        public static string XPercentYFixedDamage;
        public static string XPercentYFixedHealing;
        public static string OrReceivesDamage;
        public static string CancelsAfterXTurnsYProb;
        public static string CancelsEveryTurnXProb;
        public static string CancelsAfterXTurns;
        public static string LastsUntilRemoved;
        public static string restriction;
        public static string ImmunityTo;
        public static string PriceIsX;
        public static string BaseDmg;
        public static string BaseHeal;
        public static string ItemVariance;
        public static string AttackForce;
        public static string SpiritForce;
        public static string XRecoveredY;

        //CONDITIONS
        public static string[] stat_names_single;
        public static string[] stat_names_team;


        #region "OPTIONS"       
        /// <summary>
        /// Null at start, so safeSetStringArray adopts the dictionary's array as it is.
        /// set_dictionary then writes index 10, so the loaded array needs at least 11 entries.
        /// </summary>
        public static string[] options_names;
        /// <summary>
        /// Two slots: [0] is the option label copied into options_names[10], and [1] is the help
        /// line copied into options_helps[10]. The dictionary can replace either slot, and a
        /// shorter entry leaves the other slot English.
        /// </summary>
        public static string[] options_analog_XBOX = new string[] { "Analog sensibility", "LEFT/RIGHT to set the analog sensibility" };
        /// <summary>
        /// Null at start, like options_names. ReadDoom_Specific adopts the dictionary array and
        /// then overwrites index 10.
        /// </summary>
        public static string[] options_helps;
        #endregion



        public static string @false;
        public static string @true;

        //Dynamic named texts       
        public static string start_message;        
        //KEYS
        public static string to_unequip;

        //SKILLS
        public static string skills_equipped;       
        public static string no_item_found;
        public static string some_item_found;       
        public static string victory_next;
        public static string victory_exp;
        public static string victory_ko;
        public static string levelup_points;

        //SHOP
        public static string ShopConfirm;
        public static string ShopFor;


        public static string Yes;
        public static string No;


        #region "InputString"
        /// <summary>
        /// Fragments that the press_ properties join with button names. _Press/_press and
        /// _Right_TAP/_right_TAP are separate keys, so a language can give different capitalisation
        /// for each use.
        /// </summary>
        public static string _press;
        public static string _Right_TAP;
        public static string _Press;
        public static string _right_TAP;
        public static string _Hold;
        public static string _Use_Left_Analog;
        public static string _Use_Arrow_Keys;
        public static string _Drag_left;
        public static string _Shift;
        public static string _Drag_right_right;
        #endregion
        public static string privacy;
        public static string privacy_title;
        /// <summary>
        /// Loaded from "dateFormat" like the privacy strings. Null until the dictionary supplies
        /// it.
        /// </summary>
        public static string dateFormat;

        public static string import_saved_games;
        public static string export_saved_games;
        public static string extra;
        public static string save_and_continue;
        public static string restore_defaults;
        public static string press_a_button_to_assign_to;
        public static string key_configuration;
        /// <summary>
        /// Filled from a key spelled "could_file_management", not from one matching this field's
        /// name.
        /// </summary>
        public static string cloud_file_management;
        public static string performances;
        public static string advanced_settings;

        public static string downloading_saves_to_device;
        public static string uploading_saves;
        public static string cloud_error;
        public static string downloading;
        public static string uploading;
        public static string cleaning_up;
        public static string extracting_files;
        public static string cloud_completed;
        public static string compressing;
        public static string no_saved_games_found_to_upload;

        public static string press_a_key_to_assign_to;
        public static string gamepad;
        public static string keyboard;
       
        // Skydrive messages
        public static string skydrive_not_reachable;
        public static string save_to_cloud;
        public static string save_to_device;
        public static string login_to_;
        public static string create_cloud_account;
        public static string unable_to_connect_to_account;
        public static string login_timeout;
        public static string logging_in;
        public static string completed;

        public static string story;
        public static string side_quests;
        public static string guard_duration;

 

        // Values that may have to be filled at runtime.
        public static string apply = "Apply";

        /// <summary>
        /// occasions, stateRestrictions, elementRanks and stateRanks come directly from dictionary
        /// entries. armorKinds is built from single values at the end of ReadDoom_Specific. The
        /// *ToString helpers below index these arrays.
        /// </summary>
        public static string[] occasions;
        public static string[] armorKinds;
        public static string[] stateRestrictions;
        public static string[] elementRanks;
        public static string[] stateRanks;

        public static string language = "Language";
        /// <summary>
        /// language, silent_mode and notifications have dictionary keys. lock_refresh_rate has none
        /// here and keeps its English text.
        /// </summary>
        public static string silent_mode = "Mute :";
        public static string lock_refresh_rate = "Lock Refresh Rate :";
        public static string notifications = "Notifications";

        /// <summary>
        /// A plain wrapper over _lang with no validation. It drives the Load path, localize and
        /// Font_Suffix. Setting it does not reload anything; call Load(true) for that.
        /// </summary>
        public static string lang
        {
            get { return _lang; }
            set { _lang = value; }
        }


        /// <summary>
        /// For lang "JP" this gives "_jp". It calls ToLowerInvariant on lang, so lang must be
        /// non-null before it is read.
        /// </summary>
        static string localization_substring { get { return "_" + lang.ToLowerInvariant(); } } //E.G. "_jp"
        
              
        /// <summary>
        /// Only names ending in "_eng" are rewritten; any other name is returned unchanged. Replace
        /// swaps every "_eng" in the name, not only the ending. With lang "cn", "title_eng" becomes
        /// "title_cn". With lang "ENG", the result equals the input.
        /// </summary>
        internal static string localize(string picture_name)
        {
            if (picture_name.EndsWith("_eng"))
            {
                return picture_name.Replace("_eng", localization_substring);
            }
            return picture_name;
        }


        /// <summary>
        /// Copies the loaded entries into the fields, then calls ReadDoom_Specific. Order matters:
        /// options_analog_XBOX must be loaded before options_names[10] is overwritten, and
        /// ReadDoom_Specific runs last because it reads options_analog_XBOX and builds armorKinds
        /// from values it has just loaded. An exception here leaves the fields already assigned
        /// with their new values.
        /// </summary>
        internal static void set_dictionary(LocalDictionary _vocab_dictionary)
        {
            MyDebug.WriteLine("+++ Loading Global Vocab");

            // Must be set
            safeSetFirstValue(_vocab_dictionary, "data_folder", ref data_folder);
            safeSetFirstValue(_vocab_dictionary, "language_abbrev", ref language_abbrev);
            safeSetFirstValue(_vocab_dictionary, "item_found", ref item_found);
            safeSetFirstValue(_vocab_dictionary, "damages", ref damages);
            safeSetFirstValue(_vocab_dictionary, "heals", ref heals);
            safeSetFirstValue(_vocab_dictionary, "removes", ref removes);
            safeSetFirstValue(_vocab_dictionary, "skills", ref skills);
            safeSetFirstValue(_vocab_dictionary, "drops", ref drops);
            safeSetFirstValue(_vocab_dictionary, "Causes", ref Causes);
            safeSetFirstValue(_vocab_dictionary, "quest_defeat", ref quest_defeat);
            safeSetFirstValue(_vocab_dictionary, "quest_recover", ref quest_recover);
            safeSetFirstValue(_vocab_dictionary, "quest_discover", ref quest_discover);

            safeSetFirstValue(_vocab_dictionary, "ShopCancel", ref ShopCancel);
            safeSetFirstValue(_vocab_dictionary, "ExpTotal", ref ExpTotal);
            safeSetFirstValue(_vocab_dictionary, "ExpNext", ref ExpNext);
            safeSetFirstValue(_vocab_dictionary, "SaveMessage", ref SaveMessage);
            safeSetFirstValue(_vocab_dictionary, "LoadMessage", ref LoadMessage);
            safeSetFirstValue(_vocab_dictionary, "File", ref File);

            safeSetFirstValue(_vocab_dictionary, "PartyName", ref PartyName);
            safeSetFirstValue(_vocab_dictionary, "EscapeFailure", ref EscapeFailure);
            safeSetFirstValue(_vocab_dictionary, "Victory", ref Victory);
            safeSetFirstValue(_vocab_dictionary, "Defeat", ref Defeat);
            safeSetFirstValue(_vocab_dictionary, "LevelUp", ref LevelUp);

            safeSetFirstValue(_vocab_dictionary, "DoAttack", ref DoAttack);
            safeSetFirstValue(_vocab_dictionary, "UseItem", ref UseItem);


            safeSetFirstValue(_vocab_dictionary, "EnemyRecovery", ref EnemyRecovery);
            safeSetFirstValue(_vocab_dictionary, "EnemyDamage", ref EnemyDamage);
            safeSetFirstValue(_vocab_dictionary, "EnemyNoDamage", ref EnemyNoDamage);


            safeSetFirstValue(_vocab_dictionary, "CriticalToEnemy", ref CriticalToEnemy);
            safeSetFirstValue(_vocab_dictionary, "CriticalToActor", ref CriticalToActor);

            safeSetFirstValue(_vocab_dictionary, "options", ref options);
            safeSetFirstValue(_vocab_dictionary, "powers", ref powers);
            safeSetFirstValue(_vocab_dictionary, "completion", ref completion);
                        
            safeSetFirstValue(_vocab_dictionary, "ActorEvasion", ref ActorEvasion);
            safeSetFirstValue(_vocab_dictionary, "EnemyEvasion", ref EnemyEvasion);
            safeSetFirstValue(_vocab_dictionary, "StatusChange", ref StatusChange);

            safeSetFirstValue(_vocab_dictionary, "some_gold_found", ref some_gold_found);            
            safeSetFirstValue(_vocab_dictionary, "gold_owned", ref gold_owned);

            safeSetFirstValue(_vocab_dictionary, "op_help", ref op_help);
            safeSetFirstValue(_vocab_dictionary, "op_skills", ref op_skills);
            safeSetFirstValue(_vocab_dictionary, "op_enemies", ref op_enemies);
            safeSetFirstValue(_vocab_dictionary, "op_weapons", ref op_weapons);
            safeSetFirstValue(_vocab_dictionary, "op_armors", ref op_armors);
            safeSetFirstValue(_vocab_dictionary, "op_states", ref op_states);
            safeSetFirstValue(_vocab_dictionary, "onepedia", ref onepedia);

            safeSetFirstValue(_vocab_dictionary, "easy", ref easy);
            safeSetFirstValue(_vocab_dictionary, "normal", ref normal);
            safeSetFirstValue(_vocab_dictionary, "hard", ref hard);

            safeSetFirstValue(_vocab_dictionary, "inventory", ref inventory);
            safeSetFirstValue(_vocab_dictionary, "op_main_quests", ref op_main_quests);
            safeSetFirstValue(_vocab_dictionary, "op_side_quests", ref op_side_quests);
            safeSetFirstValue(_vocab_dictionary, "questlog", ref questlog);
            safeSetFirstValue(_vocab_dictionary, "credits", ref credits);
            safeSetFirstValue(_vocab_dictionary, "tokens", ref tokens);


            safeSetFirstValue(_vocab_dictionary, "resume", ref resume);
            safeSetFirstValue(_vocab_dictionary, "Ko", ref Ko);
            safeSetFirstValue(_vocab_dictionary, "level", ref level);
            safeSetFirstValue(_vocab_dictionary, "level_a", ref level_a);
            safeSetFirstValue(_vocab_dictionary, "to_title", ref to_title);

            safeSetFirstValue(_vocab_dictionary, "mp", ref mp);
            safeSetFirstValue(_vocab_dictionary, "gold", ref gold);
            safeSetFirstValue(_vocab_dictionary, "escape", ref escape);
            safeSetFirstValue(_vocab_dictionary, "status", ref status);
            safeSetFirstValue(_vocab_dictionary, "shutdown", ref shutdown);
            safeSetFirstValue(_vocab_dictionary, "hp_a", ref hp_a);
            safeSetFirstValue(_vocab_dictionary, "fight", ref fight);
            safeSetFirstValue(_vocab_dictionary, "equip", ref equip);
            safeSetFirstValue(_vocab_dictionary, "attack", ref attack);
            safeSetFirstValue(_vocab_dictionary, "hp", ref hp);
            safeSetFirstValue(_vocab_dictionary, "cancel", ref cancel);
            safeSetFirstValue(_vocab_dictionary, "item", ref item);

            safeSetFirstValue(_vocab_dictionary, "mp_a", ref mp_a);

            // Read through the indexer instead of a helper, so no default is kept. The whole array
            // is whatever the "Scopes" entry holds.
            Scopes = _vocab_dictionary["Scopes"];         

            safeSetFirstValue(_vocab_dictionary, "state_no_more", ref state_no_more);
            safeSetFirstValue(_vocab_dictionary, "state_has_still", ref state_has_still);

            safeSetFirstValue(_vocab_dictionary, "help", ref help);


    
            // Optional
            safeSetFirstValue(_vocab_dictionary, "created", ref created);

            // options_names starts null, so this adopts the dictionary array. options_analog_XBOX
            // starts with two English entries, so the next call only overwrites the slots the
            // dictionary provides.
            safeSetStringArray(_vocab_dictionary, "options_names", ref options_names);
            safeSetStringArray(_vocab_dictionary, "options_analog_XBOX", ref options_analog_XBOX);
            // Index 10 is overwritten with the analog label, whatever the dictionary put at that
            // position. The array must therefore have at least 11 entries.
            options_names[10] = options_analog_XBOX[0];

            safeSetFirstValue(_vocab_dictionary, "secrets", ref secrets);            
            safeSetFirstValue(_vocab_dictionary, "language", ref language);
            safeSetFirstValue(_vocab_dictionary, "silent_mode", ref silent_mode);
            safeSetFirstValue(_vocab_dictionary, "notifications", ref notifications);
            safeSetFirstValue(_vocab_dictionary, "adv_buy_now", ref adv_buy_now);            
            safeSetFirstValue(_vocab_dictionary, "adv_maybe_later", ref adv_maybe_later);            
            safeSetFirstValue(_vocab_dictionary, "adv_more_info", ref adv_more_info);
            
            safeSetFirstValue(_vocab_dictionary, "permissions_required", ref permissions_required);            
            safeSetFirstValue(_vocab_dictionary, "permissions_for_copy", ref permissions_for_copy);
            safeSetFirstValue(_vocab_dictionary, "permissions_for_copy_delete", ref permissions_for_copy_delete);


            // The key names differ from the field names here: "achievements" fills achi,
            // "achi_name" fills achi_word, and "achievements_descr" fills achi_descr.
            safeSetStringArray(_vocab_dictionary, "achievements", ref achi);
            safeSetFirstValue(_vocab_dictionary, "achi_name", ref achi_word);
            safeSetStringArray(_vocab_dictionary, "achievements_descr", ref achi_descr);

            safeSetFirstValue(_vocab_dictionary, "achi_earned_descr", ref achi_earned_descr);
            safeSetFirstValue(_vocab_dictionary, "achi_earned", ref achi_earned);
            safeSetFirstValue(_vocab_dictionary, "achi_locked", ref achi_locked);
            safeSetFirstValue(_vocab_dictionary, "achi_perc", ref achi_perc);

            //Scene Ad
            safeSetFirstValue(_vocab_dictionary, "scene_adv_buy", ref scene_adv_buy);
            safeSetFirstValue(_vocab_dictionary, "scene_adv_download", ref scene_adv_download);
            safeSetFirstValue(_vocab_dictionary, "scene_adv_regret", ref scene_adv_regret);
            safeSetFirstValue(_vocab_dictionary, "scene_adv_try", ref scene_adv_try);
            safeSetFirstValue(_vocab_dictionary, "scene_adv_skip", ref scene_adv_skip);
            safeSetFirstValue(_vocab_dictionary, "scene_adv_buy_D1_l1", ref scene_adv_buy_D1_l1);
            safeSetFirstValue(_vocab_dictionary, "scene_adv_buy_D1_l2", ref scene_adv_buy_D1_l2);
            safeSetFirstValue(_vocab_dictionary, "scene_adv_buy_D1_l3", ref scene_adv_buy_D1_l3);
            safeSetFirstValue(_vocab_dictionary, "scene_adv_buy_D1_l4", ref scene_adv_buy_D1_l4);
            safeSetFirstValue(_vocab_dictionary, "scene_adv_buy_D1_l5", ref scene_adv_buy_D1_l5);
            safeSetFirstValue(_vocab_dictionary, "scene_adv_buy_D1_l6", ref scene_adv_buy_D1_l6);
            safeSetFirstValue(_vocab_dictionary, "scene_adv_try_D2_l1", ref scene_adv_try_D2_l1);
            safeSetFirstValue(_vocab_dictionary, "scene_adv_try_D2_l2", ref scene_adv_try_D2_l2);
            safeSetFirstValue(_vocab_dictionary, "scene_adv_try_D2_l3", ref scene_adv_try_D2_l3);

            // Doom specific
            ReadDoom_Specific(_vocab_dictionary);
        }

        // Mandatory
        private static void safeSetFirstValue(LocalDictionary dictionary, string keyName, ref string targetField)
        {
            // Takes only the first element of the entry. If the key is missing or its array is
            // empty, targetField keeps its current value: "help" stays "Help", and fields with no
            // initializer stay null.
            string[] a = null;
            bool success = dictionary.TryGetValue(keyName, out a);

            // && short-circuits, so a.Length is checked only when the key was found.
            if (success && a.Length > 0)
            {
                targetField = a[0];
            }
        }

        /// <summary>
        /// Has two behaviours. A null target adopts the dictionary's array directly. A non-null
        /// target is grown if needed and overlaid with the entry, so a shorter entry updates only
        /// the leading slots and keeps the defaults after them.
        /// </summary>
        private static void safeSetStringArray(LocalDictionary dictionary, string keyName, ref string[] targetArray)
        {
            if (targetArray == null)
            {              
                // Whatever TryGetValue outputs becomes the field, including the value it gives for
                // a missing key.
                dictionary.TryGetValue(keyName, out targetArray);                
                return;
            }
            
            string[] a = null;
            bool success = dictionary.TryGetValue(keyName, out a);
            if (success)
            {                
                // The array only grows, never shrinks. Array.Resize makes a new array holding the
                // old entries, and ref updates the caller's field.
                if (targetArray.Length < a.Length)
                {
                    Array.Resize<string>(ref targetArray, a.Length);
                }

                // After any resize, Math.Min equals a.Length. Target length 2 with an entry of 3
                // resizes to 3 and copies 3. Target length 5 with an entry of 2 copies 2, and
                // slots 2 to 4 keep their old text.
                Array.Copy(a, targetArray, Math.Min(a.Length, targetArray.Length));
            }

        }



        /// <summary>
        /// The match is case-sensitive. "cn" gives "_cn"; "rus" and every other value, including
        /// null, fall to a branch that gives "_rus".
        /// </summary>
        public static string Font_Suffix
        {
            get{
                switch (lang)
                {
                    case "rus":
                        return "_rus";
                    case "cn":
                        return "_cn";                                      
                    default:
                        return "_rus";                       
                }
            }

        }

        /// <summary>
        /// Builds the path "Data/Vocab_" plus lang, so lang "eng" reads "Data/Vocab_eng". Without
        /// forced, it does nothing once a load has succeeded.
        /// </summary>
        internal static void Load(bool forced)
        {            
            if (isLoaded && !forced) { return; }

            try
            {              
                set_dictionary(Cache.LoadDictionary(string.Format("Data/Vocab_{0}", lang)));
                // isLoaded becomes true only after set_dictionary, including ReadDoom_Specific,
                // returns without throwing.
                isLoaded = true;
                reload_on_update = false;
            }
            catch (Exception e)
            {              
                // Catches any exception, whether from Cache.LoadDictionary or from a direct
                // indexer read during set_dictionary. isLoaded is left as it was, so if no load
                // has ever succeeded, the next unforced Load tries again.
                MyDebug.WriteLine("Vocab loading failed due to exception : "+e.ToString());
                reload_on_update = true;
            }
        }

        /// <summary>
        /// Public and writable, so other code can reset it to force the next Load(false) to read
        /// the file again.
        /// </summary>
        public static bool isLoaded = false;
        static string _lang;

        #region XBOX Vocab

        /// <summary>
        /// Maps a stat index to its label. The order is not the field declaration order: 1 is spi
        /// and 2 is def. GetCharName(2) returns def, and GetCharName(12) returns cp. Any index
        /// outside 0 to 12 returns the literal "Boh", which is never localized.
        /// </summary>
        public static string GetCharName(int i)
        {
            string temp = "";
            switch (i)
            {
                case 0:
                    temp = atk;
                    break;
                case 1:
                    temp = spi;
                    break;
                case 2:
                    temp = def;
                    break;
                case 3:
                    temp = agi;
                    break;
                case 4:
                    temp = hp;
                    break;
                case 5:
                    temp = dmg;
                    break;
                case 6:
                    temp = mp;
                    break;
                case 7:
                    temp = mdmg;
                    break;
                case 8:
                    temp = res;
                    break;
                case 9:
                    temp = cri;
                    break;
                case 10:
                    temp = eva;
                    break;
                case 11:
                    temp = ini;
                    break;
                case 12:
                    temp = cp;
                    break;
                default:
                    temp = "Boh";
                    break;
            }
            return temp;
        }

        /// <summary>
        /// Reads Globals.Input.favoriteInput on every access, so the text follows the current input
        /// mode. Gamepad gives _Press plus " A", Keyboard gives _Press plus " Z", and Touchscreen,
        /// Mouse and any other mode give _Right_TAP alone.
        /// </summary>
        public static string press_a
        {
            get
            {
                switch (Globals.Input.favoriteInput)
                {
                    case InputMode.Gamepad:
                        return _Press + " A";
                    case InputMode.Keyboard:
                        return _Press + " Z";
                    case InputMode.Touchscreen:   
                    case InputMode.Mouse: 
                    default:
                        return _Right_TAP;
                }

                
            }
        }
        /// <summary>
        /// Same choice as press_a, but the keyboard and tap branches use the lower-case fragments
        /// _press and _right_TAP.
        /// </summary>
        public static string press_a_lc
        {
            get
            {
                switch (Globals.Input.favoriteInput)
                {
                    case InputMode.Gamepad:
                        return _Press + " A";
                    case InputMode.Keyboard:
                        return _press + " Z";
                    case InputMode.Touchscreen:
                    case InputMode.Mouse:
                    default:
                        return _right_TAP;
                }
                
            }
        }


        /// <summary>
        /// Private. In this class only Compile uses it, to fill the &lt;Move&gt; placeholder.
        /// </summary>
        static string press_move
        {
            get
            {
                switch (Globals.Input.favoriteInput)
                {
                    case InputMode.Gamepad:
                        return _Use_Left_Analog;
                    case InputMode.Keyboard:
                        return _Use_Arrow_Keys;
                    case InputMode.Touchscreen:
                    case InputMode.Mouse:
                    default:
                        return _Drag_left;
                }
            }
        }
        /// <summary>
        /// The keyboard branch joins _Hold, a space and the localized _Shift word. Gamepad appends
        /// a literal " X".
        /// </summary>
        public static string press_run
        {
            get
            {
                switch (Globals.Input.favoriteInput)
                {
                    case InputMode.Gamepad:
                        return _Hold + " X";
                    case InputMode.Keyboard:
                        return _Hold + " " + _Shift;
                    case InputMode.Touchscreen:
                    case InputMode.Mouse:
                    default:
                        return _Drag_right_right;
                }
            }

        }

        /// <summary>
        /// The button names " LT" and " Ctrl" are literals and not localized. The touch branch
        /// joins _Hold, a space and _right_TAP.
        /// </summary>
        public static string press_turbo
        {
            get
            {
                switch (Globals.Input.favoriteInput)
                {
                    case InputMode.Gamepad:
                        return _Hold + " LT";
                    case InputMode.Keyboard:
                        return _Hold + " Ctrl";
                    case InputMode.Touchscreen:
                    case InputMode.Mouse:
                    default:
                        return _Hold + " " + _right_TAP;
                }
            }
        }


        internal static string Compile(string p)
        {
            // All four properties are read on every call, even when the text has no placeholders,
            // and the result fixes the input mode current at that moment. The text must be
            // compiled again after the mode changes. Replace is case-sensitive, so "<action>" is
            // not substituted. With Gamepad, "<Move> then <Action>" becomes _Use_Left_Analog + "
            // then " + _Press + " A".
            return p.Replace("<Action>", press_a).Replace("<Move>", press_move).Replace("<Run>", press_run).Replace("<Turbo>", press_turbo);
        }

        #endregion

        #region Procedural Dictionaries

        /// <summary>
        /// Index 0 acts as the fallback, so 0, negatives and values past the end all return
        /// Scopes[0]. With 8 scopes, 3 returns Scopes[3] and 8 returns Scopes[0]. Scopes must be
        /// non-empty.
        /// </summary>
        internal static string ScopeToString(int scope)
        {
            if (scope > 0 && scope < Scopes.Length)
            {
                return Scopes[scope];
            }

            return Scopes[0];
        }

        /// <summary>
        /// Unlike the other lookups, 0 is accepted here and the fallback is index 3. An input of -1
        /// returns occasions[3], so the array needs at least four entries for out-of-range codes.
        /// </summary>
        internal static string OccasionToString(int occasion)
        {
            if (occasion >= 0 && occasion < occasions.Length)
            {
                return occasions[occasion];
            }

            return occasions[3];
        }

        /// <summary>
        /// armorKinds, as built at the end of ReadDoom_Specific, holds exactly five entries. Kinds
        /// 0 to 3 give armor1 to armor4, and kind 4 or any out-of-range value gives NotSet.
        /// </summary>
        internal static string armorKindToString(int kind)
        {
            if (kind >= 0 && kind < armorKinds.Length)
            {
                return armorKinds[kind];
            }

            return armorKinds[4];
        }

        /// <summary>
        /// Same pattern as ScopeToString: codes 1 up to the array length map directly, and 0 or any
        /// out-of-range code returns entry 0.
        /// </summary>
        internal static string stateRestrictionToString(int restriction)
        {
            if (restriction > 0 && restriction < stateRestrictions.Length)
            {
                return stateRestrictions[restriction];
            }

            return stateRestrictions[0];
        }

        /// <summary>
        /// Index 0 is returned both for rank 0 and for any rank outside the array.
        /// </summary>
        internal static string elementRankToString(int ranklevel)
        {
            if (ranklevel > 0 && ranklevel < elementRanks.Length)
            {
                return elementRanks[ranklevel];
            }

            return elementRanks[0];
        }

        /// <summary>
        /// Follows the elementRankToString rule on the stateRanks array.
        /// </summary>
        internal static string stateRankToString(int ranklevel)
        {
            if (ranklevel > 0 && ranklevel < stateRanks.Length)
            {
                return stateRanks[ranklevel];
            }

            return stateRanks[0];
        }

        #region Skill Special effects

        /// <summary>
        /// Starts from None. damage_to_mp replaces it with stat_damage formatted with the mp label,
        /// and counter records that this happened. absorb_damage then either replaces None with
        /// AbsorbEffect or appends AbsorbEffect with no separator. A skill with neither flag
        /// returns None, so None, stat_damage and AbsorbEffect must already be loaded.
        /// </summary>
        public static string SkillToSpecial(UsableItem skill)
        {
            int counter = 0;
            string message = None;
            if (skill.damage_to_mp)
            {
                message = string.Format(stat_damage, Vocab.mp);
                counter++;
            }
            if (skill.absorb_damage)
            {
                if (counter == 0)
                    message = AbsorbEffect;
                else
                    message = message + AbsorbEffect;
            }


            return message;
        }

        #endregion

        #endregion

        /// <summary>
        /// Called only at the end of set_dictionary. Its mix of safe helpers and direct indexer
        /// reads matches set_dictionary, and an exception here propagates to Load's catch.
        /// </summary>
        static void ReadDoom_Specific(LocalDictionary _vocab_dictionary)
        {
            tagdic = new Dictionary<string, string>();

            // Each tag reads the entry "tagdic_" plus the tag and takes element [0], so every such
            // entry must hold at least one string.
            tagdic["undead"] = _vocab_dictionary["tagdic_undead"][0];
            tagdic["wolf"] = _vocab_dictionary["tagdic_wolf"][0];
            tagdic["orckin"] = _vocab_dictionary["tagdic_orckin"][0];
            tagdic["chicken"] = _vocab_dictionary["tagdic_chicken"][0];
            tagdic["spellcaster"] = _vocab_dictionary["tagdic_spellcaster"][0];
            tagdic["lizard"] = _vocab_dictionary["tagdic_lizard"][0];
            tagdic["robot"] = _vocab_dictionary["tagdic_robot"][0];
            tagdic["goldemon"] = _vocab_dictionary["tagdic_goldemon"][0];
            tagdic["spaghetti"] = _vocab_dictionary["tagdic_spaghetti"][0];
            tagdic["dragon"] = _vocab_dictionary["tagdic_dragon"][0];




            // Optional
            safeSetFirstValue(_vocab_dictionary, "xp_plus", ref xp_plus);
            safeSetFirstValue(_vocab_dictionary, "bon", ref bon);
            safeSetFirstValue(_vocab_dictionary, "res", ref res);
            safeSetFirstValue(_vocab_dictionary, "cri", ref cri);
            safeSetFirstValue(_vocab_dictionary, "ini", ref ini);

            safeSetFirstValue(_vocab_dictionary, "eva", ref eva);
            safeSetFirstValue(_vocab_dictionary, "mdmg", ref mdmg);
            // The stat labels loaded here are the ones GetCharName returns by index.
            safeSetFirstValue(_vocab_dictionary, "agi", ref agi);
            safeSetFirstValue(_vocab_dictionary, "spi", ref spi);
            safeSetFirstValue(_vocab_dictionary, "def", ref def);
            safeSetFirstValue(_vocab_dictionary, "atk", ref atk);
            safeSetFirstValue(_vocab_dictionary, "initiative_roll", ref initiative_roll);
            safeSetFirstValue(_vocab_dictionary, "op_items", ref op_items);

            safeSetFirstValue(_vocab_dictionary, "ActorRecovery", ref ActorRecovery);
            safeSetFirstValue(_vocab_dictionary, "ActorNoDamage", ref ActorNoDamage);

            safeSetFirstValue(_vocab_dictionary, "new_game", ref new_game);
            safeSetFirstValue(_vocab_dictionary, "weapon2", ref weapon2);
            safeSetFirstValue(_vocab_dictionary, "stat_damage", ref stat_damage);
            safeSetFirstValue(_vocab_dictionary, "NotSet", ref NotSet);
            safeSetFirstValue(_vocab_dictionary, "None", ref None);
            safeSetFirstValue(_vocab_dictionary, "AbsorbEffect", ref AbsorbEffect);

            
            safeSetFirstValue(_vocab_dictionary, "DoGuard", ref DoGuard);
            safeSetFirstValue(_vocab_dictionary, "DoEscape", ref DoEscape);
            safeSetFirstValue(_vocab_dictionary, "DoWait", ref DoWait);

            safeSetFirstValue(_vocab_dictionary, "Emerge", ref Emerge);
            safeSetFirstValue(_vocab_dictionary, "Preemptive", ref Preemptive);
            safeSetFirstValue(_vocab_dictionary, "Surprise", ref Surprise);
            safeSetFirstValue(_vocab_dictionary, "EscapeStart", ref EscapeStart);


            safeSetFirstValue(_vocab_dictionary, "cp_a", ref cp_a);
            safeSetFirstValue(_vocab_dictionary, "cp", ref cp);
            safeSetFirstValue(_vocab_dictionary, "guard", ref guard);
            safeSetFirstValue(_vocab_dictionary, "armor2", ref armor2);
            safeSetFirstValue(_vocab_dictionary, "save", ref save);
            safeSetFirstValue(_vocab_dictionary, "weapon1", ref weapon1);
            safeSetFirstValue(_vocab_dictionary, "armor1", ref armor1);
            safeSetFirstValue(_vocab_dictionary, "skill", ref skill);
            safeSetFirstValue(_vocab_dictionary, "armor4", ref armor4);
            safeSetFirstValue(_vocab_dictionary, "weapon", ref weapon);
            safeSetFirstValue(_vocab_dictionary, "continue_", ref continue_);
            safeSetFirstValue(_vocab_dictionary, "game_end", ref game_end);

            safeSetFirstValue(_vocab_dictionary, "armor3", ref armor3);

            // Assigned directly, replacing the array with the dictionary's entry.
            elements = _vocab_dictionary["elements"];

            safeSetFirstValue(_vocab_dictionary, "op_completed_quests", ref op_completed_quests);
            safeSetFirstValue(_vocab_dictionary, "save_game", ref save_game);
            safeSetFirstValue(_vocab_dictionary, "dmg", ref dmg);

            // These four arrays feed OccasionToString, stateRestrictionToString,
            // elementRankToString and stateRankToString. Those helpers index fixed fallback slots,
            // so the entries need enough elements.
            occasions = _vocab_dictionary["occasions"];
            stateRestrictions = _vocab_dictionary["stateRestrictions"];
            elementRanks = _vocab_dictionary["elementRanks"];
            stateRanks = _vocab_dictionary["stateRanks"];


            safeSetFirstValue(_vocab_dictionary, "skills_equipped", ref skills_equipped);

            safeSetFirstValue(_vocab_dictionary, "start_message", ref start_message);
                     
            safeSetFirstValue(_vocab_dictionary, "to_equip", ref to_equip);
            safeSetFirstValue(_vocab_dictionary, "to_unequip", ref to_unequip);
            safeSetFirstValue(_vocab_dictionary, "usable_on", ref usable_on);
            safeSetFirstValue(_vocab_dictionary, "default_costs", ref default_costs);
            safeSetFirstValue(_vocab_dictionary, "nondefault_costs", ref nondefault_costs);
            safeSetFirstValue(_vocab_dictionary, "variance", ref variance);
            safeSetFirstValue(_vocab_dictionary, "specials", ref specials);
            safeSetFirstValue(_vocab_dictionary, "element", ref element);
            safeSetFirstValue(_vocab_dictionary, "effect", ref effect);
            safeSetFirstValue(_vocab_dictionary, "stun_res", ref stun_res);
            safeSetFirstValue(_vocab_dictionary, "state_resistances", ref state_resistances);
            safeSetFirstValue(_vocab_dictionary, "elemental_resistances", ref elemental_resistances);
            safeSetFirstValue(_vocab_dictionary, "GuardsFrom", ref GuardsFrom);
            safeSetFirstValue(_vocab_dictionary, "AfterBattles", ref AfterBattles);
            safeSetFirstValue(_vocab_dictionary, "Consumable", ref Consumable);
            safeSetFirstValue(_vocab_dictionary, "XPercentYFixedDamage", ref XPercentYFixedDamage);
            safeSetFirstValue(_vocab_dictionary, "XPercentYFixedHealing", ref XPercentYFixedHealing);
            safeSetFirstValue(_vocab_dictionary, "OrReceivesDamage", ref OrReceivesDamage);
            safeSetFirstValue(_vocab_dictionary, "CancelsAfterXTurnsYProb", ref CancelsAfterXTurnsYProb);
            safeSetFirstValue(_vocab_dictionary, "CancelsEveryTurnXProb", ref CancelsEveryTurnXProb);
            safeSetFirstValue(_vocab_dictionary, "CancelsAfterXTurns", ref CancelsAfterXTurns);
            safeSetFirstValue(_vocab_dictionary, "LastsUntilRemoved", ref LastsUntilRemoved);
            safeSetFirstValue(_vocab_dictionary, "restriction", ref restriction);
            safeSetFirstValue(_vocab_dictionary, "ImmunityTo", ref ImmunityTo);
            safeSetFirstValue(_vocab_dictionary, "PriceIsX", ref PriceIsX);
            safeSetFirstValue(_vocab_dictionary, "BaseDmg", ref BaseDmg);
            safeSetFirstValue(_vocab_dictionary, "BaseHeal", ref BaseHeal);
            safeSetFirstValue(_vocab_dictionary, "ItemVariance", ref ItemVariance);
            safeSetFirstValue(_vocab_dictionary, "AttackForce", ref AttackForce);
            safeSetFirstValue(_vocab_dictionary, "SpiritForce", ref SpiritForce);
            safeSetFirstValue(_vocab_dictionary, "XRecoveredY", ref XRecoveredY);
            safeSetFirstValue(_vocab_dictionary, "always_active", ref always_active);
            
            safeSetFirstValue(_vocab_dictionary, "ShopBuy", ref ShopBuy);
            safeSetFirstValue(_vocab_dictionary, "ShopSell", ref ShopSell);
            
            safeSetFirstValue(_vocab_dictionary, "Possession", ref Possession);
            safeSetFirstValue(_vocab_dictionary, "ObtainExp", ref ObtainExp);
            safeSetFirstValue(_vocab_dictionary, "ObtainGold", ref ObtainGold);
            safeSetFirstValue(_vocab_dictionary, "ObtainItem", ref ObtainItem);
            safeSetFirstValue(_vocab_dictionary, "ObtainSkill", ref ObtainSkill);

            safeSetFirstValue(_vocab_dictionary, "ActorDamage", ref ActorDamage);
            safeSetFirstValue(_vocab_dictionary, "ActorLoss", ref ActorLoss);
            safeSetFirstValue(_vocab_dictionary, "ActorDrain", ref ActorDrain);
            safeSetFirstValue(_vocab_dictionary, "ActorNoHit", ref ActorNoHit);
            safeSetFirstValue(_vocab_dictionary, "EnemyLoss", ref EnemyLoss);
            safeSetFirstValue(_vocab_dictionary, "EnemyDrain", ref EnemyDrain);
            safeSetFirstValue(_vocab_dictionary, "EnemyNoHit", ref EnemyNoHit);
            safeSetFirstValue(_vocab_dictionary, "ActionFailure", ref ActionFailure);
           
            safeSetFirstValue(_vocab_dictionary, "leader", ref leader);
            safeSetFirstValue(_vocab_dictionary, "tactics", ref tactics);
            safeSetFirstValue(_vocab_dictionary, "stats", ref stats);

            safeSetFirstValue(_vocab_dictionary, "no_item_found", ref no_item_found);
            safeSetFirstValue(_vocab_dictionary, "some_item_found", ref some_item_found);
          
            safeSetFirstValue(_vocab_dictionary, "victory_next", ref victory_next);
            safeSetFirstValue(_vocab_dictionary, "victory_exp", ref victory_exp);
            safeSetFirstValue(_vocab_dictionary, "victory_ko", ref victory_ko);
            safeSetFirstValue(_vocab_dictionary, "levelup_points", ref levelup_points);
            
            safeSetFirstValue(_vocab_dictionary, "stats_total", ref stats_total);
            safeSetFirstValue(_vocab_dictionary, "stats_episode", ref stats_episode);
            safeSetFirstValue(_vocab_dictionary, "stats_level", ref stats_level);
            safeSetFirstValue(_vocab_dictionary, "cast", ref cast);
            safeSetFirstValue(_vocab_dictionary, "quest_overall", ref quest_overall);

            safeSetFirstValue(_vocab_dictionary, "help_to_use_an_item", ref help_to_use_an_item);
            safeSetFirstValue(_vocab_dictionary, "help_to_equip_a_weapon", ref help_to_equip_a_weapon);
            safeSetFirstValue(_vocab_dictionary, "help_to_equip_gear", ref help_to_equip_gear);
            safeSetFirstValue(_vocab_dictionary, "help_to_use_a_healing", ref help_to_use_a_healing);
            safeSetFirstValue(_vocab_dictionary, "help_to_equip_a_power", ref help_to_equip_a_power);
            safeSetFirstValue(_vocab_dictionary, "help_to_equip_utility", ref help_to_equip_utility);
            safeSetFirstValue(_vocab_dictionary, "help_to_equip_ring", ref help_to_equip_ring);
            safeSetFirstValue(_vocab_dictionary, "help_to_equip_armor", ref help_to_equip_armor);
            safeSetFirstValue(_vocab_dictionary, "help_to_equip_accessory", ref help_to_equip_accessory);
            safeSetFirstValue(_vocab_dictionary, "help_key_items", ref help_key_items);

            // Each Victory array is replaced wholesale; no defaults exist for them.
            VictoryItems = _vocab_dictionary["VictoryItems"];
            VictoryExperience = _vocab_dictionary["VictoryExperience"];
            VictoryLevel = _vocab_dictionary["VictoryLevel"];
            VictoryQuests = _vocab_dictionary["VictoryQuests"];
            
            inventory_categories = _vocab_dictionary["inventory_categories"];
            
            safeSetFirstValue(_vocab_dictionary, "help_formation", ref help_formation);
            safeSetFirstValue(_vocab_dictionary, "help_formation_bis", ref help_formation_bis);

            stat_names_single = _vocab_dictionary["stat_names_single"];
            stat_names_team = _vocab_dictionary["stat_names_team"];
            
            // options_helps starts null, so the dictionary's array is adopted directly.
            safeSetStringArray(_vocab_dictionary, "options_helps", ref options_helps);
            safeSetFirstValue(_vocab_dictionary, "_Use_Left_Analog", ref _Use_Left_Analog);
            // Uses options_analog_XBOX[1], which set_dictionary loaded before calling this method.
            // The adopted array needs at least 11 entries.
            options_helps[10] = options_analog_XBOX[1];


            // The key literals include the at sign, unlike the field identifiers.
            safeSetFirstValue(_vocab_dictionary, "@false", ref @false);
            safeSetFirstValue(_vocab_dictionary, "@true", ref @true);

            safeSetFirstValue(_vocab_dictionary, "ShopConfirm", ref ShopConfirm);
            safeSetFirstValue(_vocab_dictionary, "ShopFor", ref ShopFor);

            safeSetFirstValue(_vocab_dictionary, "Yes", ref Yes);
            safeSetFirstValue(_vocab_dictionary, "No", ref No);

            safeSetFirstValue(_vocab_dictionary, "_press", ref _press);
            safeSetFirstValue(_vocab_dictionary, "_Right_TAP", ref _Right_TAP);
            safeSetFirstValue(_vocab_dictionary, "_Press", ref _Press);
            safeSetFirstValue(_vocab_dictionary, "_right_TAP", ref _right_TAP);
            safeSetFirstValue(_vocab_dictionary, "_Hold", ref _Hold);
            safeSetFirstValue(_vocab_dictionary, "_Use_Arrow_Keys", ref _Use_Arrow_Keys);
            safeSetFirstValue(_vocab_dictionary, "_Drag_left", ref _Drag_left);
            safeSetFirstValue(_vocab_dictionary, "_Shift", ref _Shift);
            safeSetFirstValue(_vocab_dictionary, "_Drag_right_right", ref _Drag_right_right);

            safeSetFirstValue(_vocab_dictionary, "privacy", ref privacy);
            safeSetFirstValue(_vocab_dictionary, "privacy_title", ref privacy_title);
            safeSetFirstValue(_vocab_dictionary, "dateFormat", ref dateFormat);

            safeSetFirstValue(_vocab_dictionary, "import_saved_games", ref import_saved_games);
            safeSetFirstValue(_vocab_dictionary, "export_saved_games", ref export_saved_games);


            safeSetFirstValue(_vocab_dictionary, "extra", ref extra);
            safeSetFirstValue(_vocab_dictionary, "save_and_continue", ref save_and_continue);
            safeSetFirstValue(_vocab_dictionary, "restore_defaults", ref restore_defaults);
            safeSetFirstValue(_vocab_dictionary, "press_a_button_to_assign_to", ref press_a_button_to_assign_to);
            safeSetFirstValue(_vocab_dictionary, "key_configuration", ref key_configuration);
            // The dictionary key is spelled "could_file_management". A file using
            // "cloud_file_management" leaves this field null.
            safeSetFirstValue(_vocab_dictionary, "could_file_management", ref cloud_file_management);
            safeSetFirstValue(_vocab_dictionary, "performances", ref performances);
            safeSetFirstValue(_vocab_dictionary, "advanced_settings", ref advanced_settings);

            safeSetFirstValue(_vocab_dictionary, "downloading_saves_to_device", ref downloading_saves_to_device);
            safeSetFirstValue(_vocab_dictionary, "uploading_saves", ref uploading_saves);
            safeSetFirstValue(_vocab_dictionary, "cloud_error", ref cloud_error);
            safeSetFirstValue(_vocab_dictionary, "downloading", ref downloading);
            safeSetFirstValue(_vocab_dictionary, "uploading", ref uploading);
            safeSetFirstValue(_vocab_dictionary, "cleaning_up", ref cleaning_up);
            safeSetFirstValue(_vocab_dictionary, "extracting_files", ref extracting_files);
            safeSetFirstValue(_vocab_dictionary, "cloud_completed", ref cloud_completed);
            safeSetFirstValue(_vocab_dictionary, "compressing", ref compressing);
            safeSetFirstValue(_vocab_dictionary, "no_saved_games_found_to_upload", ref no_saved_games_found_to_upload);


            safeSetFirstValue(_vocab_dictionary, "press_a_key_to_assign_to", ref press_a_key_to_assign_to);
            safeSetFirstValue(_vocab_dictionary, "gamepad", ref gamepad);
            safeSetFirstValue(_vocab_dictionary, "keyboard", ref keyboard);

            safeSetFirstValue(_vocab_dictionary, "skydrive_not_reachable", ref skydrive_not_reachable);

            safeSetFirstValue(_vocab_dictionary, "save_to_cloud", ref save_to_cloud);
            safeSetFirstValue(_vocab_dictionary, "save_to_device", ref save_to_device);
            safeSetFirstValue(_vocab_dictionary, "login_to_", ref login_to_);
            safeSetFirstValue(_vocab_dictionary, "create_cloud_account", ref create_cloud_account);

            safeSetFirstValue(_vocab_dictionary, "unable_to_connect_to_account", ref unable_to_connect_to_account);
            safeSetFirstValue(_vocab_dictionary, "login_timeout", ref login_timeout);
            safeSetFirstValue(_vocab_dictionary, "logging_in", ref logging_in);
            safeSetFirstValue(_vocab_dictionary, "completed", ref completed);


            safeSetFirstValue(_vocab_dictionary, "story", ref story);
            safeSetFirstValue(_vocab_dictionary, "side_quests", ref side_quests);
            safeSetFirstValue(_vocab_dictionary, "guard_duration", ref guard_duration);


            // Overwrites the "Apply" default only when the dictionary has a non-empty "apply"
            // entry.
            safeSetFirstValue(_vocab_dictionary, "apply", ref apply);

            // Writes the private field declared after this method.
            safeSetFirstValue(_vocab_dictionary, "automatic", ref automatic);

            // Built rather than read, from armor1 to armor4 and NotSet loaded earlier in this
            // method, so it must stay after those calls. The fifth slot, NotSet, is the fallback
            // armorKindToString returns.
            armorKinds = new string[] { armor1, armor2, armor3, armor4, NotSet };


        }
        /// <summary>
        /// Private. Only the "automatic" key at the end of ReadDoom_Specific assigns it.
        /// </summary>
        private static string automatic;
    }
}
