/*
 * Shows a swipeable gallery of ten promo images, loaded as "Promo/Promo 1" to "Promo/Promo 10" and
 * scaled to fit the render area without enlargement. A command window lists the numbers 1–10. When
 * its selection changes, every other picture is reset off-screen, the chosen picture slides and
 * fades in from one side, and the previous one slides and fades out the other way. The window
 * stays inactive until the new picture is fully opaque. terminate disposes the window and releases
 * each cached image.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using RPG;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ProjectOne
{
    class Scene_Promo : Scene_Base
    {
        protected override void returnScene()
        {
            command_to_title();
        }
        public override Screen_Type screen_type
        {
            get { return Screen_Type.MenuScreen; }
        }
        public override Scene_Type scene_type
        {
            get { return Scene_Type.Menu; }
        }
        /// <summary>
        /// Count of pictures loaded and of command entries. The window shows at most 9 rows at
        /// once.
        /// </summary>
        private const int max_promo_pics = 10;
        private List<Sprite> promo_pictures;
        private List<string> commands;
        private Window_Command command_window;
        private int last_index;
        /// <summary>
        /// Texture name format. Slot i loads number i + 1, for example "Promo/Promo 1" for slot 0.
        /// </summary>
        private const string sf = "Promo/Promo {0}";
        public Scene_Promo()
        {
            start();
        }
        /// <summary>
        /// Starts a 120-frame screen transition, builds pictures and commands in matching order,
        /// and sets changed so the first Update runs update_selected.
        /// </summary>
        public override void start()
        {
            Globals.Graphics.transition(120);
            commands = new List<string>();
            create_promo_graphic();
            command_window = new Window_Command(544, commands.ToArray(), Math.Min(9, max_promo_pics), 1, 24);
            command_window.index = 0;
            command_window.changed = true;
        }
        public override void terminate()
        {
            command_window.Dispose();
            dispose_promo_graphic();
            base.terminate();
        }
        /// <summary>
        /// While the selected picture is below full opacity, it gains 5 per frame and the previous
        /// one loses 5. Its x moves from one render width off-screen to the centred x in proportion
        /// to its opacity. Moving back to a lower index brings it in from the left and pushes the
        /// old picture right; moving forward does the opposite. At full opacity last_index catches
        /// up and input is re-enabled.
        /// </summary>
        public override void Update()
        {
            command_window.Update();
            if (command_window.changed) {
                update_selected();
                command_window.changed = false;
            }
            
            if (promo_pictures[command_window.index].opacity != 255)
            {
                this.command_window.active = false;
                promo_pictures[command_window.index].opacity += 5;
                promo_pictures[last_index].opacity -= 5;
                Sprite selected_sprite = promo_pictures[command_window.index];
                float selected_zoom = calc_zoom(selected_sprite);
                int w_diff_sel = (int)(Globals.renderSize.X - (selected_sprite.width * selected_zoom));
                int selected_new_pos = w_diff_sel / 2;
                float alpha = (float)this.promo_pictures[command_window.index].opacity / 255f;
                if (last_index > command_window.index)
                {
                    selected_sprite.x = (int)MathHelper.Lerp(-(Globals.renderSize.X) + (w_diff_sel / 2), selected_new_pos, alpha);
                    Sprite last_sprite = promo_pictures[last_index];
                    float last_zoom = calc_zoom(last_sprite);
                    int w_diff_last = (int)(Globals.renderSize.X - (last_sprite.width * last_zoom));
                    last_sprite.x = (int)(selected_sprite.x + (selected_sprite.width * selected_zoom) + (w_diff_sel / 2) + (w_diff_last / 2));
                }
                else
                {
                    selected_sprite.x = (int)MathHelper.Lerp(Globals.renderSize.X + (w_diff_sel / 2), selected_new_pos, alpha);
                    Sprite last_sprite = promo_pictures[last_index];
                    float last_zoom = calc_zoom(last_sprite);
                    int w_diff_last = (int)(Globals.renderSize.X - (last_sprite.width * last_zoom));
                    last_sprite.x = (int)(selected_sprite.x - (w_diff_sel / 2) - (last_sprite.width * last_zoom) - (w_diff_last / 2));
                }
            }
            else {
                last_index = command_window.index;
                this.command_window.active = true;
            }
            update_return_scene();
        }
        /// <summary>
        /// Fit factor, capped at 1 so images are only shrunk. For example, a 1088×832 image on a
        /// 544×416 area gives 0.5.
        /// </summary>
        float calc_zoom(Sprite sprite)
        {
            return Math.Min(1, Math.Min((float)Globals.renderSize.X / (float)sprite.width, (float)Globals.renderSize.Y / (float)sprite.height));
        }
        /// <summary>
        /// Advances the window selection, wrapping from 9 back to 0.
        /// </summary>
        void next_picture() {
            command_window.index = (command_window.index + 1 + max_promo_pics) % max_promo_pics;
        }
        /// <summary>
        /// Every picture except the previous one is hidden at x = −(scaled width) − (renderSize.X −
        /// scaled width), which always comes to −renderSize.X.
        /// </summary>
        void update_selected()
        {
            for (int i = 0; i < max_promo_pics; i++)
            {
                if (last_index != i)
                {
                    Sprite sprite = promo_pictures[i];
                    float zoom = calc_zoom(sprite);
                    int pos = (int)(Globals.renderSize.X - (sprite.width * zoom));
                    sprite.x = (int)(-(sprite.width * zoom) - (pos));
                    sprite.opacity = 0;
                }
            }
        }
        /// <summary>
        /// Empty override. start calls Globals.Graphics.transition itself.
        /// </summary>
        public override void perform_transition()
        {
        }
        /// <summary>
        /// Each picture's zoom is stored as a percentage, and it is centred in both directions. Its
        /// command label is added in the same pass so window index i matches picture i.
        /// </summary>
        public void create_promo_graphic()
        {
            this.promo_pictures = new List<Sprite>();
            for (int i = 0; i < max_promo_pics; i++)
            {
                Sprite graphic = new Sprite();
                
                graphic.bitmap = Cache.System(string.Format(sf, i + 1));
                float z = calc_zoom(graphic);
                commands.Add(string.Format("{0}", i + 1));
                graphic.zoom_x = graphic.zoom_y = z * 100;
                graphic.x = (int)((Globals.renderSize.X - (graphic.width * z)) / 2);
                graphic.y = (int)((Globals.renderSize.Y - (graphic.height * z)) / 2);
                graphic.update();
                promo_pictures.Add(graphic);
            }
        }

        /// <summary>
        /// Releases each cache entry under the same name it was loaded with.
        /// </summary>
        public void dispose_promo_graphic()
        {
            for (int i = 0; i < max_promo_pics; i++)
            {
                promo_pictures[i].dispose();
                Cache.ReleaseSystem(string.Format(sf, i + 1));
            }
            promo_pictures.Clear();
        }

        /// <summary>
        /// Pictures are drawn in the map context first, then the window is drawn in a separate
        /// menu-context batch on top.
        /// </summary>
        public override void post_draw()
        {
            Globals.SpriteBatchBegin(nameof(Scene_Promo) + "." + nameof(post_draw) + "0", DrawContext.Map, SpriteSortMode.Deferred);
            foreach (Sprite sprite in promo_pictures)
                sprite.Draw(0);
            Globals.SpriteBatch.End();
            Globals.SpriteBatchBegin(nameof(Scene_Promo) + "." + nameof(post_draw) + "1", DrawContext.Menu, SpriteSortMode.Deferred);
            command_window.Draw();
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
