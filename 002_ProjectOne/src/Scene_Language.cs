/*
 * Shows a language picker with a title box above it and a box below it that names the highlighted
 * language. Confirming saves the choice to preferences and reloads the font and vocabulary. When
 * the language really changed and the scene underneath is the map or the extras screen, the game
 * restarts. When reached from loading (from_loading), backing out is refused and the language
 * files are always reloaded on confirm. The scene turns on the touch override while it is open and
 * turns it off again on confirm.
 */
using System;
using Microsoft.Xna.Framework;
using Common;
using RPG;

namespace ProjectOne
{
    class Scene_Language : Scene_StartupBase
    {
        private Window_Language language_window;
        private Window_Help top_help_window;
        private Window_Help bot_help_window;
        /// <summary>
        /// When true, the scene cannot be cancelled, and confirming always reloads the language.
        /// </summary>
        private bool from_loading;
        
        public Scene_Language(bool from_loading)
        {
            this.from_loading = from_loading;
			start();
        }
        
		public override void start()
		{
            create_language_window();
			post_start();
		}

		public override void post_start()
		{
		}

		public override void pre_terminate()
		{
			close_command_window();
		}

		public override void terminate()
        {
            dispose_command_window();
            base.terminate();
        }

        protected override void returnScene()
        {
            // During loading there is no scene to go back to, so cancel only plays the buzzer.
            if (from_loading)
            {
                Globals.Sound.play_buzzer();
            }
            else
            {
                Globals.Sound.play_cancel();
                Globals.scene_stack_pop_last();
            }
        }
        
        public override void Update()
        {
			update_menu_background();
            language_window.Update();
            update_return_scene();
            if (language_window.changed)
            {
                // A trailing asterisk marks the language that matches autodetect_language_id.
                if (language_window.index == language_window.autodetect_language_id)
                    bot_help_window.set_text(global::RPG.Preferences.all_language_names[language_window.index] + "*", 1);
                else
                    bot_help_window.set_text(global::RPG.Preferences.all_language_names[language_window.index], 1);
                language_window.changed = false;
            }
            if (Globals.Input.click(Command.ACCEPT) || language_window.confirmed_via_touch)
            {
                language_window.confirmed_via_touch = false;
                Globals.Sound.play_decision();

                int old_favored = global::RPG.Preferences.instance.favored_language;
                // favored_language is 1-based, with 0 meaning unset, so list index 2 is stored as
                // 3 and maps back to all_languages[2].
                int new_favored = language_window.index + 1;
                // The reload also runs when a beta language other than "none" is set, even if the
                // player picked the current language again.
                if (new_favored != old_favored || from_loading || (Game_Temp.vocab_beta_lang != null && Game_Temp.vocab_beta_lang != "none"))
                {
                    global::RPG.Preferences.instance.favored_language = new_favored;
                    // The autodetect flag is true only if the system culture maps to the chosen
                    // language.
                    global::RPG.Preferences.instance.favored_language_autodetect = 
                            global::RPG.Preferences.CultureToSupportedCulture() == global::RPG.Preferences.all_languages[new_favored-1];
                    global::RPG.Preferences.Save();
                    // Vocab.lang must be set before the font and vocabulary reload, since both are
                    // reloaded for the new language.
                    Vocab.lang = global::RPG.Preferences.active_language_string;
					Globals.LoadFont();
                    Vocab.Load(true);
                }

                Globals.scene_stack_pop_last();
				Globals.Input.override_touch_system = false; //Disable now that looks done..
                
                if (new_favored != old_favored || (Game_Temp.vocab_beta_lang != null && Game_Temp.vocab_beta_lang != "none"))
                { 
                    // After the pop, Globals.scene is the scene underneath. If the map or extras
                    // screen is showing, the game restarts to apply the new language.
                    if (Globals.scene is Scene_Extra || Globals.scene is Scene_Map)
                    {          
                        ApplicationUtilities.restart_game(true);
                    }
                }
            }
        }
        
        public void confirm_player_location()
        {
            // Throws if the system data has no start map (start_map_id of 0).
            if (Globals.data_system.start_map_id == 0)
                throw new Exception("Player start location not set.");
        }

		public void update_menu_background()
		{
		}

        public void create_language_window()
        {
            language_window = new Window_Language();
            language_window.center();
            language_window.openness = 255;
            // A stored value of 0 or less means no language has been chosen yet, so the cursor
            // starts on the first entry.
            if (global::RPG.Preferences.instance.favored_language > 0)
                language_window.index = global::RPG.Preferences.instance.favored_language-1;
            else
                language_window.index = 0;
            
            Rectangle lwr = language_window.rectangle;
            // Both help boxes are 56 pixels high and share the picker's X and width, one placed
            // just above it and the other just below.
            top_help_window = new Window_Help(new Rectangle(lwr.X, lwr.Y - 56, lwr.Width, 56));
            top_help_window.openness = 255;
            top_help_window.set_text(Vocab.language, 1);
            bot_help_window = new Window_Help(new Rectangle(lwr.X, lwr.Bottom, lwr.Width, 56));
            bot_help_window.openness = 255;
            if (language_window.index == language_window.autodetect_language_id)
                bot_help_window.set_text(global::RPG.Preferences.all_language_names[language_window.index] + "*", 1);
            else
                bot_help_window.set_text(global::RPG.Preferences.all_language_names[language_window.index], 1);
			Globals.Input.override_touch_system = true; //Enable Floating Button Close Window, to avoid back key instant exit
        }
        
        public void dispose_command_window()
        {
            language_window.Dispose();
        }
                
        public void open_command_window()
        {
            language_window.open();
        }
        
        public void close_command_window()
        {
            language_window.close();
        }
        
        public override void command_to_title() { }

        /// <summary>
        /// Cancelling through this command only plays the buzzer.
        /// </summary>
        public void command_cancel()
        {
            Globals.Sound.play_buzzer();
        }

        protected override void DrawBackTex() { }
    }
}
