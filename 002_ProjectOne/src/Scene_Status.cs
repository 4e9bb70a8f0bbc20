/*
 * Shows a status window for one party member, chosen by actor_index into members(). Paging does
 * not refresh the window; it pops this scene and pushes a fresh Scene_Status for the neighbouring
 * index, which rebuilds everything through start. Returning plays the cancel sound and pops after
 * the out-transition.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Common;
using RPG;

namespace ProjectOne
{
    class Scene_Status : Scene_Base
    {
        int actor_index;
        Game_Actor actor;
        Window_Status status_window;

        public override Screen_Type screen_type { get { return Screen_Type.MenuScreen; } }
        public override Scene_Type scene_type { get { return Scene_Type.Menu; } }

        public Scene_Status()
        {
            initialize(0);
        }

        public Scene_Status(int actor_index)
        {
            initialize(actor_index);
        }

        public void initialize(int actor_index)
        {
            this.actor_index = actor_index;
            start();
        }

        public override void start()
        {
            // The cast requires the member at actor_index to be a Game_Actor, and the index must
            // be within members().
            actor = (Game_Actor)Globals.game_party.members()[actor_index];

            status_window = new Window_Status(actor);
            status_window.transitionBehav = TransitionBehaviour.top;

            base.start();
        }

        public override void terminate()
        {
            status_window.Dispose();
            base.terminate();
        }

        public void next_actor()
        {
            // Wraps over members().Count with no extra slot. With 3 members, index 2 goes to 0.
            actor_index = ++actor_index % Globals.game_party.members().Count;
            // The current scene is replaced with no transition, so the new instance's constructor
            // redoes all setup for the new actor.
            Globals.scene_stack_pop_last();
            Globals.scene_stack_push(new Scene_Status(actor_index));
        }

        public void prev_actor()
        {
            // Stepping back adds Count - 1 before the modulo to avoid a negative index. With 3
            // members, 0 goes to 2.
            actor_index = (actor_index + Globals.game_party.members().Count - 1) % Globals.game_party.members().Count;
            Globals.scene_stack_pop_last();
            Globals.scene_stack_push(new Scene_Status(actor_index));
        }

        public override void Update()
        {
            base.Update();
            if (!transitioning)
            {
                // The window updates before the return and paging checks, all skipped during
                // transitions.
                status_window.Update();
                update_return_scene();

                if (Globals.Input.click(Command.PAGERIGHT))
                {
                    Globals.Sound.play_cursor();
                    next_actor();
                }
                else if (Globals.Input.click(Command.PAGELEFT))
                {
                    Globals.Sound.play_cursor();
                    prev_actor();
                }
            }
        }

        protected override void returnScene()
        {
            Globals.Sound.play_cancel();
            StartTransitionOut();
            onTransitionOutFinished = Globals.scene_stack_pop_last;
        }

        public override void post_draw()
        {
            base.post_draw();
        }
    }
}
