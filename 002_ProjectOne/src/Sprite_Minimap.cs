/*
 * Shows an overview map that slides down from the top of the screen, with a red cross at the
 * player and silver flags at pinned cells. update() toggles the open state and moves
 * minimapOpennes toward 1 or 0 by 0.1 per call, so a full slide takes 10 updates. Draw renders
 * only outside battle on an overworld map while openness is above 0. It maps cell coordinates to 2
 * minimap pixels each and scrolls a 256x192 window around the player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace ProjectOne
{
    class Sprite_Minimap : Sprite {
        bool minimap_open;
        float minimapOpennes;
        public List<Vector2> minimapPins;
        Texture2D miniMap,cross,flag;

        public Sprite_Minimap() {
            miniMap = RPG.Cache.System("minimap");
            cross = RPG.Cache.System("cross");
            flag = RPG.Cache.System("flag");
            minimapPins = new List<Vector2>();
            z = 180;
            base.initialize();
        }

        public override void dispose()
        {
            miniMap = null;
            cross = null;
            flag = null;
            minimapPins.Clear();
            base.dispose();
        }

        public override void update() {
            // The toggle needs turbo input held for more than one tick without CTRL. Resetting
            // hold_time stops one long hold from toggling every frame.
            if (!Globals.game_temp.in_battle && Globals.game_map.isOverworldMap &&
                Globals.Input.turbo && !Globals.Input.press(Command.CTRL) && Globals.Input.hold_time > 1) {
                minimap_open = !minimap_open;
                Globals.Input.hold_time = 0;
                Globals.Sound.play_decision();
            }
            if (Globals.Input.click(Command.SPACE)) {
                minimap_open = !minimap_open;
            }

            if (minimap_open) {
                minimapOpennes = Math.Min(minimapOpennes + 0.1f, 1);
            } else {
                minimapOpennes = Math.Max(0, minimapOpennes - 0.1f);
            }
        }

        public override void Draw(int shake) {
            if (!Globals.game_temp.in_battle && minimapOpennes > 0 && Globals.game_map.isOverworldMap) {
                int destX = 0;
                // The map slides down from the top: openness 0.5 places it at y=-96, and openness
                // 1 at 0.
                int destY = (int)((minimapOpennes - 1) * 192);
                // The scroll keeps the player about 64 cells from the left edge, stops at the
                // map's right edge and never goes below 0. For a 512-pixel-wide map and player
                // x=100: min(100,192)-64=36, times 2 is 72.
                int scrollX = Math.Max(0, Math.Min(Globals.game_player.x, miniMap.Width / 2 - 64) - 64) * 2;
                int scrollY = Math.Max(0, Math.Min(Globals.game_player.y, miniMap.Height / 2 - 48) - 48) * 2;

                Globals.SpriteBatch.Draw(miniMap, new Vector2(destX, destY),
                    new Rectangle(scrollX, scrollY, 256, 192), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.95f);
                // Dra X där spelaren är
                int x = destX + Globals.game_player.x * 2 - scrollX;
                int y = destY + Globals.game_player.y * 2 - scrollY;
                // The -4 offset centres the marker on the player's point, and the depths 0.96 over
                // 0.95 draw markers above the map.
                Globals.SpriteBatch.Draw(cross, new Vector2(x - 4, y - 4), null, Color.Red, 0, Vector2.Zero, 1, SpriteEffects.None, 0.96f);

                // Dra n flaggor
                foreach (var pin in minimapPins) {
                    // Pins are tested only against the right and bottom of the 256x192 window
                    // before drawing.
                    if (pin.X*2 - scrollX < 256 && pin.Y*2 -scrollY < 192) {
                        Globals.SpriteBatch.Draw(flag, new Vector2(destX + pin.X * 2 - scrollX - 4, destY + pin.Y * 2 - scrollY - 4), 
                                                null, Color.Silver, 0, Vector2.Zero, 1, SpriteEffects.None, 0.96f);
                    }
                }
            } 
        }

        internal void add_pin(int x, int y)
        {
            minimapPins.Add(new Vector2(x, y));
        }
    }
}
