/*
 * Game-over scene. start stops the BGS and BGM, plays the system's game-over ME, starts a
 * 120-frame transition and creates a sprite with the "GameOver" system image. Accept or the return
 * input sends the player to the title. terminate disposes the sprite and releases the cached
 * image.
 */
using Microsoft.Xna.Framework.Graphics;
using RPG;

namespace ProjectOne
{
    class Scene_Gameover : Scene_Base
    {
        Sprite sprite;

        protected override void returnScene()
        {
            command_to_title();
        }
        public override Screen_Type screen_type { get { return Screen_Type.MenuScreen; } }
        public override Scene_Type scene_type { get { return Scene_Type.Menu; } }

        public Scene_Gameover()
        {
            start();
        }

        public override void start()
        {
            Globals.Sound.stop_BGS();
            Globals.Sound.stop_BGM();
            ((RPG.AudioFile)Globals.data_system.gameover_me).play();
            Globals.Graphics.transition(120);
            create_gameover_graphic();
        }

        public override void terminate()
        {
            dispose_gameover_graphic();
            base.terminate();
        }

        public override void Update()
        {
            update_return_scene();
            if (Globals.Input.click(Command.ACCEPT)) { returnScene(); }
        }

        /// <summary>
        /// Empty override, so the base transition is not performed here; start begins its own
        /// transition instead.
        /// </summary>
        public override void perform_transition()
        {
        }

        // Gameover時の背景
        public void create_gameover_graphic()
        {
            sprite = new Sprite();
            sprite.bitmap = Cache.System("GameOver");
        }

        public void dispose_gameover_graphic()
        {
            sprite.dispose();
            // Releases the cached image loaded through Cache.System in create_gameover_graphic.
            Cache.ReleaseSystem("GameOver");
        }

        public override void post_draw()
        {
            Globals.SpriteBatchBegin(
                "Scene_Gameover.post_draw",
                DrawContext.Menu,
                SpriteSortMode.Deferred);
            // Set on every draw, placing the game-over image at depth 199.
            sprite.z = 199;
            sprite.Draw(0);
            Globals.SpriteBatch.End();
        }

        public override void post_start()
        {
        }

        public override void pre_terminate()
        {
        }
    }
}
