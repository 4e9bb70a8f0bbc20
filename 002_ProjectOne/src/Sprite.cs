/*
 * Sprite holds a texture together with its position, depth, source rectangle, scale, rotation,
 * tint and flip state, and draws it through the shared Globals.SpriteBatch. Zoom is stored as a
 * percentage, and its setters keep zoomV in step as the factor that drawing uses. Draw turns z and
 * y into a layer depth, queues sprites with blend_type 1 on Globals.AdditiveBlendingSpriteList
 * instead of drawing them, and otherwise calls createPos to adjust the position for rotation
 * before drawing. DrawAdditive repeats those draw steps without the queueing, and the DrawAt,
 * DrawClone and DrawInstant overloads draw at a caller-given position with overridden alpha,
 * color, flip, scale or layer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectOne
{
    class Sprite
    {
        public int x;
        public int y;
        public int z;
        /// <summary>
        /// Number of pixel rows cut from the bottom of the source rectangle for the full-color
        /// pass; zero disables the two-pass drawing.
        /// </summary>
        public int bush_depth;
        public Texture2D bitmap;
        internal Microsoft.Xna.Framework.Rectangle viewport;
        internal Microsoft.Xna.Framework.Rectangle src_rect;
        private SpriteEffects _spriteEffect;
        private bool _mirror;
        public Vector2 oPos;
        public float rotation;
        public int blend_type;

        public bool visible = true;
        /// <summary>
        /// Zoom values are percentages where 100 means unscaled; the defaults match zoomV's (1,1).
        /// </summary>
        private float _zoom_x = 100f;
        private float _zoom_y = 100f;
        public byte _opacity = 255;
        public Vector4 _bitmapColor = Vector4.One;
        protected Vector2 zoomV = new Vector2(1, 1);


        /// <summary>
        /// Converts rotation from radians to degrees and truncates to an int, so 1.0 rad reads as
        /// 57; setting 90 stores about 1.5708.
        /// </summary>
        public int angle
        {
            get {  return (int)(rotation / Math.PI * 180); }
            set {  rotation = (float)(value / 180.0f * Math.PI); }
        }

        public float zoom_x
        {
            get { return _zoom_x; }
            set
            {
                _zoom_x = value;
                zoomV.X = _zoom_x / 100;
            }
        }

        public float zoom_y
        {
            get { return _zoom_y; }
            set
            {
                _zoom_y = value;
                zoomV.Y = _zoom_y / 100;
            }
        }

        public SpriteEffects spriteEffect { get { return _spriteEffect; } }
        public bool mirror
        {
            get { return _mirror; }
            set
            {
                // spriteEffect has no setter, so this is the only path that changes the flip
                // applied by Draw.
                if (_mirror != value)
                {
                    _mirror = value;
                    if (_mirror)
                        _spriteEffect = SpriteEffects.FlipHorizontally;
                    else
                        _spriteEffect = SpriteEffects.None;
                }
            }
        }

        /// <summary>
        /// The stored color is multiplied component-wise by the global tint and by opacity/255 on
        /// every read, so a white color with a white tint at opacity 128 gives about 0.5 in every
        /// channel, alpha included. The setter stores only the raw color.
        /// </summary>
        public Microsoft.Xna.Framework.Color bitmapColor { get { return new Microsoft.Xna.Framework.Color(_bitmapColor * Globals.tintColor.ToVector4() * opacity / 255f); } set { _bitmapColor = value.ToVector4(); } }

        /// <summary>
        /// Top-left is the position minus the origin, and the size is the source rectangle scaled
        /// by zoom, so a 32-wide source at zoom_x 150 is 48 wide. Rotation is ignored, and an unset
        /// src_rect gives zero size.
        /// </summary>
        public Microsoft.Xna.Framework.Rectangle rect {
            get {
                return new Rectangle(
                                (int)(x - oPos.X), (int)(y - oPos.Y), (int)(src_rect.Width * zoom_x / 100f), (int)(src_rect.Height * zoom_y / 100f));
            }
        }

        public byte opacity
        {
            get { return _opacity; }
            set { _opacity = value; }
        }

        /// <summary>
        /// An unset source rectangle (zero height) falls back to the whole bitmap, and to 0 when
        /// there is no bitmap; width below works the same way.
        /// </summary>
        public int height
        {
            get
            {
                if (src_rect.Height == 0)
                {
                    if (bitmap == null)
                        return 0;
                    return bitmap.Height;
                }
                return src_rect.Height;
            }
        }
        public int width
        {
            get
            {
                if (src_rect.Width == 0)
                {
                    if (bitmap == null)
                        return 0;
                    return bitmap.Width; ;
                }
                return src_rect.Width;
            }
        }

        /// <summary>
        /// Scratch position written by createPos and read by the SpriteBatch.Draw call that follows
        /// it, so every draw path calls createPos first.
        /// </summary>
        protected Vector2 draw_pos = Vector2.Zero;
        public Sprite()
        {
        }
        /// <summary>
        /// initialize is virtual, so a subclass override runs here during construction.
        /// </summary>
        public Sprite(Microsoft.Xna.Framework.Rectangle viewport)
        {
            initialize(viewport);
        }

        public virtual void initialize()
        {
        }
        public virtual void initialize(Microsoft.Xna.Framework.Rectangle viewport)
        {
            this.viewport = viewport;
        }

        /// <summary>
        /// Only drops the reference; the texture itself is not disposed here.
        /// </summary>
        public virtual void dispose()
        {
            bitmap = null;
        }

        public virtual void update()
        {
        }

        public virtual void Draw(int shake = 0)
        {
            if (!visible || bitmap == null) return;
            // For y between 0 and the back buffer height, the y term adds less than one, so it
            // only orders sprites within the same z step. Example: z 10, y 360, height 720 gives
            // 10.5/200 = 0.0525.
            float LayerDepth = (this.z + (float)y / (float)Globals.Device.PresentationParameters.BackBufferHeight) / 200f;
            if (blend_type == 1)
            {
                Globals.AdditiveBlendingSpriteList.Add(this);
                return;
            }
            createPos(x + shake, y, rotation);
            if (bush_depth == 0)
            {
                // The full-bitmap branch uses plain z/200, without the y term.
                if (src_rect.Width != 0 && src_rect.Height != 0)
                    Globals.SpriteBatch.Draw(bitmap, draw_pos, src_rect, bitmapColor, rotation, oPos, zoomV, spriteEffect, LayerDepth);
                else
                    Globals.SpriteBatch.Draw(bitmap, draw_pos, null, bitmapColor, rotation, oPos, zoomV, spriteEffect, (float)z / 200f);
            }
            else
            {
                // The whole frame is first drawn at half RGB and alpha 128, one depth step below
                // the sprite.
                Globals.SpriteBatch.Draw(bitmap, draw_pos, src_rect, new Microsoft.Xna.Framework.Color(bitmapColor.R / 2, bitmapColor.G / 2, bitmapColor.B / 2, (int)128), rotation, oPos, zoomV, spriteEffect, (float)(z - 1) / 200f);
                // src_rect is persistent, so its height is shrunk only for the second draw and
                // then restored. Example: height 48 with bush_depth 12 draws the top 36 rows in
                // full color over the dimmed frame.
                src_rect.Height -= bush_depth;
                Globals.SpriteBatch.Draw(bitmap, draw_pos, src_rect, bitmapColor, rotation, oPos, zoomV, spriteEffect, (float)z / 200f);
                src_rect.Height += bush_depth;
            }

        }
        /// <summary>
        /// Unlike Draw, this has no visible or bitmap check and always uses z/200 for depth.
        /// </summary>
        public virtual void DrawAdditive(int shake)
        {
            createPos(x + shake, y, rotation);
            if (bush_depth == 0)
            {
                if (src_rect.Width != 0 && src_rect.Height != 0)
                    Globals.SpriteBatch.Draw(bitmap, draw_pos, src_rect, bitmapColor, rotation, oPos, zoomV, spriteEffect, (float)z / 200f);
                else
                    Globals.SpriteBatch.Draw(bitmap, draw_pos, null, bitmapColor, rotation, oPos, zoomV, spriteEffect, (float)z / 200f);
            }
            else
            {
                Globals.SpriteBatch.Draw(bitmap, draw_pos, src_rect, new Microsoft.Xna.Framework.Color(bitmapColor.R / 2, bitmapColor.G / 2, bitmapColor.B / 2, (int)128), rotation, oPos, zoomV, spriteEffect, (float)(z - 1) / 200f);
                src_rect.Height -= bush_depth;
                Globals.SpriteBatch.Draw(bitmap, draw_pos, src_rect, bitmapColor, rotation, oPos, zoomV, spriteEffect, (float)z / 200f);
                src_rect.Height += bush_depth;
            }
        }

        /// <summary>
        /// With rotation, the point is shifted by the distance d = oPos.Y - height/2, using integer
        /// halving. Example: oPos.Y 48 and height 32 give d = 16; at pi/2 the result is (x-16,
        /// y-16), while zero rotation uses (x, y) unchanged.
        /// </summary>
        protected void createPos(float x, float y, float angleInRadians)
        {
            if (angleInRadians == 0f)
            {
                draw_pos.X = x;
                draw_pos.Y = y;
            }
            else
            {
                draw_pos.X = x - (this.oPos.Y - this.height / 2) * (float)Math.Sin(angleInRadians);
                draw_pos.Y = y - (this.oPos.Y - this.height / 2) * (float)(1 - Math.Cos(angleInRadians));
            }
        }

        public virtual void DrawInstant(Vector2 position, float zzz, Microsoft.Xna.Framework.Color c)
        {
            if (bitmap == null)
                return;
            // The origin is computed from the source size instead of oPos, so a 64x96 frame uses
            // (16, 64). The position is used directly, without createPos.
            Vector2 offset = new Vector2(src_rect.Width / 2 - 16, src_rect.Height - 32);
            Globals.SpriteBatch.Draw(bitmap, position, src_rect, c, rotation, offset, zoomV, mirror ? SpriteEffects.FlipHorizontally : SpriteEffects.None, zzz / 200f);
        }
        public virtual void DrawClone(Vector2 position, float rotation, byte alpha)
        {
            if (bitmap == null)
                return;
            // The depth uses the given position's Y rather than the sprite's y. The alpha argument
            // replaces alpha, but RGB keeps the tint and opacity scaling.
            float LayerDepth = (this.z + ((float)position.Y / Globals.Device.PresentationParameters.BackBufferHeight)) / 200f;
            createPos(position.X, position.Y, rotation);
            Globals.SpriteBatch.Draw(bitmap, draw_pos, src_rect, new Microsoft.Xna.Framework.Color(bitmapColor.R, bitmapColor.G, bitmapColor.B, alpha), rotation, oPos, zoomV, spriteEffect, LayerDepth);
        }
        public virtual void DrawAt(Vector2 position, float rotation, byte alpha)
        {
            if (bitmap == null)
                return;
            createPos(position.X, position.Y, rotation);
            // A zero product means either dimension is unset, so the whole bitmap is drawn.
            if (src_rect.Width * src_rect.Height == 0)
            {
                Globals.SpriteBatch.Draw(bitmap, draw_pos, null, new Microsoft.Xna.Framework.Color(bitmapColor.R, bitmapColor.G, bitmapColor.B, alpha), rotation, oPos, zoomV, spriteEffect, (float)z / 200f);
            }
            else
            {
                Globals.SpriteBatch.Draw(bitmap, draw_pos, src_rect, new Microsoft.Xna.Framework.Color(bitmapColor.R, bitmapColor.G, bitmapColor.B, alpha), rotation, oPos, zoomV, spriteEffect, (float)z / 200f);
            }

        }
        /// <summary>
        /// The mirror argument overrides the sprite's own flip state for this call only.
        /// </summary>
        public virtual void DrawAt(Vector2 position, float rotation, byte alpha, bool mirror)
        {
            if (bitmap == null)
                return;
            createPos(position.X, position.Y, rotation);
            Globals.SpriteBatch.Draw(bitmap, draw_pos, src_rect, new Microsoft.Xna.Framework.Color(bitmapColor.R, bitmapColor.G, bitmapColor.B, alpha), rotation, oPos, zoomV, mirror ? SpriteEffects.FlipHorizontally : SpriteEffects.None, (float)z / 200f);
        }
        public virtual void DrawAt(Vector2 position, float rotation, bool mirror, Microsoft.Xna.Framework.Color color)
        {
            if (bitmap == null)
                return;
            createPos(position.X, position.Y, rotation);
            Globals.SpriteBatch.Draw(bitmap, draw_pos, src_rect, color, rotation, oPos, zoomV, mirror ? SpriteEffects.FlipHorizontally : SpriteEffects.None, (float)z / 200f);
        }
        /// <summary>
        /// A uniform scale replaces zoomV, so zoom_x and zoom_y are ignored.
        /// </summary>
        public virtual void DrawAt(Vector2 position, float rotation, bool mirror, Microsoft.Xna.Framework.Color color, float scale)
        {
            if (bitmap == null)
                return;
            createPos(position.X, position.Y, rotation);
            Globals.SpriteBatch.Draw(bitmap, draw_pos, src_rect, color, rotation, oPos, scale, mirror ? SpriteEffects.FlipHorizontally : SpriteEffects.None, (float)z / 200f);
        }
        /// <summary>
        /// layer goes to SpriteBatch as-is, not divided by 200.
        /// </summary>
        public virtual void DrawAt(Vector2 position, float rotation, bool mirror, Microsoft.Xna.Framework.Color color, float scale, float layer)
        {
            if (bitmap == null)
                return;
            createPos(position.X, position.Y, rotation);
            Globals.SpriteBatch.Draw(bitmap, draw_pos, src_rect, color, rotation, oPos, scale, mirror ? SpriteEffects.FlipHorizontally : SpriteEffects.None, layer);
        }

        /// <summary>
        /// Goes through the zoom setters so zoomV is updated; a scale of 1.5 becomes 150 percent.
        /// </summary>
        internal void set_scale(float scale)
        {
            zoom_x = zoom_y = scale * 100f;
        }

        /// <summary>
        /// The casts truncate toward zero, so 3.9 becomes 3.
        /// </summary>
        internal void set_position(Vector2 pos)
        {
            x = (int)pos.X;
            y = (int)pos.Y;
        }

    }
}
