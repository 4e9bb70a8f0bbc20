/*
 * Full-screen credits scene. start loads the title image and the "CREDITS" lines from the credits
 * dictionary, and Update moves a scroll offset upward every frame and handles returning. draw
 * paints the title dimmed and centred on the 544x416 canvas, and post_draw draws, in its own
 * sprite batch, only the credit lines that can be on screen. Holding DOWN triples the scroll
 * speed.
 */
using Microsoft.Xna.Framework.Graphics;
using RPG;
using Microsoft.Xna.Framework;
using Common;
using System;

namespace ProjectOne
{
    class Scene_Credits : Scene_Base
    {
        protected float t { get { return (float)Globals.TotalGameTime.TotalSeconds + Globals.timeoffset; } }
        float start_t;
        float flash_duration = 12;
        float speed = 25;
        string[] creditLines;
        Texture2D title;
        float y_scrolling;

        public override Screen_Type screen_type { get { return Screen_Type.FullScreen; } }
        public override Scene_Type scene_type { get { return Scene_Type.Menu; } }

        public Scene_Credits()
        {
            start();
            // The scene's start time is captured only after start has loaded its resources.
            start_t = t;
        }

        public override void terminate()
        {
            base.terminate();
        }

        public override void start()
        {
            title = Cache.System("Title");
            var dictionary = Cache.LoadDictionary(Paths.Credits, Paths.Credits_en);
            creditLines = dictionary["CREDITS"];
        }

        protected override void returnScene()
        {
            Globals.scene_stack_pop_last();
        }

        public override void post_start()
        {
        }

        public override void pre_terminate()
        {
        }

        public override void Update()
        {
            // Assumes 60 updates a second: at speed 25 the offset falls by about 0.42 px per
            // frame, and at 75 by 1.25 px. The speed chosen below only takes effect on the next
            // frame.
            y_scrolling -= 1 / 60f * speed;
            if (Globals.Input.press(Command.DOWN))
            {
                speed = 75;
                flash_duration = 36;
            }
            else
            {
                speed = 25;
                flash_duration = 12;
            }
            update_return_scene();
        }

        public override void draw()
        {
            if (Constants.FrameBufferScaling)
            { Globals.Device.Clear(Color.Black); }
            Globals.SpriteBatchBegin("SCredits.draw", DrawContext.Menu, SpriteSortMode.Deferred, BlendState.AlphaBlend);
            Globals.SpriteBatch.Draw(title, (new Vector2(544 - title.Width, 416 - title.Height) / 2), null, Color.DarkSlateGray);
            Globals.SpriteBatch.End();
            base.draw();
        }

        public override void post_draw()
        {
            Globals.SpriteBatchBegin("SCredits.post_draw", DrawContext.Menu, SpriteSortMode.Deferred, BlendState.AlphaBlend);
            DrawCredits();
            Globals.SpriteBatch.End();
        }

        private void DrawCredits()
        {
            var y_offset = (int)(y_scrolling + Globals.renderSize.Y / 2);
            var position = new Vector2();
            // Index of the first line that can still be visible, with rows 32 px apart. For
            // y_offset -100 this is (int)(-1 + 3.125) = 2. Fourteen indices are drawn from there,
            // clipped to the bounds of the array.
            var displayMinIndex = (int)(-1 - (y_offset / 32f));
            var displayMaxIndex = displayMinIndex + 13 + 1;
            position.X = 272;
            for (var i = Math.Max(0, displayMinIndex); i < Math.Min(displayMaxIndex, creditLines.Length); i++)
            {
                position.Y = y_offset + i * 32;
                var origin = Globals.Fonts[0].MeasureString(creditLines[i]);
                // Using half the measured string size as the origin centres each line on x 272,
                // the middle of the 544-wide canvas, and on its row's y.
                Globals.SpriteBatch.DrawString(Globals.Fonts[0], creditLines[i], position, Color.White, 0, origin / 2f, 1f, SpriteEffects.None, 0.5f);
            }
        }
    }
}
