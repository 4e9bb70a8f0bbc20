/*
 * Animates falling rain, storm or snow with a pool of 40 sprites that share one texture drawn in
 * code. initialize draws the three textures and creates the hidden sprites. The type setter puts
 * the matching texture on every sprite, max sets how many are visible, and ox/oy shift every
 * sprite's origin so the particles drift with the scroll. Each update moves the first max sprites,
 * fades them, and respawns any that have faded at a random spot.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RPG;

namespace ProjectOne {
    internal class Spriteset_Weather
    {
        private int _type;
        public Texture2D bitmap;
        public const int spriteLimit = 80;
        private List<Sprite> sprites = new List<Sprite>();
        private Texture2D rain_bitmap = TextureFactory.MakeTexture(Globals.Device, 7, 56, "SpriteSet_Weather" );
        private Texture2D storm_bitmap;
        private Texture2D snow_bitmap;
        private int _ox;
        private int _oy;
        private int _max;
        public Spriteset_Weather()
        {
            initialize();
        }

        public void initialize()
        {
            initialize(null);
        }

        public void initialize(Rectangle? viewport)
        {
            type = 0;
            max = 0;
            ox = 0;
            oy = 0;
            // @base has alpha 160 and col2 has alpha spriteLimit (80), so @base is the more opaque
            // of the two colours.
            Color @base = new Color((Spriteset_Weather.spriteLimit), (Spriteset_Weather.spriteLimit), (Spriteset_Weather.spriteLimit), 160);
            Color col2 = new Color((Spriteset_Weather.spriteLimit), (Spriteset_Weather.spriteLimit), (Spriteset_Weather.spriteLimit), (Spriteset_Weather.spriteLimit) );
            // Rain: seven 1×6 segments, each one pixel further left than the one above, form a
            // slanted streak 42 pixels tall on the 7×56 texture.
            for (int i = 0; i <= 6; i++)
            {
                rain_bitmap.fill_rect(6 - i, i * 6, 1, 6, @base);
            }
            storm_bitmap = TextureFactory.MakeTexture(Globals.Device, 34, 64, "SpriteSet_Weather.Initialize");
            // Storm: a 3-pixel-wide diagonal down the 34×64 texture, with the more opaque colour
            // in the middle column and the fainter one on either side.
            for (int i = 0; i <= 31; i++)
            {
                storm_bitmap.fill_rect(33 - i, i * 2, 1, 2, col2);
                storm_bitmap.fill_rect(32 - i, i * 2, 1, 2, @base);
                storm_bitmap.fill_rect(31 - i, i * 2, 1, 2, col2);
            }
            snow_bitmap = TextureFactory.MakeTexture(Globals.Device, 6, 6, "SpriteSet_Weather.Initialize");
            // Snow: two crossed fainter rectangles make a rounded 6×6 flake, and two smaller
            // crossed ones give it a more opaque core.
            snow_bitmap.fill_rect(0, 1, 6, 4, col2);
            snow_bitmap.fill_rect(1, 0, 4, 6, col2);
            snow_bitmap.fill_rect(1, 2, 4, 2, @base);
            snow_bitmap.fill_rect(2, 1, 2, 4, @base);

            sprites = new List<Sprite>();
            // Exactly 40 sprites are made, which the max setter's clamp and its fixed loop rely
            // on.
            for (int i = 0; i < 40; i++)
            {
                Sprite k = new Sprite();
                k.visible = false;
                k.opacity = 0;
                sprites.Add(k);
            }
        }

        public void dispose()
        {
            foreach (Sprite k in sprites)
            {
                k.dispose();
            }
            MC.Dispose(rain_bitmap);
            MC.Dispose(storm_bitmap);
            MC.Dispose(snow_bitmap);
        }
        public int type
        {
            get
            {
                return _type;
            }
            set
            {
                // Setting the same type again does nothing. A new type puts the matching texture
                // on every sprite, or no texture for 0 and unknown values.
                if (_type == value)
                {
                    return;
                }
                _type = value;
                switch (_type)
                {
                    case 1:
                        bitmap = rain_bitmap;
                        break;
                    case 2:
                        bitmap = storm_bitmap;
                        break;
                    case 3:
                        bitmap = snow_bitmap;
                        break;
                    default:
                        bitmap = null;
                        break;
                }
                for (int i = 0; i < sprites.Count; i++)
                {
                    Sprite k = sprites[i];
                    // Sprites with an index up to max are visible, so max 10 shows indices 0..10.
                    k.visible = (i <= this.max);
                    k.bitmap = this.bitmap;
                }
            }
        }
        public int ox
        {
            get
            {
                return this._ox;
            }
            set
            {
                // Changes are pushed into every sprite's origin, so the whole pool shifts together
                // with the scroll.
                if (this._ox == value)
                {
                    return;
                }
                this._ox = value;
                foreach (Sprite k in sprites)
                {
                    k.oPos.X = this._ox;
                }
            }
        }
        public int oy
        {
            get
            {
                return this._oy;
            }
            set
            {
                if (this._oy == value)
                {
                    return;
                }
                this._oy = value;
                foreach (Sprite k in sprites)
                {
                    k.oPos.Y = this._oy;
                }
            }
        }
        public int max
        {
            get
            {
                return this._max;
            }
            set
            {
                if (this._max == value)
                {
                    return;
                }
                // Clamped to 0..40, so 50 becomes 40 and -5 becomes 0.
                this._max = Math.Min(Math.Max(value, 0), 40);
                for (int i = 0; i < 40; i++)
                {
                    Sprite k = sprites[i];
                    if (k != null)
                    {
                        k.visible = (i <= this._max);
                    }
                }
            }
        }
        public void update()
        {
            if (this.type == 0)
            {
                return;
            }

            // Only the first max sprites move each tick.
            for (int i = 0; i < this.max; i++)
            {
                Sprite k = this.sprites[i];
                if (k == null)
                {
                    break;
                }
                k.z = 195;
                // Per tick, rain falls 16 and drifts 2 left, storm falls 16 and drifts 8 left, and
                // snow falls 8 and drifts 2 left; they fade by 8, 12 and 8.
                switch (this.type)
                {
                    case 1:
                        k.x -= 2;
                        k.y += 16;
                        k.opacity -= 8;
                        break;
                    case 2:
                        k.x -= 8;
                        k.y += 16;
                        k.opacity -= 12;
                        break;
                    case 3:
                        k.x -= 2;
                        k.y += 8;
                        k.opacity -= 8;
                        break;

                }
                // From 255, rain and snow drop below 64 on the 24th update (255 - 8×24 = 63) and
                // storm on the 16th. The sprite then reappears at opacity 255, at x 0..799 and y
                // -100..379, plus ox and oy.
                if (k.opacity < 64)
                {
                    k.x = Globals.rangen_draw.Next(0, 800) + ox;
                    k.y = (Globals.rangen_draw.Next(0, 480) - 100) + oy;
                    k.opacity = 255;
                }

            }
        }

        internal void draw()
        {
            // Nothing is drawn for type 0; otherwise the whole pool goes to Sprite.Draw with no
            // shake.
            if (this.type == 0)
            {
                return;
            }
            foreach (Sprite k in sprites)
            {
                k.Draw(0);
            }
        }
    }
}
