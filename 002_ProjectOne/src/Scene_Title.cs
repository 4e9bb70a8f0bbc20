/*
 * Drives the title screen, a command window with New Game, Continue and Extra, where Continue is
 * enabled only while save directories exist. When the scene is reached from loading and no saves
 * exist, start skips the menu and sets subito_game. The next Update outside a fade-out then sets
 * up a fresh game at difficulty 0, fades out, and in the fade callback replaces the whole scene
 * stack with the map scene. Because no windows are built in that case, terminate also skips
 * disposal.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RPG;
using Common;

namespace ProjectOne
{
    class Scene_Title : Scene_StartupBase
    {
        bool from_loading;
        private Window_Command command_window;
        public bool from_dashboard;
        private static bool adv_shown;
        private bool _continue_enabled;
        private bool continue_selected;
        /// <summary>
        /// Set only when coming from loading with no saves. It makes Update start the game directly
        /// and makes terminate skip window disposal.
        /// </summary>
        private bool subito_game;

        public Scene_Title(bool from_dashboard, bool from_loading)
        {
            // Clears the shared RPG cache each time a title scene is constructed.
            RPG.Cache.Clear();
            this.from_dashboard = from_dashboard;
            this.from_loading = from_loading;
            ShutDownDetect.LoadingCompleted();
            start();
        }

        public override void start()
        {
            request_storage_device(false);
            check_continue();
            // continue_enabled was just refreshed by check_continue, so this branch means there
            // are no save directories.
            if (!continue_enabled && from_loading)
            {
                subito_game = true;
                return;
            }
            else
            {
                subito_game = false;
                create_title_graphic();
                create_command_window();

                // Index 1 is the Continue entry, following the order create_command_window adds
                // commands.
                if (command_window.enabledChoices.Length > 1)
                    command_window.enabledChoices[1] = continue_enabled;

                play_title_music();
            }
        }

        /// <summary>
        /// The assignment goes through the continue_enabled property, so an open command window is
        /// updated too.
        /// </summary>
        public void check_continue() { continue_enabled = has_saves; }

        public override void post_start() { command_window.open(); }
        public override void pre_terminate() { command_window.close(); }

        public override void terminate()
        {
            if (!subito_game)
            {
                dispose_command_window();
                dispose_title_graphic();
                base.terminate();
            }
        }

        public override void Update()
        {
            // The fadingOut check keeps command_subito_game from being started again while its own
            // fade-out is running.
            if (subito_game && !Globals.Graphics.fadingOut)
                command_subito_game();
            if (command_window != null)
                command_window.Update();

            base.Update();
        }

        /// <summary>
        /// Refreshes the Continue state and moves the cursor onto Continue only the first time,
        /// using continue_selected, then clears from_dashboard.
        /// </summary>
        void on_storage_device_chosen()
        {
            check_continue();
            command_window.enabledChoices[1] = continue_enabled;
            if (!continue_selected)
            {
                command_window.index = 1;
                continue_selected = true;
            }
            from_dashboard = false;
        }

        protected override void returnScene()
        {
            request_storage_device(true);
        }

        private void request_storage_device(bool forced)
        {
        }

        public void load_bt_database()
        {
        }

        private void create_sidequests()
        {
            // The dictionary is built from the reader before the stream is disposed.
            Stream stream = TitleContainer.OpenStream(Paths.Sidequests);
            Common.LocalDictionary Dict = new Common.LocalDictionary(new StreamReader(stream));
            stream.Dispose();
            foreach (string key in Dict.Keys)
            {
                // Each key can produce several sidequests. Null entries are skipped, and a new one
                // with the same key as an existing entry is chained onto the first match but still
                // added to the list.
                Game_Sidequest[] ls = Sidequest_Factory.Create(key, Dict[key]);
                foreach (Game_Sidequest sq in ls)
                {
                    if (sq != null)
                    {
                        foreach (Game_Sidequest other in Globals.game_sidequests)
                        {
                            if (other.key == sq.key)
                            {
                                other.Chain(sq);
                                break;
                            }
                        }
                        Globals.game_sidequests.Add(sq);
                    }
                }
            }

        }

        /// <summary>
        /// The window's Continue entry changes only when the value actually changes, and only if
        /// the window exists.
        /// </summary>
        private bool continue_enabled
        {
            get { return _continue_enabled; }
            set
            {
                if (_continue_enabled != value)
                {
                    _continue_enabled = value;
                    if (command_window != null)
                        command_window.enabledChoices[1] = value;
                }
            }
        }

        public static bool has_saves
        {
            get
            {
                // True when the save location has at least one directory matching "*".
                return FileTools.Saves.GetDirs("*").Count() > 0;
            }
        }

        public void create_title_graphic()
        {
        }

        public void dispose_title_graphic()
        {
            Cache.ReleaseSystem("Title");
        }

        public void create_command_window()
        {
            var ws = new List<String>();
            var cs = new List<Action>();
            ws.Add(Vocab.new_game);
            cs.Add(command_new_game);
            ws.Add(Vocab.continue_);
            cs.Add(command_continue);
            ws.Add(Vocab.extra);
            cs.Add(command_extra);
            // With the three commands added above, this gives 3 rows.
            var maxRows = Math.Min(5, ws.Count);
            // Labels and actions are matched by list position, which is what ties
            // enabledChoices[1] to Continue.
            command_window = new Window_Action(172, ws.ToArray(), cs.ToArray(), 1, maxRows, 24);
            command_window.padding = 1;
            // Centred on a 544-pixel-wide screen at y 264. For example, a 172-wide window sits at
            // x 186.
            command_window.setXY((544 - command_window.rectangle.Width) / 2, 264);
            // With saves present, the cursor starts on Continue.
            if (continue_enabled)
            {
                command_window.index = 1;
                continue_selected = true;
            }
            command_window.openness = 0;
            command_window.open();
        }

        void change_account()
        { 
            
        }

        public void dispose_command_window()
        {
            command_window.Dispose();
        }

        public void play_title_music()
        {
            MyDebug.WriteLine("play_title_music");
            Globals.data_system.title_bgm.play();
            Globals.Sound.stop_BGS();
            Globals.Sound.stop_ME();
        }

        public void confirm_player_location()
        {
            // A start_map_id of 0 counts as unset and stops new-game setup with an exception.
            if (Globals.data_system.start_map_id == 0)
                throw new Exception("Player start location not set.");
        }

        public void command_subito_game()
        {
            // Builds fresh game objects, places the party and player at the system start position,
            // fixes difficulty at 0, fades the music over 750 and the screen over 60, and hands
            // off to command_subito_game_delayed when the fade ends.
            Scene_Loading.create_game_objects();

            confirm_player_location();
            Globals.AutolightSettings = new Autolight_Settings(false, false, ObstacleGenMode.AUTO);
            Globals.game_party.setup_starting_members();
            Globals.game_map.setup(Globals.data_system.start_map_id);

            Globals.game_player.moveto(Globals.data_system.start_x, Globals.data_system.start_y);
            Globals.game_player.refresh();
            Globals.game_options.Difficulty = 0;
            
            BGM.fade(750);
            Globals.Graphics.fadeout(60, command_subito_game_delayed);
        }

        public void command_subito_game_delayed()
        {
            // Runs after the fade-out. The stack is cleared so the map is the only scene, and one
            // Update and pre_Draw run before fading back in over 20.
            Globals.clear_stack();
            Globals.scene_stack_push(new Scene_Map());
            Globals.scene.Update();
            ((Scene_Map)Globals.scene).pre_Draw();

            if (Globals.IsTrial)
                Globals.game_switches.is_trial = true;

            Globals.Graphics.frame_count = 0;
            // Current music is stopped before the map's autoplay starts its own.
            Globals.Sound.stop_BGM();
            Globals.game_map.autoplay();
            // Stores a fixed game_version value in the game variables of the new game.
            Globals.game_variables.game_version = 3820;
            Globals.Graphics.fadein(20);
        }

        /// <summary>
        /// Same setup as the direct start, but difficulty and the transition are left to the pushed
        /// difficulty scene.
        /// </summary>
        public void command_new_game()
        {
            Scene_Loading.create_game_objects();

            confirm_player_location();
            Globals.AutolightSettings = new Autolight_Settings(false, false, ObstacleGenMode.AUTO);
            Globals.game_party.setup_starting_members();
            Globals.game_map.setup((int)Globals.data_system.start_map_id);

            Globals.game_player.moveto((int)Globals.data_system.start_x, (int)Globals.data_system.start_y);
            Globals.game_player.refresh();
            Globals.scene_stack_push(new Scene_Difficulty());
        }

        public void command_extra()
        {
            Globals.scene_stack_push(new Scene_Extra());
        }

        public void command_soon()
        {
            Globals.scene_stack_push(new Scene_Promo());
        }

        public void command_debug()
        {
            Scene_Loading.create_game_objects();

            confirm_player_location();
            Globals.AutolightSettings = new Autolight_Settings(false, false, ObstacleGenMode.AUTO);
            Globals.game_party.setup_starting_members();

            // Always sets up map 1. An interpreter list then runs one code 355 command carrying
            // the script text, followed by 50 code 201 commands whose second parameter runs from 1
            // to 50, each with 7, 7 and 2.
            Globals.game_map.setup(1);
            int count = 50;
            EventCommand[] commands = new EventCommand[count + 1];
            commands[0] = new EventCommand();
            commands[0].code = 355;
            commands[0].parameters = new Object[] { "#XNA Autolight MAIN ON\n#XNA Autolight OBSTACLES EVENTNAME\n" +
                                            "#XNA Autolight LCOLOR [150,150,75,255]\n#XNA Autolight DCOLOR [140,140,140,255]\n#XNA SpecialEffect NONE" };
            for (int i = 0; i < count; i++)
            {
                commands[i + 1] = new EventCommand();
                commands[i + 1].code = 201;
                commands[i + 1].parameters = new Object[] { 0, i+1, 7, 7, 2 };
            }
            Globals.game_map.interpreter.setup(commands);
            Globals.game_player.moveto(7, 7);
            Globals.game_player.refresh();

            Globals.game_options.Difficulty = 0;

            BGM.fade(750);
            Globals.Graphics.fadeout(60, command_subito_game_delayed);
        }

        public void command_continue()
        {
            // Game objects are created only when Continue is enabled. Otherwise only the buzzer
            // plays.
            if (continue_enabled)
            {
                Globals.Sound.play_decision();
                Scene_Loading.create_game_objects();
                Globals.scene_stack_push(new Scene_File(false, FromScene.Title));
            }
            else
                Globals.Sound.play_buzzer();
        }

        public void command_credits()
        {
            Globals.Sound.play_decision();
            Globals.scene_stack_push(new Scene_Credits());
        }

        public override void draw()
        {
            base.draw();
            Globals.SpriteBatchBegin("Scene_title.draw", DrawContext.Menu, SpriteSortMode.Deferred);
            // The version string is drawn at (12, 12) at 0.7 scale.
            Globals.SpriteBatch.DrawString(Globals.Fonts[(int)Fonts.FNT], Globals.current_version_string, Vector2.One * 12, Color.White, 0, Vector2.Zero, .7f, SpriteEffects.None, .5f);
            Globals.SpriteBatch.End();
        }

        public override void post_draw()
        {
            base.post_draw();
        }

        protected override void DrawBackTex()
        {
        }

        internal override void reset()
        {
            base.reset();
        }
    }
}
