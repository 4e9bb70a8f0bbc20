/*
 * Mirrors a Game_Picture onto a sprite each update: its image, origin, position, zoom, opacity,
 * blending, angle and tone. The image is loaded when the picture's name changes. An empty name
 * hides the sprite and skips the rest of the update. Depth is 171 plus the picture number, so
 * higher-numbered pictures sort in front.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectOne
{
    class Sprite_Picture : Sprite
    {
        Game_Picture picture;
        Color tone;
        string picture_name;

        public Sprite_Picture(Rectangle viewport, Game_Picture picture) {
            initialize(viewport);
            this.picture = picture;
            update();
        }

        public override void dispose() {
            var bmp = bitmap;
            base.dispose();
        }

        public override void update() {
            base.update();
            if (picture_name != picture.name) {
                // The localized name is stored, and an empty result leaves the previous bitmap in
                // place but hidden.
                picture_name = Vocab.localize(picture.name);
                if (picture_name != "") {
                    bitmap = RPG.Cache.Picture(picture_name);
                }
            }
            if (picture_name == "") {
                visible = false;
                return;
            }
            visible = true;
            // Origin 0 anchors the picture at its top-left corner; any other value anchors it at
            // the bitmap's centre.
            if (picture.origin == 0) {
                oPos = Vector2.Zero;
            } else {
                oPos.X = bitmap.Width / 2;
                oPos.Y = bitmap.Height / 2;
            }
            x = (int)picture.x;
            y = (int)picture.y;
            z = 171 + picture.number;
            zoom_x = picture.zoom_x;
            zoom_y = picture.zoom_y;
    
            if (opacity != (byte)picture.opacity) {
                opacity = (byte)picture.opacity;
            }
            blend_type = picture.blend_type;
            angle = (int)picture.angle;
            tone = picture.tone;
        }

        internal void center()
        {
            if (bitmap != null)
                oPos = new Vector2(bitmap.Width / 2, bitmap.Height / 2);
        }
    }
}
