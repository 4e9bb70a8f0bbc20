/*
 * Shows a tactics window under a help window and gives them top and bottom transitions. While no
 * transition runs, each frame passes input to both windows, and cancel pops the scene once the
 * out-transition finishes.
 */
using Microsoft.Xna.Framework;
using RPG;
using Common;

namespace ProjectOne
{
    class Scene_Tactics : Scene_Base
    {
        Window_Help help_window;
        Window_Tactics tactics_window;

        public override Screen_Type screen_type { get { return Screen_Type.MenuScreen; } }
        public override Scene_Type scene_type { get { return Scene_Type.Menu; } }

        public Scene_Tactics()
        {
            initialize(0, 0);
        }

        public void initialize(int actor_index, int equip_index)
        {
            start();
        }

        public override void start()
        {
            help_window = new Window_Help();
            // Placed at y 56 below the help window and sized 544 by 360. The help window is given
            // both to the constructor and through the property.
            tactics_window = new Window_Tactics(0, 56 , 544, 360, help_window);
            tactics_window.help_window = help_window;
            tactics_window.active = true;
            
            help_window.transitionBehav = TransitionBehaviour.top;
            tactics_window.transitionBehav = TransitionBehaviour.bottom;
            base.start();
        }

        public override void Update()
        {
            // Input and window updates come before base.Update here, and none of them run during a
            // transition.
            if (!transitioning)
            {
                update_return_scene();
                tactics_window.Update();
                help_window.Update();
            }
            base.Update();
        }

        protected override void returnScene()
        {
            // Unlike the other menu scenes, no cancel sound is played before the out-transition.
            StartTransitionOut();
            onTransitionOutFinished = Globals.scene_stack_pop_last;
        }

        public override void terminate()
        {
            tactics_window.Dispose();
            help_window.Dispose();
            base.terminate();
        }
    }
}
