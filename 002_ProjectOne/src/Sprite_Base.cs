/*
 * Plays a cell animation on top of a sprite and fades a flash colour over it. start_animation
 * clears any earlier animation, loads the two animation sheets, creates a pool of 15 hidden cell
 * sprites and picks an origin point. After that, update counts animation_duration down and calls
 * update_animation every fourth tick; that method places the cell sprites for the current frame
 * and fires the frame's timings. When the count runs out, the animation and its sprites are
 * disposed. Draw renders the cell sprites, then the sprite itself, then the flash overlay; outside
 * battle it sends additive cells to a shared list instead of drawing them.
 */
using System.Collections.Generic;
using RPG;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Color;

namespace ProjectOne
{
    class Sprite_Base : Sprite
    {
        internal global::RPG.Animation animation;
        private bool animation_mirror;
        private Texture2D animation_bitmap1;
        private Texture2D animation_bitmap2;
        /// <summary>
        /// When false, start_animation creates no cell sprites and animation_set_sprites finds an
        /// empty pool, so nothing is drawn for the animation.
        /// </summary>
        private bool use_sprite = true;
        private Texture2D flashTex;
        private bool flashDrawing;
        private Color flash_color;
        private int flash_duration;
        private int animation_ox;
        private int animation_oy;
        /// <summary>
        /// Counts down once per update from frame_max * 4 + 1, so each animation frame lasts four
        /// updates.
        /// </summary>
        private int animation_duration;
        protected List<Sprite> animation_sprites;
        public Sprite_Base()
        {
            initialize();
        }
        public Sprite_Base(Rectangle viewport)
        {
            initialize(viewport);
        }
        public override void initialize()
        {
            base.initialize();
            use_sprite = true;
            animation_duration = 0;
        }

        public override void initialize(Rectangle viewport)
        {
            base.initialize(viewport);
            use_sprite = true;
            animation_duration = 0;
        }

        public override void dispose()
        {
            flashTex = null;
            base.dispose();
            dispose_animation();
        }

        public override void update()
        {
            base.update();
            if (animation != null)
            {
                // Decrementing before the test means the first update after start_animation lands
                // on a multiple of four and shows frame 0 at once.
                animation_duration--;
                if (animation_duration % 4 == 0)
                    update_animation();
            }
        }

        public virtual bool isAnimation { get { return animation != null; } }

        public void start_animation(RPG.Animation animation)
        {
            start_animation(animation, false);
        }

        public void start_animation(RPG.Animation animation, bool mirror)
        {
            // Any running animation and flash are ended first, so old cell sprites are disposed
            // before new ones are made, including when null is passed.
            dispose_animation();
            this.animation = animation;
            if (animation == null)
            {
                return;
            }
            animation_mirror = mirror;
            // With frame_max 3 the count starts at 13. The updates that reach 12, 8 and 4 show
            // frames 0, 1 and 2, and the one that reaches 0 ends the animation.
            animation_duration = animation.frame_max * 4 + 1;
            load_animation_bitmap();
            animation_sprites = new List<Sprite>();
            if (use_sprite)
            {
                // One sprite per cell slot; animation_set_sprites reads the same 15 slots from
                // each frame's cell data.
                for (int i = 0; i < 15; i++)
                {
                    var s = new Sprite(viewport);
                    s.visible = false;
                    animation_sprites.Add(s);
                }
            }
            // Position 3 outside battle centres the animation on the viewport, or on the whole map
            // area when the viewport has zero area, rather than on this sprite.
            if (this.animation.position == 3 && !Globals.game_temp.in_battle)
            {
                if (viewport.Width * viewport.Height == 0)
                {
                    animation_ox = Globals.mapMaxWidth / 2;
                    animation_oy = Globals.mapMaxHeight / 2;
                }
                else
                {
                    animation_ox = viewport.Width / 2;
                    animation_oy = viewport.Height / 2;
                }
                return;
            }
            // Otherwise the origin is the sprite's centre in viewport terms, found by undoing its
            // origin offset. Position 0 lifts it to the top edge, 2 drops it to the bottom edge,
            // and any other value keeps the centre.
            animation_ox = x - (int)oPos.X + width / 2;
            animation_oy = y - (int)oPos.Y + height / 2;
            if (animation.position == 0)
            {
                animation_oy -= height / 2;
                return;
            }
            if (animation.position == 2)
            {
                animation_oy += height / 2;
            }
        }

        public void load_animation_bitmap()
        {
            string animation1_name = animation.animation1_name;
            int animation1_hue = animation.animation1_hue;
            string animation2_name = animation.animation2_name;
            int animation2_hue = animation.animation2_hue;
            animation_bitmap1 = RPG.Cache.Animation(animation1_name, animation1_hue);
            animation_bitmap2 = RPG.Cache.Animation(animation2_name, animation2_hue);
        }

        public void dispose_animation()
        {
            stop_flash();
            if (animation_sprites != null)
            {
                foreach (Sprite s in animation_sprites)
                    s.dispose();
                animation_sprites.Clear();
                animation_sprites = null;
                animation = null;
            }
            // The sheets come from RPG.Cache and are only dereferenced here.
            animation_bitmap1 = null;
            animation_bitmap2 = null;
        }

        private void stop_flash()
        {
            if (flash_duration == 0)
            {
                return;
            }
            flash_duration = 0;
            flash_color.A = 0;
            flash_color.R = 0;
            flash_color.G = 0;
            flash_color.B = 0;
        }

        public void update_animation()
        {
            if (animation_duration > 0)
            {
                // Turns the remaining count back into a frame: with frame_max 3 and 8 remaining, 3
                // - 11/4 = 1. Timings for this index run once, because each multiple of four is
                // reached by one update.
                int frame_index = animation.frame_max - (animation_duration + 3) / 4;
                animation_set_sprites(animation.frames[frame_index]);
                foreach (Timing current in animation.timings)
                {
                    if (current.frame == frame_index)
                    {
                        animation_process_timing(current);
                    }
                }
                update_flash();
                return;
            }
            // A count of zero or less means the last frame has already been shown.
            dispose_animation();
        }

        public void animation_set_sprites(Frame frame)
        {
            Table cell_data = frame.cell_data;
            for (int i = 0; i < 15; i++)
            {
                // The pool can hold fewer than 15 sprites, or none when use_sprite is false.
                if (animation_sprites.Count >= i + 1)
                {
                    Sprite sprite = animation_sprites[i];
                    if (sprite != null)
                    {
                        // By its second index, each cell's row in cell_data holds the pattern (-1
                        // for an empty cell), the x and y offsets, zoom, angle, a mirror flag,
                        // opacity and blend type.
                        int? pattern = new int?(cell_data[i, 0, 0]);
                        int pattern2 = -1;
                        if (pattern.HasValue)
                            pattern2 = pattern.Value;
                        if (pattern2 == -1)
                        {
                            sprite.visible = false;
                        }
                        else
                        {
                            // Patterns below 100 come from the first sheet and 100 or more from
                            // the second; pattern % 100 is the cell on that sheet.
                            if (pattern2 < 100)
                            {
                                sprite.bitmap = animation_bitmap1;
                            }
                            else
                            {
                                sprite.bitmap = animation_bitmap2;
                            }
                            sprite.visible = true;
                            // Mirroring flips the x offset, the angle (30 becomes 330) and the
                            // cell's own mirror flag.
                            if (animation_mirror)
                            {
                                sprite.x = animation_ox - cell_data[i, 1, 0];
                                sprite.y = animation_oy + cell_data[i, 2, 0];
                                sprite.angle = (360 - cell_data[i, 4, 0]);
                                sprite.mirror = (cell_data[i, 5, 0] == 0);
                            }
                            else
                            {
                                sprite.x = animation_ox + cell_data[i, 1, 0];
                                sprite.y = animation_oy + cell_data[i, 2, 0];
                                sprite.angle = (cell_data[i, 4, 0]);
                                sprite.mirror = (cell_data[i, 5, 0] == 1);
                            }
                            // Outside battle each later slot is layered one step higher than the
                            // one before.
                            sprite.z = Globals.game_temp.in_battle ? 180 : 180 + i;
                            if (Constants.FullScaleAnimations)
                            {
                                // Sheets are five 192-pixel cells wide. Pattern 107 uses the
                                // second sheet at column 2, row 1, so its source starts at (384,
                                // 192).
                                sprite.src_rect = new Rectangle((pattern2 % 5) * 192,
                                      ((pattern2 % 100) / 5) * 192, 192, 192);
                                sprite.oPos.X = 96f;
                                sprite.oPos.Y = 96f;
                                sprite.zoom_x = cell_data[i, 3, 0];
                                sprite.zoom_y = cell_data[i, 3, 0];
                            }
                            else
                            {
                                // Half-size variant: the same grid at 96-pixel cells, with zoom
                                // doubled to make up for the halved cells.
                                sprite.src_rect = new Rectangle((pattern2 % 5) * 192 / 2,
                                      ((pattern2 % 100) / 5) * 192 / 2, 96, 96);
                                sprite.oPos.X = 48f;
                                sprite.oPos.Y = 48f;
                                sprite.zoom_x = cell_data[i, 3, 0] * 2;
                                sprite.zoom_y = cell_data[i, 3, 0] * 2;
                            }
                            // Cell opacity is scaled by this sprite's own opacity, so a cell at
                            // 255 on a sprite at 128 draws at 128.
                            sprite.opacity = (byte)((double)cell_data[i, 6, 0] * opacity / 255.0);
                            sprite.blend_type = cell_data[i, 7, 0];
                        }
                    }
                }
            }
        }

        public void animation_process_timing(Timing timing)
        {
            if (timing.SE != null)
            {
                timing.SE.play();
            }
            // Scope 1 flashes this sprite. Scope 2 flashes the whole screen, through the battle
            // helper in a battle scene or through the map screen with the duration doubled. Any
            // other scope only plays the sound.
            switch (timing.flash_scope)
            {
                case 1:
                    flash(timing.flash_color.toColor(), timing.flash_duration);
                    return;
                case 2:
                    // The screen flash is skipped when the viewport has zero area or no scene is
                    // set.
                    if (viewport.Area() > 0)
                    {
                        if (Globals.scene != null)
                        {
                            if (Globals.scene.GetType() == typeof(Scene_Battle))
                            {
                                BattleScreenHelper.start_flash(timing.flash_color.toColor(), timing.flash_duration);
                            }
                            else
                            {
                                Globals.game_map.screen.start_flash(timing.flash_color.Clone, timing.flash_duration << 1);
                            }
                        }
                    }
                    return;
            }
        }

        public void flash(Color color, int duration)
        {
        }

        public void update_flash()
        {
            // Each tick scales every channel by (d-1)/d, a straight fade to zero: alpha 200 over 4
            // ticks goes 150, 100, 50, 0.
            if (flash_duration >= 1)
            {
                double d = (double)flash_duration;
                flash_color.A = (byte)((double)flash_color.A * (d - 1.0) / d);
                flash_color.R = (byte)((double)flash_color.R * (d - 1.0) / d);
                flash_color.G = (byte)((double)flash_color.G * (d - 1.0) / d);
                flash_color.B = (byte)((double)flash_color.B * (d - 1.0) / d);
                flash_duration--;
            }
        }

        public override void Draw(int shake)
        {
            if (isAnimation && animation_sprites != null)
            {
                foreach (Sprite sprite in animation_sprites)
                {
                    if (sprite.bitmap != null)
                    {
                        // In battle every cell is drawn directly. Elsewhere, normal cells are
                        // drawn, additive ones (blend type 1) are queued on
                        // AdditiveBlendingSpriteList, and other blend types are not drawn.
                        if (Globals.game_temp.in_battle || sprite.blend_type == 0)
                            sprite.Draw(shake);
                        else if (sprite.blend_type == 1)
                            Globals.AdditiveBlendingSpriteList.Add(sprite);
                    }
                }
            }
            base.Draw(shake);
            // Sprite flash
            if (flash_duration >= 1 && flashTex != null)
            {
                // Layer depth combines z with y as a fraction of the back-buffer height, divided
                // by 200 and raised by 0.0001; the whole-texture branch below uses plain z / 200.
                float l_z = (z + (float)y / Globals.Device.PresentationParameters.BackBufferHeight) / 200f + 0.0001f;
                if (src_rect.Width != 0 && src_rect.Height != 0)
                {
                    Globals.SpriteBatch.Draw(flashTex, draw_pos, src_rect, flash_color, rotation, oPos, zoomV, spriteEffect, l_z);
                }
                else
                {
                    Globals.SpriteBatch.Draw(flashTex, draw_pos, null, flash_color, rotation, oPos, zoomV, spriteEffect, z / 200f);
                }
            }


        }
    }
}
