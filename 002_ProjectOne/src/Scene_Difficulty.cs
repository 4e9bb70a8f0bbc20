/*
 * Difficulty menu shown before a new game. A three-entry command window (easy, normal, hard) opens
 * with normal selected, and accepting an entry starts the game at that difficulty. Starting clears
 * the scene stack, pushes a map scene, fades and stops the old music, and lets the map start its
 * own. Cancelling through update_return_scene plays the cancel sound, fades all audio and pops
 * back to the previous scene.
 */
namespace ProjectOne
{
    class Scene_Difficulty : Scene_Base
    {
        Window_Command command_window;

        public override Screen_Type screen_type { get { return Screen_Type.MenuScreen; } }
        public override Scene_Type scene_type { get { return Scene_Type.Menu; } }

        public Scene_Difficulty()
        {
            start();
        }

        public override void start()
        {
            create_command_window();
            // Index 1 preselects normal.
            command_window.index = 1;
            post_start();
        }

        public override void post_start()
        {
            open_command_window();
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
            Globals.Sound.play_cancel();
            command_to_title();
        }

        public override void Update()
        {
            update_menu_background();
            command_window.Update();
            update_return_scene();
            if (Globals.Input.click(Command.ACCEPT))
            {
                command_new_game(command_window.index);
            }
        }

        void command_new_game(int index)
        {
            // Maps menu indices 0, 1 and 2 to difficulty -1, 0 and 1.
            Globals.game_options.Difficulty = index - 1;
            Globals.game_switches.is_free = true;
            // Clearing the stack first leaves the new map scene as the only scene on it.
            Globals.clear_stack();
            Globals.scene_stack_push(new Scene_Map());
            // The map scene is updated once so its first frame is in place while the music fades;
            // the map's own music starts once the old one is stopped.
            Globals.scene.Update();
            RPG.BGM.fade(1500);
            command_window.close();
            // Waits 40 frames while the window closes. Only then is the old music cut and
            // frame_count restarted at zero for the new game.
            Globals.Graphics.wait(40);
            Globals.Graphics.frame_count = 0;
            Globals.Sound.stop_BGM();
            Globals.game_map.autoplay();
            Globals.game_variables.game_version = 3820;
        }

        public void confirm_player_location()
        {
            // A start_map_id of 0 means no start location is set, and this is treated as an error.
            if (Globals.data_system.start_map_id == 0)
            { throw new System.Exception("Player start location not set."); }
        }

        public void update_menu_background()
        {
        }

        public void create_command_window()
        {
            var easy = Vocab.easy;
            var normal = Vocab.normal;
            var hard = Vocab.hard;
            string[] texts = { easy, normal, hard };
            command_window = new ProjectOne.Window_Command(172, texts, 1, 3, 4, 1);
            command_window.setXY((544 - command_window.rectangle.Width) / 2, (416 - command_window.rectangle.Height) / 2);
            // The window is fully open from the start, unlike the end menu's window, which begins
            // at openness 0.
            command_window.openness = 255;
        }

        public void dispose_command_window()
        {
            command_window.Dispose();
        }

        public void open_command_window()
        {
            command_window.open();
        }

        public void close_command_window()
        {
            command_window.close();
        }

        public override void command_to_title()
        {
            RPG.BGM.fade(800);
            RPG.BGS.fade(800);
            RPG.ME.fade(800);
            // The scene is popped before its window is closed.
            Globals.scene_stack_pop_last();
            close_command_window();
        }

        public void command_cancel()
        {
            Globals.Sound.play_decision();
            command_to_title();
        }

        protected override void DrawBackTex()
        {
        }
    }
}
