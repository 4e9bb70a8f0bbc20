/*
 * Stops background music and sound, then shows the "Attack1" animation image with a CPU hue shift
 * drawn into a render target of the same size. Every 30 updates the hue offset advances by 10
 * degrees, wrapping at 360, and the result is drawn at the top-left corner. Cancel goes back to
 * the title.
 */
using Common;
using Microsoft.Xna.Framework; using Microsoft.Xna.Framework.Graphics;

namespace ProjectOne
{
    class Scene_Test : Scene_Base
    {
        Texture2D tt;
        RenderTarget2D t1;
        int counter = 30;
        int delta = 0;

        protected override void returnScene()
        {
            command_to_title();
        }

        public override Screen_Type screen_type { get { return Screen_Type.MenuScreen; } }
        public override Scene_Type scene_type { get { return Scene_Type.Menu; } }

        public Scene_Test()
        {
            start();
        }

        public override void start()
        {
            Globals.Sound.stop_BGM();
            Globals.Sound.stop_BGS();
            tt = RPG.Cache.Animation("Attack1", 0);
            // The target matches the source texture, so the hue pass writes one output pixel per
            // input pixel.
            t1 = new RenderTarget2D(RPG.Cache.Device, tt.Width, tt.Height);
            RPG.ImageTools.ModifyHue_Cpu(delta, tt, ref t1);
        }

        public override void Update()
        {
            // The counter hits 0 every 30 updates. Delta runs 0, 10, …, 350 and then back to 0, so
            // a full cycle takes 36 steps, or 1080 updates.
            counter--;
            if (counter == 0)
            {
                counter = 30;
                delta = (delta + 10) % 360;
                RPG.ImageTools.ModifyHue_Cpu(delta, tt, ref t1);
            }
            base.Update();
        }

        public override void post_draw()
        {
            base.post_draw();
            // Immediate sort mode draws the render target as soon as Draw is called.
            Globals.SpriteBatchBegin("Scene_Test.post_draw", DrawContext.Map, SpriteSortMode.Immediate);
            Globals.SpriteBatch.Draw(t1, Vector2.Zero, Color.White);
            Globals.SpriteBatch.End();
        }
    }
}
