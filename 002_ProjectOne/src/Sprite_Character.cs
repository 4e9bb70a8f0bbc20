/*
 * Draws a map character, either as a single tile or as one cell of a character sheet. update()
 * copies position, depth, opacity, blending and bush depth from the Game_Character each frame. It
 * also consumes the character's one-shot animation and balloon requests. The balloon is a separate
 * child sprite that this sprite positions, draws and disposes. Handlers queued with start_proc or
 * the timed start_animation go into two parallel lists that are indexed together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectOne
{
    class Sprite_Character : Sprite_Base
    {
        /// <summary>
        /// Frames the balloon holds on its last image before it is removed.
        /// </summary>
        public static int BALLOON_WAIT = 12;
        public Game_Character character;
        int balloon_duration;
        /// <summary>
        /// Frame width and height from the current sheet; update_src_rect multiplies by these, so
        /// update_bitmap must set them first.
        /// </summary>
        int cw, ch;
        int tile_id;
        string character_name;
        int character_index;
        bool isFullSize;
        Sprite balloon_sprite;
        protected List<EventHandler> OnTimerEnd = new List<EventHandler>();
        protected List<int> timers = new List<int>();
        List<RPG.AnimationEvent> events;
        List<Moving_Sprite> moving_sprites;
        List<Sprite_BattleCharacter> _targets;
        int[] _ranTargets;
        int balloon_id;

        public Sprite_Character(Rectangle viewport) {
            initialize(viewport, null);
        }
        public Sprite_Character(Rectangle viewport, Game_Character character) {
            initialize(viewport, character);
        }

        public void initialize(Rectangle viewport, Game_Character character) {
            base.initialize(viewport);
            this.character = character;
            balloon_duration = 0;
            moving_sprites = new List<Moving_Sprite>();
            // update() reads character without a null check, so it runs here only when a character
            // was given.
            if (character != null) {
                update();
            }
        }

        public override void dispose() {
            if (events != null) { events.Clear(); }
            if (moving_sprites != null) {
                // Moving sprites are disposed before the list is dropped, and the balloon before
                // the base, so no child sprite is left holding a texture.
                foreach (Moving_Sprite msprite in moving_sprites) {
                    msprite.dispose();
                }
                moving_sprites.Clear();
            }
            if (_targets != null) { _targets.Clear(); }
            events = null;
            moving_sprites = null;
            _targets = null;

            dispose_balloon();
            base.dispose();
        }

        public override void update() {
            base.update();
            // The bitmap must update before update_src_rect, because the source rectangle uses the
            // cw and ch set there.
            update_bitmap();
            visible = !character.transparent;
            update_src_rect();
            x = character.screen_x;
            y = character.screen_y;
            z = character.screen_z;
            opacity = character.opacity;

            blend_type = character.blend_type;
            bush_depth = character.bush_depth;
            // Runs after x and y are set, so the balloon follows this frame's position.
            update_balloon();
            if (character.animation_id != 0) {
                animation = Globals.data_animations[character.animation_id - 1];
                start_animation(animation);
                character.animation_id = 0;
            }
            if (character.balloon_id != 0) {
                balloon_id = character.balloon_id;
                start_balloon();
                character.balloon_id = 0;
            }
        }

        public static Texture2D tileset_bitmap(int tile_id) {
            // Each 256 tile ids share one tileset bitmap, offset by 5: tile_id 300 gives bitmap 6.
            int num = tile_id / 256 + 5;
            if (num >= 0) {
                return Spriteset_Map.get_bitmap(num);
            }
            return null;
        }

        public void update_bitmap() {
            // Reloads only when the tile, sheet name or sheet index changes, so the cache is not
            // hit every frame.
            if (tile_id != character.tile_id || character_name != character.character_name ||
                character_index != character.character_index) {
                tile_id = character.tile_id;
                character_name = character.character_name;
                character_index = character.character_index;
                if (tile_id > 0) {
                    // A tileset bitmap is read as two 8-column halves of 16 rows each. For tile_id
                    // 137 the column is (1*8+1)*32=288 and the row is 17%16*32=32, giving a 32x32
                    // cell at (288,32).
                    int num = (tile_id / 128 % 2 * 8 + tile_id % 8) * 32;
                    int num2 = tile_id % 256 / 8 % 16 * 32;
                    bitmap = tileset_bitmap(tile_id);
                    src_rect = new Rectangle(num, num2, 32, 32);
                    // Tile origin (16,28) puts the tile's base near the character's screen point
                    // instead of its top-left.
                    oPos.X = 16f;
                    oPos.Y = 28f;
                } else {
                    bitmap = RPG.Cache.Character(character_name, out isFullSize);
                    if (bitmap != null) {
                        // Fixed frame sizes come first from a size suffix in the name. Names with
                        // "$" or starting with "Classes" are one character of 3x4 frames, a
                        // full-size image is used whole, and any other sheet holds 4x2 characters
                        // of 3x4 frames, which is 12x8 cells.
                        if (character_name.EndsWith("192x256")) {
                            cw = 64;
                            ch = 64;
                        } else if (character_name.EndsWith("96x128")) {
                            cw = 32;
                            ch = 32;
                        } else if (character_name.EndsWith("192x256")) {
                            cw = 64;
                            ch = 64;
                        } else if (character_name.EndsWith("96x192")) {
                            cw = 32;
                            ch = 48;
                        } else if (character_name.Contains("$") || character_name.StartsWith("Classes")) {
                            cw = bitmap.Width / 3;
                            ch = bitmap.Height / 4;
                        } else if (isFullSize) {
                            cw = bitmap.Width;
                            ch = bitmap.Height;
                        } else {
                            cw = bitmap.Width / 12;
                            ch = bitmap.Height / 8;
                        }
                    }
                    // If the bitmap failed to load, cw and ch keep their previous values.
                    src_rect.Width = cw;
                    src_rect.Height = ch;
                    oPos.X = cw / 2;
                    oPos.Y = ch;
                }
            }
        }

        public Vector2 GlobalPos {
            get {
                // Converts real_x/real_y into cell units by dividing by 256, then adds 0.5 on each
                // axis.
                return new Vector2(character.real_x / 256.0f, character.real_y / 256.0f) +
                                    new Vector2(0.5f,0.5f);
            }
        }

        public void update_src_rect() {
            if (tile_id == 0) {
                int num = character.character_index;
                // Pattern 3 or higher falls back to the middle frame, 1.
                int num2 = (character.pattern < 3) ? character.pattern : 1;
                int x = (num % 4 * 3 + num2) * cw;
                // Directions 2, 4, 6 and 8 map to sheet rows 0 to 3. For index 5, pattern 2,
                // direction 4 and 32x32 cells, x is (1*3+2)*32=160 and y is (4+1)*32=160.
                int y = ((num / 4 * 4) + (character.direction - 2) / 2) * ch;
                src_rect.X = x;
                src_rect.Y = y;
                src_rect.Width = cw;
                src_rect.Height = ch;
            }
        }

        public void start_balloon() {
            dispose_balloon();
            // 8 frames of 8 updates each, plus the wait: 76 updates in total.
            balloon_duration = 8 * 8 + BALLOON_WAIT;
            balloon_sprite = new Sprite(viewport);
            balloon_sprite.bitmap = RPG.Cache.System("Balloon");
            balloon_sprite.oPos.X = 16;
            balloon_sprite.oPos.Y = 32;
            // Positions the balloon at once so it never draws at its default place; this first
            // call already drops the duration to 75.
            update_balloon();
        }

        public void update_balloon() {
            if (balloon_duration > 0) {
                // Decrementing first means the balloon is disposed on the update where the count
                // reaches 0.
                balloon_duration--;
                if (balloon_duration == 0) {
                    dispose_balloon();
                    return;
                }
                balloon_sprite.x = x;
                balloon_sprite.y = y - height;
                balloon_sprite.z = 161;
                int cx;
                if (balloon_duration < BALLOON_WAIT)
                    cx = 7 * 32;
                else
                    cx = (7 - (balloon_duration - BALLOON_WAIT) / 8) * 32;
                int cy = (balloon_id - 1) * 32;
                balloon_sprite.src_rect = new Rectangle(cx, cy, 32, 32);
            }
        }

        public void dispose_balloon() {
            if (balloon_sprite != null) {
                balloon_sprite.dispose();
                balloon_sprite = null;
            }
        }

        public override bool isAnimation {
            get {
                return (animation != null);
            }
        }

        public void start_proc(EventHandler handler, int timer)
        {
            // The timer and the handler are appended together, so index i in timers belongs to
            // index i in OnTimerEnd.
            timers.Add(timer);
            OnTimerEnd.Add(handler);
        }

        public override void Draw(int shake) {
            base.Draw(shake);
            if (balloon_sprite != null) {
                balloon_sprite.Draw(shake);
            }
        }

        public void start_animation(RPG.Animation animation, bool mirror, int timer)
        {
            timers.Add(timer);
            // The lambda captures animation and mirror and later calls the two-argument
            // start_animation with them.
            OnTimerEnd.Add((sender, e) => { start_animation(animation, mirror); });
        }

        public override string ToString()
        {
            return string.Format("{0} sprite of: {1}", base.ToString(), character);
        }
    }
}
