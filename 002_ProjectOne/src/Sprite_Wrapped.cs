/*
 * Fills the visible area by repeating its bitmap in both directions, with oPos acting as the
 * scroll offset. Draw wraps the offset into the bitmap's size, then tiles from that start point.
 * It clips the first and last column and row so nothing is drawn outside the area. The area is the
 * render size in battle, otherwise the map's pixel size capped by the map maximum. The two static
 * rectangles are scratch space shared by every instance and are refilled for each tile.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectOne
{
    class Sprite_Wrapped : Sprite
    {
        static Rectangle helperSource;
        static Rectangle helperDest;

        public Sprite_Wrapped(Rectangle viewport) {
            initialize(viewport);
        }

        public override void initialize(Rectangle viewport)
        {
            base.initialize(viewport);
        }
    
        public override void Draw(int shake)
        {
            if (visible && bitmap != null) {
                int bmp_w = bitmap.Width;
                int bmp_h = bitmap.Height;

                // Wraps any offset, including negatives, into [0, width) and starts one tile to
                // the left of it. With oPos.X=-10 and width 100, -10%100+100 gives 90, so drawing
                // starts at x=-90.
                int drawX = -(int)(((oPos.X % bmp_w) + bmp_w) % bmp_w);
                int drawY = -(int)(((oPos.Y % bmp_h) + bmp_h) % bmp_h);

                int dest_w, dest_h;

                if (Globals.game_temp.in_battle) {
                    dest_w = Globals.renderSize.X;
                    dest_h = Globals.renderSize.Y;
                } else {
                    dest_w = Math.Min(Globals.mapMaxWidth, Globals.game_map.width * TileMap2D.tileSize_destination);
                    dest_h = Math.Min(Globals.mapMaxHeight, Globals.game_map.height * TileMap2D.tileSize_destination);
                }

                helperSource.X = helperSource.Y = 0;
                helperSource.Width = helperDest.Width = bitmap.Width;
                helperSource.Height = helperDest.Height = bitmap.Height;

                for (int x = drawX; x < dest_w; x += bmp_w) {
                    int tmp_x = x + shake;
                    // A column pushed left of 0 by the shake keeps only its right-hand part:
                    // destination width is bmp_w+tmp_x and the source starts at bmp_w minus that
                    // width.
                    if (tmp_x < 0) {
                        helperDest.X = shake;
                        helperDest.Width = bmp_w + tmp_x;
                        helperSource.X = bmp_w - helperDest.Width;
                    } else {
                        helperDest.X = tmp_x;
                        // The last column is trimmed to the remaining width so the tiles stop at
                        // dest_w.
                        if (x >= dest_w - bmp_w) {
                            helperDest.Width = dest_w - x;
                        } else {
                            helperDest.Width = bmp_w;
                        }
                        helperSource.X = 0;
                    }
                    for (int y = drawY; y < dest_h; y += bmp_h) {
                        // The top row, which starts above 0, is trimmed the same way by taking the
                        // lower part of the source image.
                        if (y < 0) {
                            helperDest.Y = 0;
                            helperDest.Height = bmp_h + y;
                            helperSource.Y = bmp_h - helperDest.Height;
                        } else {
                            helperDest.Y = y;
                            if (y > dest_h - bmp_h) {
                                helperDest.Height = dest_h - y;
                            } else {
                                helperDest.Height = bmp_h;
                            }
                            helperSource.Y = 0;
                        }

                        // Source and destination sizes are kept equal so clipped tiles are cut off
                        // rather than scaled.
                        helperSource.Width = helperDest.Width;
                        helperSource.Height = helperDest.Height;

                        // Layer depth is z/200, so z 100 draws at depth 0.5.
                        Globals.SpriteBatch.Draw(bitmap, helperDest, helperSource, bitmapColor, rotation, Vector2.Zero, SpriteEffects.None, z / 200f);
                    }
                }
            }
        }
    }
}
