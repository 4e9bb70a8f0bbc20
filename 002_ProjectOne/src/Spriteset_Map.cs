/*
 * Builds and runs everything drawn for a map or a battle field: the tile map, a parallax backdrop,
 * character sprites, 20 picture sprites and weather. The constructor creates these in a fixed
 * order and then runs one update; the tile map comes first because character creation fills its
 * fixed_chars list. Each update passes scroll offsets, parallax, character, light and weather
 * state down to those objects. It reads battle or map data depending on
 * Globals.game_temp.in_battle. Drawing happens in layers: tiles without light, then characters,
 * the light layer, weather and pictures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RPG;
using Color = Microsoft.Xna.Framework.Color;

namespace ProjectOne
{
    internal class Spriteset_Map : IDisposable
    {
        /// <summary>
        /// Suffixes of the nine tile sheets, indexed 0..8; index 8 is the sheet that can fall back
        /// to TileEBasedOnMapId.
        /// </summary>
        internal static string[] tilemap_names = new[] { "A1", "A2", "A3", "A4", "A5", "B", "C", "D", "E" };
        public Rectangle viewport1;
        internal TileMap2D tilemap;
        private Spriteset_Weather weather;

        private string parallax_name;

        private List<Sprite_Character> character_sprites;
        private Sprite_Wrapped parallax;
        private List<Sprite_Picture> picture_sprites;
        public int oX;
        public int oY;
        public Spriteset_Map()
        {
            create_viewports();
            create_tilemap();
            create_parallax();
            create_characters();
            create_shadow();
            create_pictures();
            create_weather();
            create_timer();
            // On the overworld, each event named "MAP" plus a number pins that area on the minimap
            // once it is unlocked, so "MAP12" checks areas[12]. The suffix must parse as an
            // integer.
            if (Globals.game_map.isOverworldMap)
            {
                foreach (RPG.Event evt in Globals.data_map.events.Values)
                {
                    if (evt.name.StartsWith("MAP"))
                    {
                        int i = int.Parse(evt.name.Substring(3, evt.name.Length - 3));
                        if (Globals.game_party.unlocks.areas[i])
                        {
                            tilemap.minimap.add_pin(evt.x, evt.y);
                        }
                    }
                }
            }
            update();
        }

        public void create_viewports()
        {
            viewport1 = new Rectangle(0, 0, Globals.mapMaxWidth, Globals.mapMaxHeight);
        }

        public void create_tilemap()
        {
            tilemap = new TileMap2D(viewport1);

            // Any nonzero tile-sheet index switches loading to the per-slot naming in
            // PrepareBitmapTiles.
            bool customized = false;
            for (int i = 0; i < 9; i++)
                customized |= Globals.game_variables.get_tilemap_index(i) != 0;

            PrepareBitmapTiles(customized);

            if (Globals.game_temp == null)
                throw new NullReferenceException("Game_Temp");

            if (Globals.game_temp.in_battle && Globals.game_battle == null)
                throw new NullReferenceException("game_battle");

            if (Globals.game_map == null)
                throw new NullReferenceException("game_map");

            // Battle fields take tile data and passages from game_battle; otherwise they come from
            // the map.
            tilemap.map_data = Globals.game_temp.in_battle ? Globals.game_battle.data : Globals.game_map.data;
            tilemap.passages = Globals.game_temp.in_battle ? Globals.game_battle.passages : Globals.game_map.passages;


            if (tilemap.map_data == null)
                throw new NullReferenceException("tilemap.map_data");

            // Ceiling division: the number of sizeInTiles-wide blocks needed to cover the map,
            // counting a partly filled last block.
            tilemap.MaxiTileDrawW = (tilemap.map_data.sizex + TileMap2D.sizeInTiles - 1) / TileMap2D.sizeInTiles;
            tilemap.MaxiTileDrawH = (tilemap.map_data.sizey + TileMap2D.sizeInTiles - 1) / TileMap2D.sizeInTiles;
            if (Globals.game_map.isOverworldMap)
            {
                tilemap.CreateMiniMap();
            }
        }

        private static void PrepareBitmapTiles(bool customized)
        {
            if (customized)
            {
                for (int i = 0; i < 9; i++)
                {
                    int tm_index = Globals.game_variables.get_tilemap_index(i);
                    // Sheet names are "Tile" + suffix + index, so slot 2 with index 3 loads
                    // "TileA33"; index 0 adds nothing.
                    string tm_pref = tm_index > 0 ? tm_index.ToString() : "";
                    // Slot 8 with no index takes the map-dependent sheet instead of a fixed name.
                    if (i < 8 || tm_pref != "")
                        TileMap2D.SetBitmap(i, RPG.Cache.System("Tile" + tilemap_names[i] + tm_pref));
                    else
                        TileMap2D.SetBitmap(8, TileEBasedOnMapId());
                }
            }
            else
            {
                TileMap2D.SetBitmap(0, RPG.Cache.System("TileA1"));
                TileMap2D.SetBitmap(1, RPG.Cache.System("TileA2"));
                TileMap2D.SetBitmap(2, RPG.Cache.System("TileA3"));
                TileMap2D.SetBitmap(3, RPG.Cache.System("TileA4"));
                TileMap2D.SetBitmap(4, RPG.Cache.System("TileA5"));
                TileMap2D.SetBitmap(5, RPG.Cache.System("TileB"));
                TileMap2D.SetBitmap(6, RPG.Cache.System("TileC"));
                TileMap2D.SetBitmap(7, RPG.Cache.System("TileD"));
                TileMap2D.SetBitmap(8, TileEBasedOnMapId());
            }
        }

        internal static Texture2D TileEBasedOnMapId()
        {
            if (Globals.game_temp == null)
                throw new NullReferenceException("Globals.game_temp");

            if (Globals.game_map == null)
                throw new NullReferenceException("Globals.game_map");

            int map_id = Globals.game_map.map_id;
            // In battle the battle's map id decides, though the overworld test below still reads
            // game_map.
            if (Globals.game_temp.in_battle)
            {
                if (Globals.game_battle == null)
                    throw new NullReferenceException("Globals.game_battle");

                map_id = Globals.game_battle.map_id;
            }

            // The checks run in order, so map 287 gets TileE1 even though it is at least 151. Map
            // 300 gets TileE3, maps 90 and 76 get TileE2, and map 50 gets TileE1.
            if (Globals.game_map.isOverworldMap)
            {
                return RPG.Cache.System("TileE2");
            }
            else if (map_id == 287 || map_id == 288 || map_id == 314 || map_id == 321 || map_id == 322)
            {
                return RPG.Cache.System("TileE1");
            }
            else if (map_id >= 151)
            {
                return RPG.Cache.System("TileE3");
            }
            else if (map_id >= 85 || map_id == 76)
            {
                return RPG.Cache.System("TileE2");
            }
            else
            {
                return RPG.Cache.System("TileE1");
            }
        }

        public void create_parallax()
        {
            parallax = new Sprite_Wrapped(viewport1);
            parallax.visible = true;
            parallax.z = 1;
        }

        public void create_characters()
        {

            character_sprites = new List<Sprite_Character>();
            tilemap.fixed_chars = new List<Sprite_Character>();

            if (Globals.game_set.events != null)
            {
                foreach (int i in Globals.game_set.events.Keys)
                {
                    // Events not marked toDraw get no sprite. Fixed events are updated once here
                    // and handed to the tilemap, so update_characters never updates them again.
                    if (Globals.game_set.events[i].eve.toDraw)
                    {
                        var newCharacter = new Sprite_Character(viewport1, Globals.game_set.events[i]);
                        if (!Globals.game_set.events[i].eve.isFixed)
                        {
                            character_sprites.Add(newCharacter);
                        }
                        else
                        {
                            newCharacter.update();
                            tilemap.fixed_chars.Add(newCharacter);
                        }

                    }
                }
            }
            // Vehicles, followers and the player get sprites only outside battle.
            if (!Globals.game_temp.in_battle)
            {
                foreach (var veh in Globals.game_map.vehicles)
                {
                    var sprite = new Sprite_Character(viewport1, veh);
                    character_sprites.Add(sprite);
                }
                // Followers are shown only away from the overworld and while the show_caterpillar
                // switch is off, and each one gets deltaZ 0.
                bool doFollower = !Globals.game_map.isOverworldMap && !Globals.game_switches.show_caterpillar;
                int order = 1;
                if (doFollower)
                {
                    foreach (var follower in Globals.game_party.followers)
                    {
                        character_sprites.Add(new Sprite_Character(viewport1, follower));
                        character_sprites[character_sprites.Count - 1].character.deltaZ = 0;
                        order++;
                    }
                }
                // The player is always added last, and update_shadow looks up the player's sprite.
                character_sprites.Add(new Sprite_Character(viewport1, Globals.game_player));
                // On the overworld the player sprite is zoomed by 72 and its vertical origin is
                // set to 42.
                if (Globals.game_map.isOverworldMap)
                {
                    int zoom = 72;
                    character_sprites[character_sprites.Count - 1].zoom_x = zoom;
                    character_sprites[character_sprites.Count - 1].zoom_y = zoom;
                    character_sprites[character_sprites.Count - 1].oPos.Y = 42;
                }
            }

            if (Globals.game_set.events != null)
            {
                // Light sub-textures are built from the finished sprite list, so this step must
                // stay after all sprites are added.
                if (Globals.AutolightSettings.enabled)
                    tilemap.CreateLightSubTextures(character_sprites);
            }
        }

        public void create_shadow()
        {
        }

        public void create_weather()
        {
            weather = new Spriteset_Weather();
        }

        public void create_pictures()
        {
            picture_sprites = new List<Sprite_Picture>();
            // One sprite per entry 0..19 of the map screen's pictures; draw and DrawNoLight skip
            // those without a bitmap.
            for (int i = 0; i < 20; i++)
            {
                picture_sprites.Add(new Sprite_Picture(viewport1, Globals.game_map.screen.pictures[i]));
            }
        }

        public void create_timer()
        {
        }
        public void Dispose()
        {
            dispose_tilemap();
            dispose_parallax();
            dispose_characters();
            dispose_shadow();
            dispose_weather();
            dispose_pictures();
            dispose_timer();
            dispose_viewports();
        }
        public void dispose_tilemap()
        {
            tilemap.Dispose();
        }
        public void dispose_parallax()
        {
        }
        public void dispose_characters()
        {
            foreach (Sprite_Character character in character_sprites)
            {
                character.dispose();
            }
        }
        public void dispose_shadow()
        {
        }
        public void dispose_weather()
        {
            weather.dispose();
        }
        public void dispose_pictures()
        {
            foreach (Sprite_Picture sprite in picture_sprites)
            {
                sprite.dispose();
            }
        }
        public void dispose_timer()
        {
        }
        public void dispose_viewports()
        {
        }

        public void update()
        {
            // The battle state advances before any sprite reads it.
            if (Globals.game_temp.in_battle)
            {
                Globals.game_battle.update();
            }

            update_tilemap();
            update_parallax();
            update_characters();
            update_shadow();
            update_weather();
            update_pictures();
        }

        public void update_tilemap()
        {
            // The tilemap origin is the display position divided by 8, so display_x 256 gives oX
            // 32.
            oX = Globals.game_set.display_x / 8;
            oY = Globals.game_set.display_y / 8;
            tilemap.oPos.X = oX;
            tilemap.oPos.Y = oY;
            
            tilemap.Update();

        }

        public void refresh_lightmaps()
        {
            if (!RPG.Constants.Lighting)
                return;

            // This reads as (enabled and not yet initialised) or area_changed, so an area change
            // rebuilds the lights even when autolight is off.
            if (Globals.AutolightSettings.enabled && !tilemap.light_initialized || tilemap.area_changed)
            {
                tilemap.area_changed = false;
                tilemap.CreateLightSubTextures(character_sprites);
                // This uses the player's sprite when there is one, and no character light otherwise.
                update_shadow();
            }
        }

        public void update_parallax()
        {
            if (Globals.game_temp.in_battle)
            {
                // The sheet is reloaded only when the name changes, and an empty name is recorded
                // without loading anything. The offsets are recomputed on every update.
                if (parallax_name != Globals.game_battle.parallax_name)
                {
                    parallax_name = Globals.game_battle.parallax_name;
                    if (parallax_name != "")
                    {
                        
                        parallax.bitmap = RPG.Cache.Parallax(parallax_name);
                    }
                }
                parallax.oPos.X = Globals.game_battle.calc_parallax_x(parallax.bitmap);
                parallax.oPos.Y = Globals.game_battle.calc_parallax_y(parallax.bitmap);
                parallax.update();
            }
            else
            {
                if (parallax_name != Globals.game_map.parallax_name)
                {
                    parallax_name = Globals.game_map.parallax_name;
                    if (parallax_name != "")
                    {
                        parallax.bitmap = RPG.Cache.Parallax(parallax_name);
                    }
                }
                parallax.oPos.X = Globals.game_map.calc_parallax_x(parallax.bitmap);
                parallax.oPos.Y = Globals.game_map.calc_parallax_y(parallax.bitmap);
                parallax.update();
            }
        }

        public void update_characters()
        {
            // A refresh request from the map rebuilds the whole sprite list and then clears the
            // flag, so the rebuild happens once per request.
            if (Globals.game_map != null && Globals.game_map.spriteset_need_character_refresh)
            {
                dispose_characters();
                create_characters();
                Globals.game_map.spriteset_need_character_refresh = false;
            }
            foreach (Sprite_Character character in character_sprites)
            {
                character.update();
            }
            // Light sub-textures follow after the characters have moved.
            tilemap.UpdateLightSubTextures();
        }

        public void update_shadow()
        {
            if (Globals.AutolightSettings.enabled)
            {
                var player_sprite = character_sprites.FirstOrDefault(s => s.character == Globals.game_player);
                if (Globals.AutolightSettings.character && player_sprite != null)
                {
                    // The light follows the player's sprite, which is absent in battle.
                    tilemap.UpdateCharacterLightMapSubTexture(player_sprite);
                    tilemap.CreateLightMapTex(player_sprite);
                }
                else
                {
                    tilemap.CreateLightMapTex(null);
                }
            }
        }

        public void update_weather()
        {
            // Rain, storm or snow as the map screen sets it (event command 236), drifting with the map.
            weather.type = Globals.game_map.screen.weather_type;
            weather.max = (int)Globals.game_map.screen.weather_max;
            weather.ox = Globals.game_map.display_x / 8;
            weather.oy = Globals.game_map.display_y / 8;
            weather.update();
        }

        public void update_pictures()
        {
            foreach (Sprite_Picture pic in picture_sprites)
                pic.update();
        }

        /// <summary>
        /// Draw the parallax if not batching.
        /// </summary>
        internal void DrawParallax(bool batching)
        {
            if (!batching)
            {
                // Opens and ends its own SpriteBatch, so it runs outside any other batch.
                Globals.SpriteBatchBegin("DrawParallax",DrawContext.Map, SpriteSortMode.Deferred);
                parallax.Draw((int)Globals.game_map.screen.shake);
                Globals.SpriteBatch.End();
            }
        }

        internal void pre_draw()
        {
            tilemap.pre_draw();
        }

        /// <summary>
        /// Draw the tilemap without light
        /// </summary>
        /// <param name="shake">Screen shake value: animations/maps</param>
        internal void draw(int? shake)
        {

            tilemap.DrawNoLight();

            // A null shake falls back to the current battle or map screen shake.
            if (shake == null)
                if (Globals.game_temp.in_battle)
                    shake = (int)Globals.game_battle.screen.shake;
                else
                    shake = (int)Globals.game_map.screen.shake;
            // draw all characters
            foreach (Sprite_Character character in character_sprites)
            {
                // Characters are drawn after the unlit tile layer and before the light layer, so
                // the light pass lands on top of them.
                if (inView(character))
                    character.Draw((int)shake);
            }

            tilemap.DrawLight();
            if (!Globals.game_temp.in_battle) weather.draw();

            // draw pictures (not in battle)
            if (!Globals.game_temp.in_battle)
                foreach (Sprite_Picture pic in picture_sprites)
                {
                    if (pic.bitmap != null)
                        pic.Draw((int)shake);
                }
        }

        private bool inView(Sprite_Character sprite)
        {
            // On-screen test with a margin of one sprite height vertically and half a width
            // horizontally. A 32-pixel-wide sprite counts as visible for x above -16 and below
            // renderSize.X + 16.
            return (sprite.y > -sprite.height && sprite.x > -sprite.width/2 && sprite.y < Globals.renderSize.Y + sprite.height && sprite.x < Globals.renderSize.X + sprite.width/2);
        }

        internal void DrawLight4Battle()
        {
           tilemap.DrawLight();
        }

        internal void DrawNoLight()
        {
            // Same as draw, but without the light layer and weather, and with the shake always
            // taken from the screen.
            tilemap.DrawNoLight();

            int shake = (int)(Globals.game_temp.in_battle ? Globals.game_battle.screen.shake : Globals.game_map.screen.shake); 
            // draw all characters
            foreach (Sprite_Character character in character_sprites)
            {
                if (inView(character))
                    character.Draw(shake);
            }
            // draw pictures (not in battle)
            if (!Globals.game_temp.in_battle)
                foreach (Sprite_Picture pic in picture_sprites)
                    if (pic.bitmap != null)
                        pic.Draw(shake);
        }

        internal static Texture2D get_bitmap(int p)
        {
            int tm_index = Globals.game_variables.get_tilemap_index(p);
            string tm_pref = tm_index > 0 ? tm_index.ToString() : "";
            // Uses the same naming rule as PrepareBitmapTiles, for a single slot.
            if (p < 8 || tm_pref != "")
                return RPG.Cache.System("Tile" + Spriteset_Map.tilemap_names[p] + tm_pref);
            return Spriteset_Map.TileEBasedOnMapId();
        }

        public bool has_parallax { get { return parallax_name != ""; } }

        internal void add_map_pin(int x, int y)
        {
            tilemap.minimap.add_pin(x, y);
        }

        internal Sprite get_sprite_for_event(Game_Event found_event)
        {
            // First throws when no sprite matches. That includes fixed events, because those are
            // kept only in tilemap.fixed_chars.
            return this.character_sprites.First(s => s.character == found_event);
        }
    }

}
