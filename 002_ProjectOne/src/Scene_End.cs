/*
 * Confirmation menu with "to title" and "cancel" entries. Accepting an enabled entry either runs
 * the inherited command_to_title or plays the decision sound and pops this scene; accepting a
 * disabled entry only plays the buzzer. The "to title" entry is disabled while the
 * disable_to_title switch is set. The window is created closed and opened in post_start, which
 * start calls right away.
 */
namespace ProjectOne
{
    class Scene_End : Scene_Base
    {
        Window_Command command_window;

        protected override void returnScene()
        {
            Globals.scene_stack_pop_last();
        }

        public override Screen_Type screen_type { get { return Screen_Type.MenuScreen; } }
        public override Scene_Type scene_type { get { return Scene_Type.Menu; } }

        public Scene_End()
        {
            start();
        }

        public override void start()
        {
            create_command_window();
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
        public void return_scene()
        {
            Globals.scene_stack_pop_last();
        }

        public override void Update()
        {
            command_window.Update();
            update_return_scene();
            if (Globals.Input.click(Command.ACCEPT))
            {
                // enabledChoices follows the order of texts: index 0 is "to title" and index 1 is
                // "cancel".
                if (command_window.enabledChoices[command_window.index])
                {
                    switch (command_window.index)
                    {
                        case 0: command_to_title(); break;
                        case 1: command_cancel(); break;
                    }
                }
                else
                {
                    Globals.Sound.play_buzzer();
                }
            }
        }

        public void create_command_window()
        {
            var to_title = Vocab.to_title;
            var cancel = Vocab.cancel;
            string[] texts = { to_title, cancel };
            command_window = new ProjectOne.Window_Command(172, texts);
            if (Globals.game_switches.disable_to_title)
            {
                // Greying out the entry still lets the cursor reach it; selecting it only triggers
                // the buzzer branch in Update.
                command_window.enabledChoices[0] = false;
            }
            command_window.setXY((544 - command_window.rectangle.Width) / 2, (416 - command_window.rectangle.Height) / 2);
            // The window is created fully closed, and open_command_window opens it during start.
            command_window.openness = 0;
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
        public void command_cancel()
        {
            Globals.Sound.play_decision();
            return_scene();
        }
    }
}
