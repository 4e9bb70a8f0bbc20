/*
 * Drives a battle sprite from its Game_Battler each frame. It follows the battler's screen
 * position and reloads the battler graphic when its name or hue changes. It also turns one-shot
 * flags on the battler into timed visual effects. update() runs the base update, then position and
 * bitmap, then effect setup, then one effect frame, so an effect chosen this frame already plays
 * its first step. With no battler, update() clears the bitmap and does nothing else.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectOne
{
    class Sprite_Battler : Sprite_Base
    {
        /// <summary>
        /// Effect codes stored in effect_type; update_effect dispatches on them, and 0 means no
        /// effect.
        /// </summary>
        public const int WHITEN = 1;
        public const int BLINK = 2;
        public const int APPEAR = 3;
        public const int DISAPPEAR = 4;
        public const int COLLAPSE = 5;

        public Game_Battler battler;
        /// <summary>
        /// Tracks whether an APPEAR has run and no DISAPPEAR or COLLAPSE has run since, so those
        /// effects fire only on a change.
        /// </summary>
        bool battler_visible;
        int effect_type, effect_duration;
        /// <summary>
        /// Cached copies of the last loaded name and hue; update_battler_bitmap reloads only when
        /// the battler's values differ from these.
        /// </summary>
        string battler_name;
        int battler_hue;

        public Sprite_Battler(Rectangle viewport) {
            initialize(viewport, null);
        }

        public Sprite_Battler(Rectangle viewport, Game_Battler battler) {
            initialize(viewport, battler);
        }

        public void initialize(Rectangle viewport, Game_Battler battler) {
            base.initialize(viewport);
            this.battler = battler;
            battler_visible = false;
            effect_type = 0;
            effect_duration = 0;
        }

        public override void update() {
            base.update();
            if (battler == null) {
                bitmap = null;
                return;
            }
            if (battler.use_sprite) {
                x = battler.screen_x;
                y = battler.screen_y;
                // Maps screen y into a depth from 50 to 100 across a 416-pixel-high screen, so
                // lower battlers sort in front: y=208 gives 25+50=75.
                z = (int)(y / 416f * 50f) + 50;
                update_battler_bitmap();
            }
            setup_new_effect();
            update_effect();
            bitmapColor = Color.White;
        }

        public void update_battler_bitmap() {
            if (battler.battler_name != battler_name || battler.battler_hue != battler_hue) {
                battler_name = battler.battler_name;
                battler_hue = battler.battler_hue;
                bitmap = RPG.Cache.Battler(battler_name, battler_hue);
                int cw = bitmap.Width;
                int ch = bitmap.Height;
                // The origin is the bottom centre of the image, so screen_x/screen_y mark the
                // battler's feet.
                oPos.X = cw / 2;
                oPos.Y = ch;
                // A battler that is already dead or hidden when its graphic loads starts fully
                // transparent, rather than showing until an effect hides it.
                if (battler.dead || battler.hidden) {
                    opacity = 0;
                }
            }
        }

        public void setup_new_effect() {
            // The checks run in order and each one overwrites effect_type and effect_duration, so
            // when several fire in one frame the later one wins and COLLAPSE beats all. The flags
            // are cleared here so each request plays once.
            if (battler.white_flash) {
                effect_type = WHITEN;
                effect_duration = 16;
                battler.white_flash = false;
            }
            if (battler.blink) {
                effect_type = BLINK;
                effect_duration = 20;
                battler.blink = false;
            }
            if (!battler_visible && battler.exist) {
                effect_type = APPEAR;
                effect_duration = 16;
                battler_visible = true;
            }
            if (battler_visible && battler.hidden) {
                effect_type = DISAPPEAR;
                effect_duration = 32;
                battler_visible = false;
            }
            if (battler.collapse) {
                effect_type = COLLAPSE;
                effect_duration = 48;
                battler.collapse = false;
                battler_visible = false;
            }
            if (battler.animation_id != 0) {
                // animation_id is 1-based with 0 meaning none, so id 3 selects data_animations[2];
                // it is reset to 0 so the animation starts once.
                animation = Globals.data_animations[battler.animation_id - 1];
                mirror = battler.animation_mirror;
                start_animation(animation, mirror);
                battler.animation_id = 0;
            }
        }

        public void update_effect() {
            if (effect_duration > 0) {
                // The duration is decremented before the effect runs, so the first frame of a
                // 16-frame effect sees 15 and the last sees 0.
                effect_duration--;
                switch (effect_type) {
                    case WHITEN:
                        update_whiten();
                        break;
                    case BLINK:
                        update_blink();
                        break;
                    case APPEAR:
                        update_appear();
                        break;
                    case DISAPPEAR:
                        update_disappear();
                        break;
                    case COLLAPSE:
                        update_collapse();
                        break;
                }
            }
        }

        public void update_whiten() {
            blend_type = 0;
            // The alpha starts at 128-(16-15)*10=118 on the first frame and drops by 10 each frame
            // after that.
            bitmapColor = new Color(255, 255, 255, (int)(byte)(128 - (16 - effect_duration) * 10));
            opacity = 255;
        }

        public void update_blink() {
            blend_type = 0;
            bitmapColor = new Color(0, 0, 0, 0);
            opacity = 255;
            // Over durations 19 to 0 the sprite is hidden for 19 to 15, shown for 14 to 10, hidden
            // for 9 to 5 and shown for 4 to 0, so it blinks twice.
            visible = (effect_duration % 10 < 5);
        }

        public void update_appear() {
            blend_type = 0;
            bitmapColor = new Color(0,0,0,0);
            // Opacity rises by 16 per frame: 16 on the first frame, capped at 255 on the last.
            opacity = (byte)Math.Min(255, (16 - effect_duration) * 16);
        }

        public void update_disappear() {
            blend_type = 0;
            bitmapColor = new Color(0,0,0,0);
            // Fades by 10 per frame: 246 on the first frame (duration 31), and clamped to 0 from
            // duration 6 onward.
            opacity = (byte)Math.Max(0, 256 - (32 - effect_duration) * 10);
        }

        public void update_collapse() {
            blend_type = 1;
            bitmapColor = new Color(255, 128, 128, 128);
            // Fades by 6 per frame over 48 frames: 250 down to 0.
            opacity = (byte)Math.Max(0, 256 - (48 - effect_duration) * 6);
        }
    }
}
