/*
 * Draws a three-layer grid of short tile ids: id ranges pick a tileset texture in bitmaps and
 * whether a tile is one cell or an autotile built from 16-pixel quarters. pre_draw picks a mode
 * each frame: direct drawing, one baked texture when the map fits mapMaxWidth by mapMaxHeight or
 * in battle, or a scrolling grid of chunk render targets. The chunks are split into below- and
 * above-character layers and rebaked at the edges as oPos moves. A1 autotiles animate through
 * per-step textures chosen by Update's timer. Lighting turns events into obstacles and sources,
 * bakes shadow textures, composes a downscaled light map and multiplies it over the scene.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using RPG;

namespace ProjectOne {
    internal class TileMap2D {
        private const float scale = 1f;

        /// <summary>
        /// Pixel size of one tile cell in a source tileset. DrawTileAx writes shadowMapTileS back
        /// into it on every call, so a different value only lasts until the next layer-0 or
        /// autotile draw.
        /// </summary>
        public static int tileSize_source = 32;
        public static int tileSize_destination = 32;
        private const int shadowMapTileS = 32;
        /// <summary>
        /// Edge length of one chunk (MaxiTile) in tiles. With 32-pixel tiles a chunk texture is 4 *
        /// 32 = 128 pixels square, and chunk column c starts at map pixel c * 128.
        /// </summary>
        public static int sizeInTiles = 4;

        /// <summary>
        /// Tileset ids 1..1023 form four 256-id blocks. DrawTileBCDE maps each block to
        /// bitmaps[5..8] through mapValue / 256 + 5, so id 0 and ids 1..255 share slot 5, 256..511
        /// use slot 6, and so on.
        /// </summary>
        private const int firstTileB = 1;
        private const int lastTileB = 256;
        private const int firstTileC = 256;
        private const int lastTileC = 512;
        private const int firstTileD = 512;
        private const int lastTileD = 768;
        private const int firstTileE = 768;
        private const int lastTileE = 1024;

        /// <summary>
        /// A5 ids are single cells laid out like the B-E sheets but read from bitmaps[4].
        /// </summary>
        private const int firstTileA5 = 1536;
        private const int lastTileA5 = 1664;

        /// <summary>
        /// Each autotile block holds 48 consecutive ids per autotile, one per variant: A1 spans 768
        /// ids (16 autotiles), and A2, A3 and A4 span 1536 ids (32 autotiles) each, on
        /// bitmaps[0..3].
        /// </summary>
        private const int firstTileA1 = 2048;
        private const int lastTileA1 = 2816;

        private const int firstTileA2 = 2816;
        private const int lastTileA2 = 4352;

        private const int firstTileA3 = 4352;
        private const int lastTileA3 = 5888;

        private const int firstTileA4 = 5888;
        private const int lastTileA4 = 7424;

        /// <summary>
        /// Each array is {exclusive lower depth, inclusive upper depth, depth used when drawing the
        /// baked chunk}. FillWithTiles keeps a tile only if getLayer / 200 lies in (first, second].
        /// getLayer yields 0.01, 0.06, 0.1, 0.15 or 0.2, which all fall in the lowest range, while
        /// 160 / 200 = 0.8 falls only in the highest.
        /// </summary>
        private float[] completeLayerBounds = new float[] { 0, 1, 0.2f };
        private float[] lowestLayerBounds = new float[] { 0f, 0.325f, 0.2f };
        private float[] highestLayerBounds = new float[] { 0.325f, 1f, 0.8f };

        /// <summary>
        /// Quarter lists for kind-4 autotiles (A2 autotiles in column 7 of the sheet). An entry v
        /// picks the 16-pixel cell at column (v - 1) % 4, row (v - 1) / 4 from the autotile's
        /// source origin, so 19 means x + 32, y + 64. Rows with six entries add two quarters that
        /// drawVariantX places below the tile.
        /// </summary>
        private readonly static short[][] rectanglesTable = new short[][] {
            new short[]{  19,18,15,14 },new short[]{  3,18, 15,14 },new short[]{  19,4,15,14 },new short[]{  3,4, 15,14 },
            new short[]{  19,18,15, 8 },new short[]{  3,18, 15, 8 },new short[]{  19,4,15, 8 },new short[]{  3,4, 15, 8 },
            new short[]{  19,18,7,14 },new short[]{  3,18, 7,14 },new short[]{  14,4,7,14 },new short[]{  1,2 ,13,14 },
            new short[]{  19,18,7, 8 },new short[]{  3,18, 7, 8 },new short[]{  19,4,7, 8 },new short[]{  3,4, 7, 8 },

            new short[]{  17,18,13,14 },new short[]{  17,4,13,14 },new short[]{  17,15,13,8 },new short[]{  17,4,13, 8 },
            new short[]{  11,10,15,14 },new short[]{  11,10,15, 8 },new short[]{  11,10,7,14 },new short[]{  11,10,7, 8 },
            //40
            new short[]{  19,20,15,16 },new short[]{  19,12,7,16 },new short[]{  3,12,15,16 },new short[]{   3,20, 7,16 },

            //44
            new short[]{  19,18,15,14,23,22 },new short[]{  3,18, 15,14,23,22 },new short[]{  19,4,15,14,23,22 },new short[]{  3,4, 15,14,23,22 },
            //48
            new short[]{  17,20,13,16 },new short[]{  11,10,15,14,23,22 },new short[]{  9,10,13,14 },new short[]{  9,10,13,14,17, 8 },
            new short[]{  11,12,15,16 } ,new short[]{  11,12,15,16,7,20 } ,new short[]{  19,20,15,16,23,24 } ,new short[]{  3,20, 15,16,23,24 },
            new short[]{  17,18,13,14,21,22 },new short[]{  17,4,13,14,21,22 },new short[]{  9,12,13,16 },new short[]{  9,10,13,14,21,22 },
            new short[]{  17,20,13,16,21,24 },new short[]{  11,12,15,16,23,24 },new short[]{  9,12,13,16,21,24 }
        };

        /// <summary>
        /// Quarter lists for kind-2 autotiles (A3 and the odd A4 rows); entries 1..16 address a
        /// 4-by-4 grid of 16-pixel cells, that is a 64-by-64 block two tiles square, one list per
        /// variant 0..15.
        /// </summary>
        private readonly static short[][] rectangles22 = new short[][] {
            new short[]{ 11,10,7,6 },new short[]{  9,10,5,6 },new short[]{ 3,2,7,6 },new short[]{ 1,2,5,6 },
            new short[]{ 11,12,7,8 },new short[]{  9,12,5,8 },new short[]{ 3,4,7,8 },new short[]{ 1,4,5,8 },
            new short[]{ 11,10,15,14 },new short[]{  9,10,13,14 },new short[]{ 3,2,15,14 },new short[]{ 1,2,13,14 },
            new short[]{ 11,12,15,16 },new short[]{  9,12,13,16 },new short[]{ 3,4,15,16 },new short[]{ 1,4,13,16}
        };
        /// <summary>
        /// Quarter lists for kind-1 autotiles; entries 1..8 cover two rows of four 16-pixel cells,
        /// a 64-by-32 block, indexed by variants 0..3.
        /// </summary>
        private readonly static short[][] rectangles12 = new short[][] {
            new short[]{  3,2,7,6},
            new short[]{  1,2,5,6},
            new short[]{  3,4,7,8},
            new short[]{  1,4,5,8}
        };
        /// <summary>
        /// Quarter lists for kind-3 autotiles; entries 1..24 address six rows of 16-pixel cells, a
        /// block two tiles wide and three tall. drawVariantX only accepts variants below 47.
        /// </summary>
        private readonly static short[][] rectangles32 = new short[][] {
            new short[]{  19,18,15,14},new short[]{  3,18,15,14},new short[]{  19,4,15,14},new short[]{  3,4,15,14},
            new short[]{  19,18,15,8},new short[]{  3,18,15,8},new short[]{  19,4,15,8},new short[]{  3,4,15,8},
            new short[]{  19,18,7,14},new short[]{  3,18,7,14},new short[]{  14,4,7,14},new short[]{  3,4,7,14},
            new short[]{  19,18,7,8},new short[]{  3,18,7,8},new short[]{  19,4,7,8},new short[]{  3,4,7,8},

            new short[]{  17,18,13,14},new short[]{  17,4,13,14},new short[]{  17,18,13,8},new short[]{  17,4,13,8},
            new short[]{  11,10,15,14},new short[]{  11,10,15,8},new short[]{  11,10,7,14},new short[]{  11,10,7,8},
            //40
            new short[]{  19,20,15,16},new short[]{  19,20,7,16},new short[]{  3,20,15,16},new short[]{   3,20,7,16},

            //44
            new short[]{  19,18,23,22},new short[]{  3,18,23,22},new short[]{  19,4,23,22},new short[]{  3,4,23,22},

            //48
            new short[]{  17,20,13,16},new short[]{  11,10,23,22},
            new short[]{9,10,13,14},new short[]{9,10,13,8},
            new short[]{  11,12,15,16},new short[]{  11,12,7,16},
            new short[]{  19,20,23,24},new short[]{  3,20,23,24},
            new short[]{17,18,21,22},new short[]{  17,4,21,22},
            new short[]{9,12,13,16},new short[]{  9,10,21,22},
            new short[]{17,20,21,24},new short[]{  11,12,23,24},
            new short[]{  1,2,5,6}//16
        };
        /// <summary>
        /// Releases every static GPU resource shared by all instances: the light map, the tileset
        /// textures, the full pre-render and both layers of each chunk. Leaving the fields null
        /// makes the constructor rebuild lightmap_rt and pre_draw rebuild the chunks and pre-render
        /// on next use.
        /// </summary>
        internal static void destroy() {
            MC.Dispose(lightmap_rt);
            lightmap_rt = null;
            for (int i = 0; i < bitmaps.Length; i++) {
                MC.Dispose(bitmaps[i]);
                bitmaps[i] = null;
            }
            if (preRenderedTargets != null) {
                preRenderedTargets.Dispose();
            }
            preRenderedTargets = null;
            if (MaxiTiles != null) {
                for (int i = 0; i < MaxiTiles.GetLength(0); i++) {
                    for (int j = 0; j < MaxiTiles.GetLength(1); j++) {
                        var t = MaxiTiles[i, j, 0]; if (t != null) { t.Dispose(); }
                        MaxiTiles[i, j, 0] = null;
                        t = MaxiTiles[i, j, 1]; if (t != null) { t.Dispose(); }
                        MaxiTiles[i, j, 1] = null;
                    }
                }
            }
            MaxiTiles = null;
        }
        /// <summary>
        /// Scratch reference to the quarter list chosen by the latest drawVariantX call; it is
        /// static, so it is shared by every instance.
        /// </summary>
        private static short[] rectanglesToDraw;
        /// <summary>
        /// Sprites drawn into the tile layers themselves. FillWithTiles bakes them into chunks and
        /// DrawAllTiles draws them directly, so they move only when the chunks are rebaked.
        /// </summary>
        internal List<Sprite_Character> fixed_chars;
        /// <summary>
        /// One Tile covering up to mapMaxWidth by mapMaxHeight pixels, holding maxAnimations render
        /// targets, used when the whole below-character map is baked at once.
        /// </summary>
        private static Tile preRenderedTargets = null;
        /// <summary>
        /// Chunk grid indexed [column, row, layer]. Layer 0 holds below-character content with
        /// maxAnimations textures. Layer 1 holds above-character content with a single texture.
        /// </summary>
        private static Tile[,,] MaxiTiles = null;
        /// <summary>
        /// Number of chunk columns and rows drawn, and the modulus CreateMaxiTile and
        /// ShiftTileMatrix apply to chunk coordinates; DrawTiles draws the smaller of these and the
        /// matrix size.
        /// </summary>
        public int MaxiTileDrawW, MaxiTileDrawH;
        private static int MaxiTileMatrixW = 0;
        private static int MaxiTileMatrixH = 0;
        /// <summary>
        /// Texture slots: 0..3 are A1..A4, 4 is A5 and 5..8 are the B..E sheets, following the
        /// indexes DrawTileAx and DrawTileBCDE compute.
        /// </summary>
        public static Texture2D[] bitmaps = new Texture2D[9];

        /// <summary>
        /// Shared 16-pixel source cell for one autotile quarter. drawVariantX trims its height by 4
        /// for the extra quarters and puts it back afterwards, so the next quarter starts at 16
        /// again.
        /// </summary>
        private static Rectangle miniRectangleSource = new Rectangle(0, 0, 16, 16);
        private const int miniRectangleSize = 16;

        private static Rectangle variantDestination = new Rectangle(0, 0, 0, 0);

        /// <summary>
        /// Source offset per animation step: waves step two tiles right, waterfalls one tile down,
        /// static autotiles not at all.
        /// </summary>
        private static Microsoft.Xna.Framework.Point animatedDelta = Microsoft.Xna.Framework.Point.Zero;
        /// <summary>
        /// animatedTilesTime cycles 0..2 and indexes the per-step chunk textures. steppingTilesTime
        /// follows 0,1,2,1 and picks the light step.
        /// </summary>
        int animatedTilesTime, steppingTilesTime;

        private DrawMode drawMode;

        private List<LightSource> sources;
        private static RenderTarget2D lightmap_rt;
        public Texture2D characterLightMap;
        /// <summary>
        /// The constructor sets 4, so lightmap_rt is a quarter of renderSize in each axis and
        /// DrawLight scales it back up by the same factor.
        /// </summary>
        private static int lightMapScale = 1;
        private int old_shadow_frame = 0;
        public bool light_initialized;
        /// <summary>
        /// Number of precomputed shadow-map steps. The constructor sets 1, which makes
        /// CreateLightMapTex's frame always 0.
        /// </summary>
        private static int n_lightsteps = 3;
        /// <summary>
        /// GenerateSources stops once a source gets id sources_hardlimit - 1, so at most
        /// sources_hardlimit sources exist (48 after the constructor runs).
        /// </summary>
        private static int sources_hardlimit = 96;
        /// <summary>
        /// Indexed [light step][source id]; ids are list positions in sources, so
        /// shadowMaps[step][i] belongs to sources[i].
        /// </summary>
        private Texture2D[][] shadowMaps;
        internal bool refresh_lights;
        /// <summary>
        /// Static scratch rectangles shared by every chunk bake and draw. utilityRectDest carries
        /// the last tile position into DrawRPGMShadows and a chunk's map position into
        /// DrawMaxiTile. utilityRectDrawn accumulates the bounding box of what a bake drew. Because
        /// they are shared, one bake or draw must finish before the next starts.
        /// </summary>
        private static Rectangle utilityRectDest, utilityRectSource, utilityRectView, utilityRectDrawn;

        internal Sprite_Minimap minimap;

        /// <summary>
        /// map_data is read as [x, y, layer] with 0 meaning empty. passages is indexed by tile id
        /// and read by getLayer for depth bits.
        /// </summary>
        public ShortTable map_data, passages;
        public bool area_changed;
        /// <summary>
        /// When Width is 0 or less, every event counts for lights and obstacles; otherwise only
        /// events whose x and y lie inside it, Right and Bottom included.
        /// </summary>
        public Rectangle area;
        /// <summary>
        /// View origin in map pixels. ooPos holds the origin the light map was last built for.
        /// </summary>
        public Microsoft.Xna.Framework.Point oPos;
        Microsoft.Xna.Framework.Point ooPos;
        private bool disposed;

        /// <summary>
        /// 32-pixel cell at (32, 96) in bitmaps[5] that DrawRPGMShadows lays over shadow-receiving
        /// floor tiles.
        /// </summary>
        Rectangle shadow_source = new Rectangle(32, 96, 32, 32);

        /// <summary>
        /// Chunk coordinates of the top-left chunk; -1 marks the grid as not yet built, which makes
        /// pre_draw bake everything once.
        /// </summary>
        int lastI = -1, lastJ = -1;

        /// <summary>
        /// Count of per-step textures per animated chunk; 3 matches the 0..2 range of
        /// animatedTilesTime.
        /// </summary>
        int maxAnimations = 1;
        Microsoft.Xna.Framework.Color tileColor = Microsoft.Xna.Framework.Color.White;
        internal enum DrawMode {
            preRenderedFull,
            maxiTiles,
            noFramebuffers
        }

        /// <summary>
        /// A baked chunk: textures per animation step, the sub-rectangle of them that holds content
        /// (bounds), its sprite depth, whether it animates, and whether a bake drew nothing.
        /// </summary>
        private class Tile {
            public Texture2D[] sourceTex;
            public Rectangle bounds;
            public float layer;
            public bool animated;
            public bool isEmpty;

            public Tile(Texture2D[] Texture2D, Rectangle bounds, float layer, bool animated) {
                sourceTex = Texture2D;
                this.bounds = bounds;
                this.layer = layer;
                this.animated = animated;
            }

            /// <summary>
            /// Shallow copy: the clone shares the same sourceTex array, so disposing one disposes
            /// the other's textures too.
            /// </summary>
            internal Tile Clone() {
                return (Tile)MemberwiseClone();
            }

            internal void Dispose() {
                foreach (var tex in sourceTex) {
                    MC.Dispose(tex);
                }
                sourceTex = null;
            }
        }

        /// <summary>
        /// Every construction overwrites the static light settings, so the last instance built
        /// decides them for all. The light map is only created while lightmap_rt is null, so an
        /// existing one is reused.
        /// </summary>
        public TileMap2D(Rectangle rect) {
            maxAnimations = Constants.IsLowMemory ? 1 : 3;

            lightMapScale = 4;
            n_lightsteps = 1;
            sources_hardlimit = 48;
            if (Constants.Lighting && lightmap_rt == null) {
                lightmap_rt = TextureFactory.MakeRenderTarget(Globals.Device, Globals.renderSize.X / lightMapScale, Globals.renderSize.Y / lightMapScale, false, SurfaceFormat.Color, DepthFormat.None,"Tilemap2D.Constructor");
            }
        }
        /// <summary>
        /// Draws the layer-0 ids of the screen-sized block of tiles starting at the tile containing
        /// oPos. The block is clamped to the map size, and the +1 covers the partly visible tile at
        /// the far edge.
        /// </summary>
        public void DrawBelow() {
            Globals.SpriteBatchBegin("TileMap2D.DrawBelow", DrawContext.Map, SpriteSortMode.Deferred);
            var destination = new Rectangle(0, 0, shadowMapTileS, shadowMapTileS);
            var source = new Rectangle(-oPos.X % shadowMapTileS, -oPos.Y % shadowMapTileS, shadowMapTileS, shadowMapTileS);

            var firstI = oPos.X / shadowMapTileS;
            var lastI = Math.Min(firstI + Globals.renderSize.X / shadowMapTileS + 1, map_data.sizex);
            var firstJ = oPos.Y / shadowMapTileS;
            var lastJ = Math.Min(firstJ + Globals.renderSize.Y / shadowMapTileS + 1, map_data.sizey);

            for (int i = firstI; i < lastI; i++) {
                for (int j = firstJ; j < lastJ; j++) {
                    short mapVal = map_data[i, j, 0];
                    if (mapVal != 0) DrawTileAx(mapVal, ref destination, ref source, 0f, animatedTilesTime);
                    source.Y += shadowMapTileS;
                }
                source.X += shadowMapTileS;
                source.Y = -oPos.Y % shadowMapTileS;
            }
            Globals.SpriteBatch.End();
        }
        public void DrawAbove() {
        }
        /// <summary>
        /// Ids 1..1023 go to the B-E sheets and all others to the autotile/A5 path. Callers skip id
        /// 0 before calling.
        /// </summary>
        private void DrawTile(short mapValue, ref Rectangle source, ref Rectangle destination, float layer, int currentStep) {
            if (mapValue > 0 && mapValue < lastTileE) {
                DrawTileBCDE(mapValue, ref source, ref destination, layer);
            } else {
                DrawTileAx(mapValue, ref source, ref destination, layer, currentStep);
            }
        }
        /// <summary>
        /// The id picks a 256-id sheet, and each sheet holds two pages of 8 columns by 16 rows
        /// placed side by side. Example: id 300 gives sheet 6, index 44, page 0, source (128, 160).
        /// Id 200 gives sheet 5, index 200, page 1, row 25 % 16 = 9, source (256, 288).
        /// </summary>
        private void DrawTileBCDE(short mapValue, ref Rectangle source, ref Rectangle destination, float layer) {
            int bitmapIndex = mapValue / 256 + 5;
            int tileIndex = mapValue % 256;
            int page = tileIndex / 128;
            source.Y = (tileIndex / 8) % 16 * tileSize_source;
            source.X = tileIndex % 8 * tileSize_source + page * tileSize_source * 8;
            source.Width = tileSize_source;
            source.Height = tileSize_source;
            Globals.SpriteBatch.Draw(bitmaps[bitmapIndex], destination, source, Microsoft.Xna.Framework.Color.White, 0.0f, Microsoft.Xna.Framework.Vector2.Zero, SpriteEffects.None, layer);
        }

        /// <summary>
        /// Classifies the id, then works out the texture slot, the source origin of the tile or
        /// autotile block, the autotile variant (id offset % 48) and a tileType. tileType 0 means a
        /// single cell. Otherwise its magnitude gives the block height in tiles (4 meaning a 3-tall
        /// table block), and a negative sign marks an animated A1 autotile. drawVariantX then
        /// assembles the quarters.
        /// </summary>
        private void DrawTileAx(short mapValue, ref Rectangle source, ref Rectangle destination, float layer, int currentStep) {
            int bitmapIndex = 0;
            short tileType = 0;
            int tileOffset = 0;
            int autotileVariant = -1, autotileIndex = -1;
            TileMap2D.tileSize_source = shadowMapTileS;
            source.Width = tileSize_source;
            source.Height = tileSize_source;
            if (mapValue >= firstTileA5 && mapValue < lastTileA5) {
                bitmapIndex = 4;
                tileOffset = (mapValue - firstTileA5) % 256;
                int page = tileOffset / 128;
                source.Y = (tileOffset / 8) % 16 * tileSize_source;
                source.X = tileOffset % 8 * tileSize_source + page * tileSize_source * 8;
            } else if (mapValue >= firstTileA1 && mapValue < 2816) {
                // A1 autotiles sit in 8-by-6-tile regions, two per row: index 5 (ids 2288..2335)
                // gives (5 / 4) % 2 = 1, so X = 256 and Y = 0. The quadrant (index % 4) then picks
                // a 2-by-3 slot inside the region.
                bitmapIndex = 0;
                tileOffset = mapValue - firstTileA1;
                autotileIndex = tileOffset / 48;
                autotileVariant = tileOffset % 48;
                source.X = (autotileIndex / 4) % 2 * tileSize_source * 8;
                source.Y = (autotileIndex / 4) / 2 * tileSize_source * 6;
                int quadrant = autotileIndex % 4;
                if (tileOffset >= 0 && tileOffset < firstTileA5) {
                    if (source.X == 0 && source.Y == 0) {
                        switch (quadrant) {
                            case 0:
                                tileType = -3;
                                break;
                            case 1:
                                tileType = -3;
                                source.Y += 3 * tileSize_source;
                                break;
                            case 2:
                                tileType = 3;
                                source.X += 6 * tileSize_source;
                                break;
                            case 3:
                                tileType = 3;
                                source.Y += 3 * tileSize_source;
                                source.X += 6 * tileSize_source;
                                break;
                        }
                    } else {
                        //0 1
                        //2 3
                        switch (quadrant) {
                            // Outside the first region the right-hand slots are waterfalls (-1,
                            // animated downward), while the left-hand slots are waves (-3,
                            // animated sideways).
                            case 0:
                                tileType = -3;
                                break;
                            case 2:
                                tileType = -3;
                                source.Y += 3 * tileSize_source;
                                break;
                            case 1:
                                tileType = -1;
                                source.X += 6 * tileSize_source;
                                break;
                            case 3:
                                tileType = -1;
                                source.Y += 3 * tileSize_source;
                                source.X += 6 * tileSize_source;
                                break;
                        }
                    }

                }
            } else if (isTileA2(mapValue)) {
                // A2 blocks are 2 tiles wide and 3 tall, 8 per row. Column 7 (X = 14 tiles, for
                // example ids 3152..3199) becomes kind 4, the table layout, and its depth is
                // lowered by 0.005 so it sorts under other tiles of the same layer.
                bitmapIndex = 1;
                tileType = 3;
                tileOffset = mapValue - 2816;
                autotileVariant = tileOffset % 48;
                autotileIndex = tileOffset / 48;
                if (tileOffset >= 0 && tileOffset < firstTileA5) {
                    source.Y = autotileIndex / 8 * 3 * tileSize_source;
                    source.X = autotileIndex % 8 * 2 * tileSize_source;
                    if (source.X == 14 * tileSize_source) {
                        tileType = 4;
                        layer -= 5e-3f;
                    }
                }
            } else if (isTileA3(mapValue)) {
                // A3 blocks are 2 tiles square, 8 per row, drawn as kind 2.
                bitmapIndex = 2;
                tileType = 2;
                tileOffset = mapValue - 4352;
                autotileVariant = tileOffset % 48;
                autotileIndex = tileOffset / 48;
                if (tileOffset >= 0 && tileOffset < firstTileA5) {
                    source.Y = autotileIndex / 8 * 2 * tileSize_source;
                    source.X = autotileIndex % 8 * 2 * tileSize_source;

                }
            } else if (isTileA4(mapValue)) {
                // A4 rows alternate 3-tall kind-3 blocks and 2-tall kind-2 blocks, so a row pair
                // spans 5 tiles. Y = (5 * (row / 2) + 3 * (row % 2)) tiles gives rows 0, 1, 2, 3
                // at 0, 3, 5 and 8 tiles.
                bitmapIndex = 3;
                int autotileSize = 48;
                int wallIndex = (mapValue - 5888) / autotileSize;
                int row = wallIndex / 8;
                int column = wallIndex % 8;
                tileOffset = (mapValue - 5888) % autotileSize;
                tileType = (row % 2 == 0) ? (short)3 : (short)2;
                source.Y = (5 * (row / 2) + 3 * (row % 2)) * tileSize_source;
                autotileVariant = tileOffset % 48;
                source.X = column * 2 * tileSize_source;
            }

            if (tileType == 0) {
                Globals.SpriteBatch.Draw(bitmaps[bitmapIndex], destination, source, tileColor, 0f, Microsoft.Xna.Framework.Vector2.Zero, SpriteEffects.None, layer);
            } else {
                // Autotile source covers the whole block: two tiles wide and |tileType| tall, with
                // kind 4 forced to 3 tall, so drawVariantX can add quarter offsets and animation
                // steps inside it.
                source.Width = tileSize_source * 2;
                source.Height = tileSize_source * (tileType == 4 ? 3 : Math.Abs(tileType));
                drawVariantX(bitmaps[bitmapIndex], ref destination, ref source, tileType, autotileVariant, false, layer, currentStep);
            }
        }
        //destination assumed to be pre-filled with correct X and Y
        private void drawVariantX(Texture2D bitmap, ref Rectangle originalDestination, ref Rectangle source, short tileType, int autotileVariant, bool isMiniMap, float layer, int currentStep) {
            short tileKind = Math.Abs(tileType);
            if (tileKind == 1 && autotileVariant < 4) {
                rectanglesToDraw = TileMap2D.rectangles12[autotileVariant];
            } else if (tileKind == 2 && autotileVariant < 16) {
                rectanglesToDraw = TileMap2D.rectangles22[autotileVariant];
            } else if (tileKind == 3 && autotileVariant < 47) {
                rectanglesToDraw = TileMap2D.rectangles32[autotileVariant];
            } else if (tileKind == 4 && autotileVariant < 47) {
                rectanglesToDraw = TileMap2D.rectanglesTable[autotileVariant];
            } else {
                return;
            }
            variantDestination.X = originalDestination.X;
            variantDestination.Y = originalDestination.Y;
            variantDestination.Width = originalDestination.Width / 2;
            variantDestination.Height = originalDestination.Height / 2;
            // The minimap path ignores animation and extra quarters and draws only the first four,
            // in white.
            if (isMiniMap) {
                for (int index = 0; index < 4; ++index) {
                    Rectangle rectangle = new Rectangle();
                    rectangle.X = source.X + (rectanglesToDraw[index] - 1) % 4 * 16;
                    rectangle.Y = source.Y + (rectanglesToDraw[index] - 1) / 4 * 16;
                    rectangle.Width = 16;
                    rectangle.Height = 16;
                    variantDestination.X = originalDestination.X + index % 2 * variantDestination.Width;
                    variantDestination.Y = originalDestination.Y + index / 2 * variantDestination.Height;
                    Globals.SpriteBatch.Draw(bitmap, variantDestination, rectangle, Microsoft.Xna.Framework.Color.White,0.0f, Microsoft.Xna.Framework.Vector2.Zero, SpriteEffects.None, layer);
                }
                return;
            }
            if (tileType < 0) {
                if (tileType == -1) {
                    // Waterfall
                    animatedDelta.X = 0;
                    animatedDelta.Y = tileSize_source;
                } else if (tileType == -3) {
                    // Waves
                    animatedDelta.X = tileSize_source * 2;
                    animatedDelta.Y = 0;
                }
            } else {
                animatedDelta.X = 0;
                animatedDelta.Y = 0;
            }
            // For each quarter, the source cell is shifted by animatedDelta * currentStep. For a
            // wave at step 2 this moves 128 pixels right, to the next frame in the sheet.
            for (int index = 0; index < rectanglesToDraw.Length; ++index) {
                // Entries 4 and 5 go into a third row raised by 4 pixels. With 16-pixel halves,
                // entry 4 spans y + 28 to y + 40, overlapping the tile's bottom 4 pixels and the
                // next tile's top 8. The source skips its top 4 pixels to match, and the depth is
                // 0.001 higher.
                if (index > 3) {
                    miniRectangleSource.X = source.X + animatedDelta.X * currentStep + (rectanglesToDraw[index] - 1) % 4 * 16;
                    miniRectangleSource.Y = source.Y + animatedDelta.Y * currentStep + (rectanglesToDraw[index] - 1) / 4 * 16 + 4;
                    miniRectangleSource.Height -= 4;

                    variantDestination.X = originalDestination.X + index % 2 * variantDestination.Width;
                    variantDestination.Y = originalDestination.Y + index / 2 * variantDestination.Height - 4;
                    variantDestination.Height -= 4;
                    Globals.SpriteBatch.Draw(bitmap, variantDestination, miniRectangleSource, tileColor,0.0f, Microsoft.Xna.Framework.Vector2.Zero, SpriteEffects.None, layer + 0.001f);
                    miniRectangleSource.Height += 4;
                    variantDestination.Height += 4;
                } else {
                    miniRectangleSource.X = source.X + animatedDelta.X * currentStep + (rectanglesToDraw[index] - 1) % 4 * 16;
                    miniRectangleSource.Y = source.Y + animatedDelta.Y * currentStep + (rectanglesToDraw[index] - 1) / 4 * 16;

                    variantDestination.X = originalDestination.X + index % 2 * variantDestination.Width;
                    variantDestination.Y = originalDestination.Y + index / 2 * variantDestination.Height;
                    Globals.SpriteBatch.Draw(bitmap, variantDestination, miniRectangleSource, tileColor, 0.0f, Microsoft.Xna.Framework.Vector2.Zero, SpriteEffects.None, layer);
                }
            }
        }

        /// <summary>
        /// Releases only this map's own objects and lights; the shared static textures and render
        /// targets are left for destroy or InvalidateRTs. The disposed flag makes repeated calls do
        /// nothing.
        /// </summary>
        public void Dispose() {
            if (disposed) { return; }
            DisposeLights();
            if (fixed_chars != null) {
                foreach (var c in fixed_chars) {
                    c.dispose();
                }
                fixed_chars.Clear();
            }
            if (minimap != null) { minimap.dispose(); }
            fixed_chars = null;
            map_data = null;
            passages = null;
            rectanglesToDraw = null;
            disposed = true;
        }
        public void Update() {
            // Two steps per second over three frames: at 1.7 s, (int)3.4 = 3 and 3 % 3 = 0.
            animatedTilesTime = ((int)(Globals.TotalGameTime.TotalSeconds * 2)) % 3;
            steppingTilesTime = ((int)(Globals.TotalGameTime.TotalSeconds / 0.2)) % 4;
            // At 0.65 s, (int)3.25 = 3, and 3 - (3 / 3) * 2 = 1, which folds step 3 back to 1.
            steppingTilesTime = steppingTilesTime - ((steppingTilesTime / 3) * 2);//0,1,2,1,0,1,2,1

            if (minimap != null) minimap.update();
        }

        public void Propertiesbitmaps(int index) {
        }
        /// <summary>
        /// Draws tiles in the mode last chosen by pre_draw, so pre_draw must run first in the
        /// frame.
        /// </summary>
        internal void DrawNoLight() {
            DrawTiles();
            if (minimap != null) minimap.Draw(0);
        }
        /// <summary>
        /// Shadows are cast by A3 and A4 tiles and received by A2 and A5 tiles; isShadow combines
        /// these tests on neighbouring cells.
        /// </summary>
        private static bool isShadowCaster(short mapValue) {
            return isTileA3(mapValue) || isTileA4(mapValue);
        }
        private static bool isShadowReceiver(short mapValue) {
            return isTileA2(mapValue) || isTileA5(mapValue);
        }
        private static bool isTileA1(short mapValue) {
            return mapValue >= firstTileA1 && mapValue < 2816;
        }
        private static bool isTileA2(short mapValue) {
            return mapValue >= 2816 && mapValue < 4352;
        }
        private static bool isTileA3(short mapValue) {
            return mapValue >= 4352 && mapValue < 5888;
        }
        /// <summary>
        /// No upper limit, so every id from 5888 upward counts as A4.
        /// </summary>
        private static bool isTileA4(short mapValue) { return mapValue >= 5888; }
        private static bool isTileA5(short mapValue) { return mapValue >= 1536 && mapValue < 1664; }

        #region maxiTile

        private Tile CreateMaxiTile(int ii, int jj, int sizeInTilesX, int sizeInTilesY, bool overCharacters, Tile tile) {
            return CreateMaxiTile(ii, jj, sizeInTilesX, sizeInTilesY, overCharacters, tile, 0, 0);
        }
        /// <summary>
        /// Bakes one chunk into tile's textures. ii and jj wrap modulo the draw grid size, so chunk
        /// column 7 with MaxiTileDrawW 5 bakes the view at column 2: 2 * 128 = 256 pixels plus
        /// offX_px. The tile range it reads gains one extra column or row when not looping and the
        /// view is not tile-aligned. It returns the same Tile with bounds set to the drawn area.
        /// </summary>
        private Tile CreateMaxiTile(int ii, int jj, int sizeInTilesX, int sizeInTilesY, bool overCharacters, Tile tile, int offX_px, int offY_px) {
            ii %= MaxiTileDrawW;
            jj %= MaxiTileDrawH;
            int maxitileDestW = sizeInTilesX * tileSize_destination;
            int maxitileDestH = sizeInTilesY * tileSize_destination;
            int maxitileTilesDrawn = 0;
            utilityRectView.X = ii * maxitileDestW + offX_px;
            utilityRectView.Y = jj * maxitileDestH + offY_px;
            utilityRectView.Width = maxitileDestW;
            utilityRectView.Height = maxitileDestH;

            utilityRectDest.X = 0;
            utilityRectDest.Y = 0;
            utilityRectDest.Width = tileSize_destination;
            utilityRectDest.Height = tileSize_destination;

            utilityRectSource.X = 0;
            utilityRectSource.Y = 0;
            utilityRectSource.Width = tileSize_source;
            utilityRectSource.Height = tileSize_source;

            // Starts inverted (X = width, Width = -width, so Right = 0) so the first tile drawn
            // becomes the box outright: a tile at (32, 64) gives X = min(128, 32) = 32 and Width =
            // min(max(0, 64), 128) - 32 = 32.
            utilityRectDrawn.X = maxitileDestW;
            utilityRectDrawn.Y = maxitileDestH;
            utilityRectDrawn.Width = -maxitileDestW;
            utilityRectDrawn.Height = -maxitileDestH;

            int oPosX = utilityRectView.X;
            int oPosY = utilityRectView.Y;

            int imin, imax;
            if (Globals.game_set.loop_horizontal) {
                imin = utilityRectView.X / tileSize_destination;
                imax = imin + sizeInTilesX;
            } else {
                imin = Math.Max(utilityRectView.X / tileSize_destination, 0);
                imax = Math.Min(imin + sizeInTilesX + (utilityRectView.X % tileSize_destination > 0 ? 1 : 0), map_data.sizex);
            }
            int jmin, jmax;
            if (Globals.game_set.loop_vertical) {
                jmin = utilityRectView.Y / tileSize_destination;
                jmax = jmin + sizeInTilesY;
            } else {
                jmin = Math.Max(utilityRectView.Y / tileSize_destination, 0);
                jmax = Math.Min(jmin + sizeInTilesY + (utilityRectView.Y % tileSize_destination > 0 ? 1 : 0), map_data.sizey);
            }

            // Above-character chunks are never animated. Below-character chunks animate when
            // map_data.test matches isTileA1 over the chunk's tile range, and only then are the
            // extra per-step textures rendered.
            tile.animated = !overCharacters && map_data.test(imin,imax,jmin,jmax, 0, 2, isTileA1);
            var animationsCount = 1;
            if (tile.animated) animationsCount = maxAnimations;
            for (int animationIndex=0;animationIndex<animationsCount;animationIndex++) {
                // Layer-1 tiles hold a single texture, so steps past the array yield null and are
                // skipped instead of throwing.
                var target = tile.sourceTex.ElementAtOrDefault(animationIndex);
                if (target == null) { continue; }
                // Unbinding first then binding the chunk texture; the device is left on this
                // target, so callers finish with RestoreDrawSettings.
                Globals.Graphics.SetRenderTarget(null);
                Globals.Graphics.SetRenderTarget(target as RenderTarget2D);
                Globals.Device.Clear(Microsoft.Xna.Framework.Color.Transparent);
                Globals.SpriteBatchBegin("Tilemap2D.CreateMaxiTile", DrawContext.RenderTarget, SpriteSortMode.FrontToBack);
                {
                    FillWithTiles(overCharacters, maxitileDestW, maxitileDestH,ref maxitileTilesDrawn, oPosX, oPosY, imin, imax, jmin, jmax, animationIndex);
                }
                Globals.SpriteBatch.End();
            }
            // Bounds come from the box grown during step 0 only; a chunk with no tiles, no sprites
            // or a zero-area box is marked empty and DrawTiles skips it.
            if (maxitileTilesDrawn > 0 && Ext_Xna.Area(utilityRectDrawn)>0) {
                tile.isEmpty = false;
                tile.bounds.X=utilityRectDrawn.X;
                tile.bounds.Y = utilityRectDrawn.Y;
                tile.bounds.Width = utilityRectDrawn.Width;
                tile.bounds.Height = utilityRectDrawn.Height;
            } else {
                tile.isEmpty = true;
            }
            return tile;
        }

        /// <summary>
        /// Draws every visible tile straight to the current target each frame, with no baking. The
        /// view is oPos moved left by the screen shake and is at most mapMaxWidth by mapMaxHeight,
        /// clamped to the map size.
        /// </summary>
        private void DrawWithoutRTs() {
            int shake = (int)Globals.game_map.screen.shake;
            int oPosX = oPos.X - shake;
            int oPosY = oPos.Y;
            int ii = 0, jj = 0;
            int maxiTilesW = Math.Min(map_data.sizex, Globals.mapMaxWidth / shadowMapTileS);
            int maxiTilesH = Math.Min(map_data.sizey, Globals.mapMaxHeight / shadowMapTileS);
            int maxitileDestW = maxiTilesW * TileMap2D.tileSize_destination;
            int maxitileDestH = maxiTilesH * TileMap2D.tileSize_destination;

            utilityRectView.X = ii * maxitileDestW + oPosX;
            utilityRectView.Y = jj * maxitileDestH + oPosY;
            utilityRectView.Width = maxitileDestW;
            utilityRectView.Height = maxitileDestH;

            utilityRectDest.X = 0;
            utilityRectDest.Y = 0;
            utilityRectDest.Width = tileSize_destination;
            utilityRectDest.Height = tileSize_destination;

            utilityRectSource.X = 0;
            utilityRectSource.Y = 0;
            utilityRectSource.Width = tileSize_source;
            utilityRectSource.Height = tileSize_source;

            utilityRectDrawn.X = maxitileDestW;
            utilityRectDrawn.Y = maxitileDestH;
            utilityRectDrawn.Width = -maxitileDestW;
            utilityRectDrawn.Height = -maxitileDestH;

            oPosX = utilityRectView.X;
            oPosY = utilityRectView.Y;

            int imin, imax;
            if (Globals.game_map.loop_horizontal) {
                imin = utilityRectView.X / tileSize_destination;
                imax = imin + maxiTilesW;
            } else {
                imin = Math.Max(utilityRectView.X / tileSize_destination, 0);
                imax = Math.Min(imin + maxiTilesW + (utilityRectView.X % tileSize_destination > 0 ? 1 : 0), map_data.sizex);
            }
            int jmin, jmax;
            if (Globals.game_map.loop_vertical) {
                jmin = utilityRectView.Y / tileSize_destination;
                jmax = jmin + maxiTilesH;
            } else {
                jmin = Math.Max(utilityRectView.Y / tileSize_destination, 0);
                jmax = Math.Min(jmin + maxiTilesH + (utilityRectView.Y % tileSize_destination > 0 ? 1 : 0), map_data.sizey);
            }

            DrawAllTiles(maxitileDestW, maxitileDestH, oPosX, oPosY, imin, imax, jmin, jmax);
        }

        /// <summary>
        /// Draws all three layers of each tile in the range, wrapping indexes modulo the map size,
        /// at depth getLayer / 200 and tinted with Globals.tintColor. It then draws fixed_chars and
        /// resets the tint to white for later calls.
        /// </summary>
        private void DrawAllTiles(int sizeX, int sizeY, int oPosX, int oPosY, int imin, int imax, int jmin, int jmax) {
            int I, J;
            short mapVal = 0;
            utilityRectDest.Width = tileSize_destination;
            utilityRectDest.Height = tileSize_destination;
            tileColor = Globals.tintColor;
            for (int i = imin; i < imax; i++) {
                I = i % map_data.sizex;
                for (int j = jmin; j < jmax; j++) {
                    J = j % map_data.sizey;
                    for(int z=0;z<3;z++) {
                        mapVal = map_data[I, J, z];
                        if (mapVal != 0) {
                            utilityRectDest.X = I * tileSize_destination - oPosX;
                            utilityRectDest.Y = J * tileSize_destination - oPosY;
                            if (z == 0)
                                DrawTileAx(mapVal, ref utilityRectSource, ref utilityRectDest, getLayer(z, mapVal) / 200f, animatedTilesTime);
                            else if (z == 1)
                                DrawTile(mapVal, ref utilityRectSource, ref utilityRectDest, getLayer(z, mapVal) / 200f, animatedTilesTime);
                            else
                                DrawTileBCDE(mapVal, ref utilityRectSource, ref utilityRectDest, getLayer(z, mapVal) / 200f);

                            // The shadow is drawn right after the layer-0 tile because
                            // DrawRPGMShadows reuses the utilityRectDest position that draw left
                            // behind.
                            if(z==0 && isShadow(I,J)) {
                                DrawRPGMShadows(0.075f);
                            }
                        }
                        // A table tile one row above the range has extra quarters hanging into
                        // this row, so it is drawn again at its own row J - 1 to show that
                        // overhang.
                        if(z==0 && J==jmin && jmin>0 && isTable(map_data[I,J-1,z])) {
                            utilityRectDest.X = I * tileSize_destination - oPosX;
                            utilityRectDest.Y = (J-1) * tileSize_destination - oPosY;
                            DrawTileAx(map_data[I, J-1, z], ref utilityRectSource, ref utilityRectDest, getLayer(z, map_data[I, J-1, z]) / 200f, animatedTilesTime);
                        }
                    }
                }
            }
            foreach (Sprite_Character fixed_char in fixed_chars) {
                // Sprites are centred on the tile and bottom-aligned: a 32-wide, 48-tall sprite at
                // tile (3, 5) with zero origin spans x 96..128 and y 144..192. Depth z + y / 300
                // puts lower rows in front.
                int fixed_char_destX = fixed_char.character.x * shadowMapTileS - oPosX - fixed_char.src_rect.Width / 2 + 16;
                int fixed_char_destR = fixed_char_destX + fixed_char.src_rect.Width;
                int fixed_char_destY = (fixed_char.character.y + 1) * shadowMapTileS - oPosY - fixed_char.src_rect.Height;
                int fixed_char_destB = fixed_char_destY + fixed_char.src_rect.Height;
                if (fixed_char_destR > 0 && fixed_char_destX < sizeX && fixed_char_destY < sizeY && fixed_char_destB > 0) {
                    fixed_char.DrawInstant(new Microsoft.Xna.Framework.Vector2((float)(fixed_char.character.x * shadowMapTileS - oPosX), (float)(fixed_char.character.y * shadowMapTileS - oPosY)), fixed_char.z + fixed_char.character.y / 300f,tileColor);
                }
            }
            tileColor = Microsoft.Xna.Framework.Color.White;
        }
        /// <summary>
        /// Like DrawAllTiles, but it keeps only tiles and sprites whose depth lies in the chunk's
        /// layer bounds and counts them in tilesDrawn. During step 0 it grows utilityRectDrawn,
        /// clamped to 0..sizeX and 0..sizeY. Later steps draw the same cells with a different
        /// animation offset, so the box is only measured once.
        /// </summary>
        private void FillWithTiles(bool overCharacters, int sizeX, int sizeY, ref int tilesDrawn, int oPosX, int oPosY, int imin, int imax, int jmin, int jmax, int currentStep) {
            int I, J;
            short mapVal = 0;
            float layer = 0f;
            var layerDepthBounds = overCharacters? highestLayerBounds: lowestLayerBounds;
            utilityRectDest.Width = tileSize_destination;
            utilityRectDest.Height = tileSize_destination;
            for (int i = imin; i < imax; i++) {
                I = i % map_data.sizex;
                for (int j = jmin; j < jmax; j++) {
                    J = j % map_data.sizey;
                    for(int z=0;z<3;z++) {
                        mapVal = map_data[I, J, z];
                        if (mapVal != 0) {
                            layer = getLayer(z, mapVal) / 200f;
                            if (layer > layerDepthBounds[0] && layer <=layerDepthBounds[1]) {
                                utilityRectDest.X = I * tileSize_destination - oPosX;
                                utilityRectDest.Y = J * tileSize_destination - oPosY;
                                tilesDrawn++;
                                if (currentStep == 0) {
                                    int lastRight = utilityRectDrawn.Right;
                                    int lastBottom = utilityRectDrawn.Bottom;
                                    utilityRectDrawn.X = Math.Max(Math.Min(utilityRectDrawn.X, utilityRectDest.X), 0);
                                    utilityRectDrawn.Y = Math.Max(Math.Min(utilityRectDrawn.Y, utilityRectDest.Y), 0);
                                    utilityRectDrawn.Width = Math.Min(Math.Max(lastRight, utilityRectDest.Right), sizeX) - utilityRectDrawn.X;
                                    utilityRectDrawn.Height = Math.Min(Math.Max(lastBottom, utilityRectDest.Bottom), sizeY) - utilityRectDrawn.Y;
                                }
                                if (z == 0)
                                    DrawTileAx(mapVal, ref utilityRectSource, ref utilityRectDest, layer, currentStep);
                                else if (z == 1)
                                    DrawTile(mapVal, ref utilityRectSource, ref utilityRectDest, layer, currentStep);
                                else
                                    DrawTileBCDE(mapVal, ref utilityRectSource, ref utilityRectDest, layer);

                                if(z==0 && ! overCharacters && isShadow(I,J)) {
                                    DrawRPGMShadows(0.075f);
                                }
                            }
                        }
                        // Only the below-character chunk brings in a table's overhang from the row
                        // above; the box grows by this row's cell before the draw is moved up to
                        // row J - 1.
                        if(!overCharacters && z==0 && J==jmin && jmin>0 && isTable(map_data[I,J-1,z])) {
                            tilesDrawn++;
                            utilityRectDest.X = I * tileSize_destination - oPosX;
                            utilityRectDest.Y = J * tileSize_destination - oPosY;
                            if (currentStep == 0) {
                                int lastRight = utilityRectDrawn.Right;
                                int lastBottom = utilityRectDrawn.Bottom;
                                utilityRectDrawn.X = Math.Max(Math.Min(utilityRectDrawn.X, utilityRectDest.X), 0);
                                utilityRectDrawn.Y = Math.Max(Math.Min(utilityRectDrawn.Y, utilityRectDest.Y), 0);
                                utilityRectDrawn.Width = Math.Min(Math.Max(lastRight, utilityRectDest.Right), sizeX) - utilityRectDrawn.X;
                                utilityRectDrawn.Height = Math.Min(Math.Max(lastBottom, utilityRectDest.Bottom), sizeY) - utilityRectDrawn.Y;
                            }
                            utilityRectDest.Y = (J-1) * tileSize_destination - oPosY;
                            DrawTileAx(map_data[I, J-1, z], ref utilityRectSource, ref utilityRectDest, getLayer(z, map_data[I, J-1, z]) / 200f, currentStep);
                        }
                    }
                }
            }
            if (fixed_chars != null) { 
                foreach (var sprite in fixed_chars) {
                    tilesDrawn = draw_sprite_in_maxitile(sizeX, sizeY, tilesDrawn, oPosX, oPosY, currentStep, layerDepthBounds, sprite);
                }
            }
        }

        /// <summary>
        /// Same placement as in DrawAllTiles, kept only when sprite.z / 200 lies in the layer
        /// bounds. The updated count is returned because tilesDrawn is passed by value.
        /// </summary>
        private static int draw_sprite_in_maxitile(int sizeX, int sizeY, int tilesDrawn, int oPosX, int oPosY, int currentStep, float[] layerDepthBounds, Sprite_Character sprite) {
            var sprite_destX = sprite.character.x * shadowMapTileS - oPosX - sprite.src_rect.Width / 2 + 16;
            var sprite_destR = sprite_destX + sprite.src_rect.Width;
            var sprite_destY = (sprite.character.y + 1) * shadowMapTileS - oPosY - sprite.src_rect.Height;
            var sprite_destB= sprite_destY + sprite.src_rect.Height;
            if (sprite_destR > 0 && sprite_destX < sizeX && sprite_destY < sizeY && sprite_destB > 0 && (sprite.z / 200f > layerDepthBounds[0] && sprite.z / 200f <= layerDepthBounds[1])) {
                if (currentStep == 0) {
                    int lastRight = utilityRectDrawn.Right;
                    int lastBottom = utilityRectDrawn.Bottom;
                    utilityRectDrawn.X = Math.Max(Math.Min(utilityRectDrawn.X, sprite_destX), 0);
                    utilityRectDrawn.Y = Math.Max(Math.Min(utilityRectDrawn.Y, sprite_destY), 0);
                    utilityRectDrawn.Width = Math.Min(Math.Max(lastRight, sprite_destR), sizeX) - utilityRectDrawn.X;
                    utilityRectDrawn.Height = Math.Min(Math.Max(lastBottom, sprite_destB), sizeY) - utilityRectDrawn.Y;
                }
                tilesDrawn++;
                sprite.DrawInstant(new Vector2((float)(sprite.character.x * shadowMapTileS - oPosX), (float)(sprite.character.y * shadowMapTileS - oPosY)), sprite.z + sprite.character.y / 300f, Microsoft.Xna.Framework.Color.White);
            }
            return tilesDrawn;
        }

        /// <summary>
        /// A receiver gets a shadow only when both its left and upper-left neighbours cast one, so
        /// column 0 and row 0 never receive it.
        /// </summary>
        private bool isShadow(int i,int j) {
            return i>0 && j>0 && isShadowReceiver(map_data[i,j,0]) && isShadowCaster(map_data[i-1, j, 0]) && isShadowCaster(map_data[i-1, j-1, 0]);
        }

        /// <summary>
        /// True for A2 autotiles in sheet column 7, the same ones DrawTileAx draws as kind 4: (3152
        /// - 2816) / 48 = 7.
        /// </summary>
        private bool isTable(short mapValue) {
            return (isTileA2(mapValue) && ( (mapValue - 2816) / 48)%8==7);
        }

        private void DrawTiles() {
            switch (drawMode) {
                case DrawMode.noFramebuffers:
                    DrawWithoutRTs();
                    break;
                case DrawMode.preRenderedFull:
                    // The full pre-render holds the below-character content. In battle it was
                    // baked at oPos, so adding oPos here cancels the subtraction in DrawMaxiTile
                    // and keeps it fixed on screen.
                    if (preRenderedTargets != null && !preRenderedTargets.isEmpty) {
                        utilityRectDest = preRenderedTargets.sourceTex[0].Bounds;
                        if (Globals.game_temp.in_battle) {
                            utilityRectDest.X += this.oPos.X;
                            utilityRectDest.Y += this.oPos.Y;
                        }
                        DrawMaxiTile(preRenderedTargets, (int)Globals.game_set.screen.shake);
                        // Only the above-character chunks are drawn from the grid, because
                        // InitializeTileMatrix was called with onlyAbove in this mode.
                        for (var i = 0; i < Math.Min(MaxiTileDrawW, MaxiTileMatrixW); i++) {
                            for (var j = 0; j < Math.Min(MaxiTileDrawH, MaxiTileMatrixH); j++) {
                                if (!MaxiTiles[i, j, 1].isEmpty) {
                                    utilityRectDest.X = (this.lastI + i) * sizeInTiles * tileSize_destination;
                                    utilityRectDest.Y = (this.lastJ + j) * sizeInTiles * tileSize_destination;
                                    DrawMaxiTile(MaxiTiles[i, j, 1], (int)Globals.game_set.screen.shake);
                                }
                            }
                        }
                    }
                    break;
                case DrawMode.maxiTiles:
                default:
                    // Each chunk is placed at its map pixel position, (lastI + i) * 128 with
                    // default sizes, then adjusted by FixLoop; empty chunks are skipped.
                    for (var i = 0; i < Math.Min(MaxiTileDrawW, MaxiTileMatrixW); i++) {
                        for (var j = 0; j < Math.Min(MaxiTileDrawH, MaxiTileMatrixH); j++) {
                            if (!MaxiTiles[i, j, 0].isEmpty) {
                                utilityRectDest.X = (this.lastI + i) * sizeInTiles * tileSize_destination;
                                utilityRectDest.Y = (this.lastJ + j) * sizeInTiles * tileSize_destination;
                                FixLoop(i, j);
                                DrawMaxiTile(MaxiTiles[i, j, 0], (int)Globals.game_set.screen.shake);
                            }
                            if (!MaxiTiles[i, j, 1].isEmpty) {
                                utilityRectDest.X = (this.lastI + i) * sizeInTiles * tileSize_destination;
                                utilityRectDest.Y = (this.lastJ + j) * sizeInTiles * tileSize_destination;
                                FixLoop(i, j);
                                DrawMaxiTile(MaxiTiles[i, j, 1], (int)Globals.game_set.screen.shake);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// On looping maps, moves a chunk that starts past the map edge back by the remainder in
        /// whole tiles: with width 30 and 4-tile chunks, column 8 starts at tile 32 &gt; 30, and 32
        /// % 30 % 4 = 2 moves it left 64 pixels.
        /// </summary>
        private void FixLoop(int i, int j) {
            if (Globals.game_set.loop_horizontal) {
                if ((this.lastI + i) * sizeInTiles > Globals.game_set.width) {
                    utilityRectDest.X -= ((this.lastI + i) * sizeInTiles % Globals.game_set.width % sizeInTiles) * tileSize_destination;
                }
            }
            if (Globals.game_set.loop_vertical) {
                if ((this.lastJ + j) * sizeInTiles > Globals.game_set.height) {
                    utilityRectDest.Y -= ((this.lastJ + j) * sizeInTiles % Globals.game_set.height % sizeInTiles) * tileSize_destination;
                }
            }
        }

        /// <summary>
        /// Must run each frame before DrawTiles. It lazily builds the chunk grid and pre-render,
        /// picks the draw mode, and on first use (lastI == -1) bakes the content. Later frames in
        /// chunk mode only rebake the edges that scrolled into view.
        /// </summary>
        internal void pre_draw() {
            if (!Constants.MaxiTiles) {
                drawMode = DrawMode.noFramebuffers;
                return;
            }
            if (MaxiTiles == null) {
                CreateMaxiTiles();
            }
            if (preRenderedTargets == null) {
                var t = new Texture2D[maxAnimations];
                for (var i = 0; i < maxAnimations; i++) {
                    t[i] = TextureFactory.MakeRenderTarget(Globals.Device, Globals.mapMaxWidth, Globals.mapMaxHeight, false, SurfaceFormat.Color, DepthFormat.None, 1, RenderTargetUsage.PreserveContents, string.Format("Tilemap2D.PreRender{0}",i));
                }
                preRenderedTargets = new Tile(t, new Rectangle(0, 0, Globals.mapMaxWidth, Globals.mapMaxHeight), 0.06f, true);
            }
            // The whole map is baked once if it fits mapMaxWidth by mapMaxHeight in 32-pixel
            // tiles, or always in battle. It is not rebaked while lastI stays set.
            if ((map_data.sizex * shadowMapTileS <= Globals.mapMaxWidth && map_data.sizey * shadowMapTileS <= Globals.mapMaxHeight) || Globals.game_temp.in_battle) {
                drawMode = DrawMode.preRenderedFull;
                if (lastI == -1 || lastJ == -1) {
                    if (Globals.game_temp.in_battle) {
                        CreateMaxiTile(0, 0, Math.Min(map_data.sizex, Globals.mapMaxWidth / shadowMapTileS), Math.Min(map_data.sizey, Globals.mapMaxHeight / shadowMapTileS), false, preRenderedTargets, oPos.X, oPos.Y);
                    } else
                        CreateMaxiTile(0, 0, Math.Min(map_data.sizex, Globals.mapMaxWidth / shadowMapTileS), Math.Min(map_data.sizey, Globals.mapMaxHeight / shadowMapTileS), false, preRenderedTargets);
                    lastI = 0;
                    lastJ = 0;
                    InitializeTileMatrix(oPos.X, oPos.Y, true);
                }
            } else {
                // First call builds the whole grid and returns; later calls move the grid by at
                // most one chunk per axis or rebuild it.
                drawMode = DrawMode.maxiTiles;
                if (lastI == -1 || lastJ == -1) {
                    InitializeTileMatrix(oPos.X, oPos.Y, false);
                    return;
                } else
                    ShiftTileMatrix();
            }
        }

        private void CreateMaxiTiles() {
            // Enough chunks to cover the screen plus one for a partly visible chunk: 640 pixels /
            // 32 = 20 tiles, (20 + 3) / 4 + 1 = 6.
            MaxiTileMatrixW = (Globals.mapMaxWidth / tileSize_source + sizeInTiles - 1) / sizeInTiles + 1;
            MaxiTileMatrixH = (Globals.mapMaxHeight / tileSize_source + sizeInTiles - 1) / sizeInTiles + 1;
            MaxiTiles = new Tile[MaxiTileMatrixW, MaxiTileMatrixH, 2];
            for (int index1 = 0; index1 < MaxiTileMatrixW; index1++) {
                for (int index2 = 0; index2 < MaxiTileMatrixH; index2++) {
                    var t = new Texture2D[maxAnimations];
                    for (var i = 0; i < maxAnimations; i++) {
                        t[i] = TextureFactory.MakeRenderTarget(Globals.Device, sizeInTiles * shadowMapTileS, sizeInTiles * shadowMapTileS, false, SurfaceFormat.Color, DepthFormat.None, 1, RenderTargetUsage.PreserveContents,string.Format("Tilemap2D.MaxitileS{0}",i));
                    }
                    // Below-character chunks get maxAnimations 128-pixel targets at the lowest
                    // layer depth; above-character chunks get one target at the highest depth.
                    MaxiTiles[index1, index2, 0] = new Tile(t, new Rectangle(0, 0, shadowMapTileS * sizeInTiles, shadowMapTileS * sizeInTiles), lowestLayerBounds[2], false);
                    MaxiTiles[index1, index2, 1] = new Tile(new Texture2D[] { TextureFactory.MakeRenderTarget(Globals.Device, sizeInTiles * shadowMapTileS, sizeInTiles * shadowMapTileS, false, SurfaceFormat.Color, DepthFormat.None, 1, RenderTargetUsage.PreserveContents, "Tilemap2D.MaxitileS0") }, new Rectangle(0, 0, shadowMapTileS * sizeInTiles, shadowMapTileS * sizeInTiles), highestLayerBounds[2], false);
                }
            }
            RestoreDrawSettings();
        }

        /// <summary>
        /// Expects utilityRectDest X and Y preset to the chunk's map pixel position. It adds the
        /// content offset and subtracts oPos. On looping maps it moves chunks that fall too far
        /// left across by the map width. It culls chunks outside the screen range, adds shake after
        /// culling, and draws the current step's texture when the chunk is animated.
        /// </summary>
        private void DrawMaxiTile(Tile t, int shake) {
            utilityRectDest.Width = t.bounds.Width;
            utilityRectDest.Height = t.bounds.Height;

            utilityRectDest.X += t.bounds.X - oPos.X;
            utilityRectDest.Y += t.bounds.Y - oPos.Y;
            if (Globals.game_set.loop_horizontal) {
                // Example: mapMaxWidth 640 and a 30-tile map give 640 - 960 + 32 = -288, so a
                // chunk at x -300 is moved to 660.
                int firstColumnB = Globals.mapMaxWidth - Globals.game_map.width * shadowMapTileS + shadowMapTileS;
                if (utilityRectDest.X < firstColumnB) utilityRectDest.X = Globals.game_map.width * shadowMapTileS + utilityRectDest.X;
            }
            if (utilityRectDest.X <= Globals.mapMaxWidth && utilityRectDest.X >= -utilityRectDest.Width) {
                if (Globals.game_set.loop_vertical) {
                    int firstRowB = Globals.mapMaxHeight - Globals.game_map.height * shadowMapTileS;
                    if (utilityRectDest.Y < firstRowB) utilityRectDest.Y = Globals.game_map.height * shadowMapTileS + utilityRectDest.Y;
                }
                if (utilityRectDest.Y <= Globals.mapMaxHeight && utilityRectDest.Y >= -utilityRectDest.Height) {
                    utilityRectDest.X += shake;
                    if (t.animated && maxAnimations > 1) {
                        Globals.SpriteBatch.Draw(t.sourceTex[animatedTilesTime], utilityRectDest, t.bounds, Globals.tintColor, 0f, Vector2.Zero, SpriteEffects.None, t.layer);
                    } else
                        Globals.SpriteBatch.Draw(t.sourceTex[0], utilityRectDest, t.bounds, Globals.tintColor, 0f, Vector2.Zero, SpriteEffects.None, t.layer);
                }
            }
        }
        /// <summary>
        /// Sets the top-left chunk from the view origin. On looping maps the origin is first
        /// wrapped into the map: -40 on a 30-tile map gives (-40 + 960) % 960 = 920 and chunk 920 /
        /// 128 = 7. It then rebakes every visible chunk.
        /// </summary>
        private void InitializeTileMatrix(int oPosX, int oPosY, bool onlyAbove) {
            if (Globals.game_set.loop_horizontal) {
                lastI = ((oPosX + map_data.sizex * TileMap2D.tileSize_source) % (map_data.sizex * TileMap2D.tileSize_source)) / (TileMap2D.tileSize_source * TileMap2D.sizeInTiles);
            } else {
                lastI = oPosX / (TileMap2D.tileSize_source * TileMap2D.sizeInTiles);
            }
            if (Globals.game_set.loop_vertical) {
                lastJ = ((oPosY + map_data.sizey * TileMap2D.tileSize_source) % (map_data.sizey * TileMap2D.tileSize_source)) / (TileMap2D.tileSize_source * TileMap2D.sizeInTiles);
            } else {
                lastJ = oPosY / (TileMap2D.tileSize_source * TileMap2D.sizeInTiles);
            }
            for (int ii = 0; ii < Math.Min(MaxiTileDrawW, MaxiTileMatrixW); ii++) {
                for (int jj = 0; jj < Math.Min(MaxiTileDrawH, MaxiTileMatrixH); jj++) {
                    if (!onlyAbove) {
                        CreateMaxiTile(ii + lastI, jj + lastJ, sizeInTiles, sizeInTiles, false, MaxiTiles[ii, jj, 0]);
                    }
                    CreateMaxiTile(ii + lastI, jj + lastJ, sizeInTiles, sizeInTiles, true, MaxiTiles[ii, jj, 1]);
                }
            }
            RestoreDrawSettings();
        }
        /// <summary>
        /// Compares the new chunk column, then the row, with the last one. A step of one shifts the
        /// grid and rebakes a single edge. Any other change rebuilds the whole grid.
        /// </summary>
        private void ShiftTileMatrix() {
            int newI = oPos.X / TileMap2D.tileSize_destination / TileMap2D.sizeInTiles;
            int newJ = oPos.Y / TileMap2D.tileSize_destination / TileMap2D.sizeInTiles;
            if (newI == (lastI + 1 + MaxiTileDrawW) % MaxiTileDrawW) {
                ShiftGridLeft(newI, lastJ);
            } else if (newI == (lastI - 1 + MaxiTileDrawW) % MaxiTileDrawW) {
                ShiftGridRight(newI, lastJ);
            } else if (newI != lastI) {
                lastI = newI;
                lastJ = newJ;
                InitializeTileMatrix(oPos.X, oPos.Y, false);
                return;
            }
            lastI = newI;
            if (newJ == (lastJ + 1 + MaxiTileDrawH) % MaxiTileDrawH) {
                ShiftGridUp(lastI, newJ);
            } else if (newJ == (lastJ - 1 + MaxiTileDrawH) % MaxiTileDrawH) {
                ShiftGridDown(lastI, newJ);
            } else if (newJ != lastJ) {
                lastI = newI;
                lastJ = newJ;
                InitializeTileMatrix(oPos.X, oPos.Y, false);
                return;
            }
            lastJ = newJ;
        }

        /// <summary>
        /// Rotates each column down one slot and reuses the Tile from the bottom slot as the new
        /// top row. Reusing it avoids creating render targets, and it is rebaked in place at row
        /// newJ.
        /// </summary>
        private void ShiftGridDown(int newI, int newJ) {
            for (int i = 0; i < MaxiTileMatrixW; i++) {
                var t = MaxiTiles[i, MaxiTileMatrixH - 1, 0];
                var tover = MaxiTiles[i, MaxiTileMatrixH - 1, 1];
                for (int j = MaxiTileMatrixH - 1; j > 0; j--) {
                    MaxiTiles[i, j, 0] = MaxiTiles[i, j - 1, 0];
                    MaxiTiles[i, j, 1] = MaxiTiles[i, j - 1, 1];
                }
                MaxiTiles[i, 0, 0] = CreateMaxiTile(i + newI, newJ, sizeInTiles, sizeInTiles, false, t);
                MaxiTiles[i, 0, 1] = CreateMaxiTile(i + newI, newJ, sizeInTiles, sizeInTiles, true, tover);
            }

            RestoreDrawSettings();
        }

        /// <summary>
        /// Puts back the target the rest of the frame draws into, after a chunk bake left the
        /// device on a chunk texture.
        /// </summary>
        private static void RestoreDrawSettings() {
            Globals.Graphics.SetRenderTarget(Globals.BufferToTarget);
        }

        /// <summary>
        /// Mirror of ShiftGridDown: the top chunk moves to the bottom slot and is rebaked at row
        /// MaxiTileMatrixH - 1 + newJ.
        /// </summary>
        private void ShiftGridUp(int newI, int newJ) {
            for (int i = 0; i < MaxiTileMatrixW; i++) {
                var t = MaxiTiles[i, 0, 0];
                var tover = MaxiTiles[i, 0, 1];
                for (int j = 1; j < MaxiTileMatrixH; j++) {
                    MaxiTiles[i, j - 1, 0] = MaxiTiles[i, j, 0];
                    MaxiTiles[i, j - 1, 1] = MaxiTiles[i, j, 1];
                }
                MaxiTiles[i, MaxiTileMatrixH - 1, 0] = CreateMaxiTile(i + newI, MaxiTileMatrixH - 1 + newJ, sizeInTiles, sizeInTiles, false, t);
                MaxiTiles[i, MaxiTileMatrixH - 1, 1] = CreateMaxiTile(i + newI, MaxiTileMatrixH - 1 + newJ, sizeInTiles, sizeInTiles, true, tover);
            }

            RestoreDrawSettings();
        }

        /// <summary>
        /// The rightmost chunk of each row is reused as the new left column at newI.
        /// </summary>
        private void ShiftGridRight(int newI, int newJ) {
            for (int j = 0; j < MaxiTileMatrixH; j++) {
                var t = MaxiTiles[MaxiTileMatrixW - 1, j, 0];
                var tover = MaxiTiles[MaxiTileMatrixW - 1, j, 1];
                for (int i = MaxiTileMatrixW - 1; i > 0; i--) {
                    MaxiTiles[i, j, 0] = MaxiTiles[i - 1, j, 0];
                    MaxiTiles[i, j, 1] = MaxiTiles[i - 1, j, 1];
                }
                MaxiTiles[0, j, 0] = CreateMaxiTile(newI, j + newJ, sizeInTiles, sizeInTiles, false, t);
                MaxiTiles[0, j, 1] = CreateMaxiTile(newI, j + newJ, sizeInTiles, sizeInTiles, true, tover);

            }
            RestoreDrawSettings();
        }

        /// <summary>
        /// The leftmost chunk of each row is reused as the new right column at MaxiTileMatrixW - 1
        /// + newI.
        /// </summary>
        private void ShiftGridLeft(int newI, int newJ) {
            for (int j = 0; j < MaxiTileMatrixH; j++) {
                var t = MaxiTiles[0, j, 0];
                var tover = MaxiTiles[0, j, 1];
                for (int i = 1; i < MaxiTileMatrixW; i++) {
                    MaxiTiles[i - 1, j, 0] = MaxiTiles[i, j, 0];
                    MaxiTiles[i - 1, j, 1] = MaxiTiles[i, j, 1];
                }
                MaxiTiles[MaxiTileMatrixW - 1, j, 0] = CreateMaxiTile(MaxiTileMatrixW - 1 + newI, j + newJ, sizeInTiles, sizeInTiles, false, t);
                MaxiTiles[MaxiTileMatrixW - 1, j, 1] = CreateMaxiTile(MaxiTileMatrixW - 1 + newI, j + newJ, sizeInTiles, sizeInTiles, true, tover);
            }

            RestoreDrawSettings();
        }
        #endregion

        #region lighting/shadows

        /// <summary>
        /// Draws the shadow cell over the cell left in utilityRectDest by the previous tile draw.
        /// The height is set to 32 for the draw and restored afterwards, so the caller's rectangle
        /// is unchanged.
        /// </summary>
        private void DrawRPGMShadows(float layer) {

            int keepH = utilityRectDest.Height;
            utilityRectDest.Height = shadow_source.Height;
            Globals.SpriteBatch.Draw(bitmaps[5], utilityRectDest, shadow_source, tileColor, 0f, Vector2.Zero, SpriteEffects.None, layer);
            utilityRectDest.Height = keepH;
        }
        #endregion
        /// <summary>
        /// Returns depth times 200. Layer 0 gives 2, or 12 with passage bit 0x01. Layer 1 gives 20,
        /// or 30 with 0x01. Layer 2 gives 40, or 160 with 0x10. Only 160 (0.8) falls in the
        /// above-character bounds.
        /// </summary>
        private float getLayer(int z,int tile_id) {
            int passage = passages.data[tile_id];
            switch (z) {
                case 0:
                    if( (passage&0x01) == 0) {
                        return 2;
                    }
                    return 12;
                case 1:
                    if ((passage & 0x01) == 1) {
                        return 30;
                    }
                    return 20;
                default:
                    if ((passage & 0x10) == 0x10) {
                        return 160;
                    }
                    return 40;
            }
        }

        /// <summary>
        /// Rebuilds all lights in order: old lights are released, obstacles are written into the
        /// shared LightMapGenerator.obstacles, sources are read from events, and one shadow texture
        /// per source is baked for each light step.
        /// </summary>
        internal void CreateLightSubTextures(List<Sprite_Character> events) {
            if (! Constants.Lighting) {
                return;
            }
            int shadowMapTileS = TileMap2D.shadowMapTileS;
            DisposeLights();
            sources = new List<LightSource>();
            if (Globals.AutolightSettings.obstacles != ObstacleGenMode.OFF)
                GenerateObstacles(shadowMapTileS);
            GenerateSources(events, shadowMapTileS, sources,area);
            shadowMaps = new Texture2D[n_lightsteps][];
            var frameSources = new List<LightSource>();
            for (var i = 0; i < n_lightsteps; i++) {
                frameSources.Clear();
                foreach (var s in sources) {
                    // Step i moves each source i * 32 / 32 = i pixels right, so step 2 is 2 pixels
                    // right; CreateLightMapTex adds the same offset back when drawing.
                    var newLS = new LightSource(s.pos + Vector2.UnitX * i * shadowMapTileS / 32f, s.radius, s.decay, s.color, s.id, s.character);
                    frameSources.Add(newLS);
                }
                shadowMaps[i] = (LightMapGenerator.FillShadowVol(frameSources, shadowMapTileS, Globals.AutolightSettings.darknessColor).ToArray());
            }
            Globals.Graphics.SetRenderTarget(null);
            refresh_lights = true;
        }

        private void DisposeLights() {
            if (LightMapGenerator.obstacles != null) { LightMapGenerator.obstacles.Clear(); }
            if (sources != null) {
                foreach (var s in sources) { s.Dispose(); }
                sources.Clear();
            }
            if (shadowMaps != null) {
                foreach (var g in shadowMaps) {
                    foreach (var s in g) {
                        MC.Dispose(s);
                    }
                }
                shadowMaps = null;
            }
            if (characterLightMap != null) MC.Dispose(characterLightMap);
            light_initialized = false;
        }

        internal void UpdateLightSubTextures() {
            if (sources == null) { return; }
            bool hasuplights = false;

            for (var i = 0; i < sources.Count; i++) {
                var s = sources[i];
                // A moving event with a movement type gets its light rebaked at its screen
                // position plus the map display offset / 8. The previous texture is passed to
                // FillShadowVol, and the result is shared by every step.
                if ((s.character as Game_Event).move_type != 0 && s.character.moving) {
                    var newLs = new LightSource(
                            new Vector2(
                                s.character.screen_x + Globals.game_map.display_x / 8,
                            s.character.screen_y - 16 + Globals.game_map.display_y / 8),
                        s.radius, s.decay, s.color, s.variable, s.id, s.character);
                    var texture = LightMapGenerator.FillShadowVol(newLs, TileMap2D.shadowMapTileS, Globals.AutolightSettings.darknessColor, shadowMaps[0][s.id] as RenderTarget2D);
                    for (var j = 0; j < n_lightsteps; j++) {
                        shadowMaps[j][s.id] = texture;
                    }
                    sources[i] = newLs;
                    hasuplights = true;
                }
                // Variable-driven sources that report a change are rebaked for every step with the
                // step offset; the old textures are disposed first.
                if (s.variable >= 0 && s.changed) {
                    for (var j = 0; j < n_lightsteps; j++) {
                        var newLs = new LightSource(s.pos + Vector2.UnitX * j * TileMap2D.shadowMapTileS / 32f, s.radius, s.decay, s.color, s.variable, s.id, s.character);
                        MC.Dispose(shadowMaps[j][s.id]);
                        shadowMaps[j][s.id] = LightMapGenerator.FillShadowVol(newLs, TileMap2D.shadowMapTileS, Globals.AutolightSettings.darknessColor);
                        hasuplights = true;
                        sources[i] = newLs;
                    }
                }
            }
            if (hasuplights) {
                refresh_lights = true;
                Globals.Graphics.SetRenderTarget(null);
            }
        }
        /// <summary>
        /// Bakes a radius-3 linear light at the player's position in light colour and keeps only
        /// the first texture returned.
        /// </summary>
        internal void UpdateCharacterLightMapSubTexture(Sprite_Character character) {
            var t = new List<LightSource>() { new LightSource(character.GlobalPos * TileMap2D.shadowMapTileS, 3, DecayMode.Linear, Globals.AutolightSettings.lightColor, 0, Globals.game_player) };
            if (characterLightMap != null) MC.Dispose(characterLightMap);
            characterLightMap = LightMapGenerator.FillShadowVol(t, TileMap2D.shadowMapTileS, Globals.AutolightSettings.darknessColor)[0];
        }

        /// <summary>
        /// An event named "SOURCE [mode] [radius | VAR n] [{colour}]" becomes a light at its tile
        /// centre in pixels. "SOURCE COSINE 7" gives cosine decay with radius 7. "SOURCE LINEAR VAR
        /// 12" takes game_variables[12] / 32 as the radius. An unknown mode stays linear, and a
        /// non-numeric radius makes int.Parse throw FormatException.
        /// </summary>
        private static void GenerateSources(List<Sprite_Character> chars, int shadowMapTileS, List<LightSource> sources, Rectangle area) {
            foreach (var ev in Globals.game_set.events.Values.ToList()) {
                if (area.Width <= 0 || (ev.eve.x >= area.Left && ev.eve.x <= area.Right && ev.eve.y >= area.Top && ev.eve.y <= area.Bottom)) {
                    if (ev.eve.name.StartsWith("SOURCE")) {
                        string[] parts = ev.eve.name.Split(' ');
                        DecayMode mode = DecayMode.Linear;
                        var i = 1;
                        if (parts.Length > i) {
                            if (parts[i] == "LINEAR") { mode = DecayMode.Linear; }
                            if (parts[i] == "COSINE") { mode = DecayMode.Cosine; }
                            if (parts[i] == "EXPONENTIAL") { mode = DecayMode.Exponential; }
                            if (parts[i] == "BUBBLE") { mode = DecayMode.Bubble; }
                        }
                        float radius = 5;
                        int var = -1;
                        i++;
                        if (parts.Length > i) {
                            if (parts[i] == "VAR") {
                                i++;
                                var = int.Parse(parts[i]);
                                radius = Globals.game_variables[var] / 32f;
                            } else {
                                radius = int.Parse(parts[i]);
                            }

                        }
                        i++;
                        var color = Globals.AutolightSettings.lightColor;
                        if (parts.Length > i && parts[i].StartsWith("{")) {
                            color = Ext_Xna.Parse(color, parts[i]);
                        }
                        var id = sources.Count;
                        sources.Add(new LightSource(new Vector2(ev.x + 0.5f, ev.y + 0.5f) * shadowMapTileS, radius, mode, color, var, id, ev));
                        // Stops after adding id sources_hardlimit - 1, so 48 sources at most with
                        // the constructor's limit.
                        if (id >= sources_hardlimit - 1) { break; }
                    }
                }
            }
        }
        public void GenerateObstacles(int shadowMapTileS) {
            var autoObstacleMap = new bool[map_data.sizex, map_data.sizey];
            switch (Globals.AutolightSettings.obstacles) {
                case ObstacleGenMode.OFF:
                    return;
                case ObstacleGenMode.AUTO:
                    //autogenerate obstacles from shadow-blocking tiles
                    for (var i = 0; i < map_data.sizex; i++) {
                        for (var j = 0; j < map_data.sizey; j++) {
                            autoObstacleMap[i, j] = false;
                            int val = map_data[i, j, 0];
                            // For ids from 5888, the bands [5888, 6272), [6656, 7040) and [7424,
                            // 7808) block light; the other bands and ids from 7808 upward do not.
                            if (val >= firstTileA4) {
                                if (val >= 7808) {
                                    autoObstacleMap[i, j] = false;
                                } else if (val >= lastTileA4) {
                                    autoObstacleMap[i, j] = true;
                                } else if (val >= 7040) {
                                    autoObstacleMap[i, j] = false;
                                } else if (val >= 6656) {
                                    autoObstacleMap[i, j] = true;
                                } else if (val >= 6272) {
                                    autoObstacleMap[i, j] = false;
                                } else if (val >= firstTileA4) {
                                    autoObstacleMap[i, j] = true;
                                }
                            }
                            // Events named exactly "OBSTACLE" inside the area are marked too, in
                            // both AUTO and EVENTNAME modes.
                            foreach (var ev in Globals.game_set.events.Values) {
                                if (area.Width <= 0 || (ev.eve.x >= area.Left && ev.eve.x <= area.Right && ev.eve.y >= area.Top && ev.eve.y <= area.Bottom)) {

                                    if (ev.eve.name == "OBSTACLE") {
                                        autoObstacleMap[ev.x, ev.y] = true;
                                    }
                                }
                            }
                        }
                    }
                    break;
                case ObstacleGenMode.EVENTNAME:
                    //obstacles only from "OBSTACLE" events
                    for (var i = 0; i < map_data.sizex; i++) {
                        for (var j = 0; j < map_data.sizey; j++) {
                            autoObstacleMap[i, j] = false;
                        }
                    }
                    foreach (var ev in Globals.game_set.events.Values) {
                        if (ev.eve.name == "OBSTACLE") {
                            if (area.Width <= 0 || (ev.eve.x >= area.Left && ev.eve.x <= area.Right && ev.eve.y >= area.Top && ev.eve.y <= area.Bottom)) {
                                autoObstacleMap[ev.x, ev.y] = true;
                            }
                        }
                    }
                    break;
            }
            //greedy merge of neighbouring obstacle tiles into horizontal and vertical runs
            for (var i = 0; i < map_data.sizex; i++) {
                for (var j = 0; j < map_data.sizey; j++) {
                    if (autoObstacleMap[i, j]) {
                        int size = 1;

                        for (int k = i + 1; k < map_data.sizex && autoObstacleMap[k, j]; k++, size++) {
                            autoObstacleMap[k, j] = false;
                        }
                        // A horizontal run from this cell emits its top, bottom and right edges.
                        // Cells (2,3) and (3,3) give (64,96)-(128,96), (64,128)-(128,128) and
                        // (128,96)-(128,128).
                        LightMapGenerator.obstacles.Add(new Segment(new Vector2(i, j) * shadowMapTileS, new Vector2(i + size, j) * shadowMapTileS));
                        LightMapGenerator.obstacles.Add(new Segment(new Vector2(i, j + 1) * shadowMapTileS, new Vector2(i + size, j + 1) * shadowMapTileS));
                        LightMapGenerator.obstacles.Add(new Segment(new Vector2(i + size, j) * shadowMapTileS, new Vector2(i + size, j + 1) * shadowMapTileS));

                        // The vertical run from the same cell emits its left, right and bottom
                        // edges; for the single-row example the left edge (64,96)-(64,128) comes
                        // only from this pass.
                        size = 1;
                        for (int k = j + 1; k < map_data.sizey && autoObstacleMap[i, k]; k++, size++) {
                            autoObstacleMap[i, k] = false;
                        }
                        LightMapGenerator.obstacles.Add(new Segment(new Vector2(i, j) * shadowMapTileS, new Vector2(i, j + size) * shadowMapTileS));
                        LightMapGenerator.obstacles.Add(new Segment(new Vector2(i + 1, j) * shadowMapTileS, new Vector2(i + 1, j + size) * shadowMapTileS));
                        LightMapGenerator.obstacles.Add(new Segment(new Vector2(i, j + size) * shadowMapTileS, new Vector2(i + 1, j + size) * shadowMapTileS));
                    }
                }
            }
            // Removes every segment that another segment's contains accepts; the j-- keeps the
            // scan from skipping the element that slides into the removed slot.
            for (int i = 0; i < LightMapGenerator.obstacles.Count; i++) {
                for (int j = 0; j < LightMapGenerator.obstacles.Count; j++) {
                    if (j != i) {
                        if (LightMapGenerator.obstacles[i].contains(LightMapGenerator.obstacles[j])) {
                            LightMapGenerator.obstacles.RemoveAt(j);
                            j--;
                        }
                    }
                    if (i >= LightMapGenerator.obstacles.Count) { break; }
                }
            }
        }

        public void CreateLightMapTex(Sprite_Character player) {
            if (!Constants.Lighting || shadowMaps == null || Globals.Graphics.fadingOut) { return; }
            // With n_lightsteps 1, frame is always 0.
            var frame = Math.Min(steppingTilesTime, n_lightsteps - 1);
            var moved = (this.oPos.X != this.ooPos.X) || (this.oPos.Y != this.ooPos.Y);
            // Skips rebuilding unless lights were marked for refresh, the view moved while
            // area_changed is false, or the light step changed.
            if (!refresh_lights && (!moved || (moved && area_changed)) && frame == old_shadow_frame) {
                return;//no need to refresh
            }
            old_shadow_frame = frame;
            refresh_lights = false;
            this.ooPos = this.oPos;
            Globals.Graphics.SetRenderTarget(lightmap_rt);
            //fill with shadowColor and render additive light sources
            Globals.Device.Clear(ClearOptions.Target, Globals.AutolightSettings.darknessColor, 1, 0);
            Globals.SpriteBatch.Begin("TileMap2D.CreateLightMapTex", SpriteSortMode.Deferred, GraphicStates.lightMapAdd);
            {
                var half_n_lightsteps = Vector2.UnitX * frame * TileMap2D.shadowMapTileS / 32f;
                for (var i = 0; i < shadowMaps[frame].Length; i++) {
                    // Each source texture is centred on its position relative to the view and
                    // scaled by 1 / lightMapScale: a source at (80, 80) with oPos (32, 0) lands at
                    // (48, 80) / 4 = (12, 20).
                    var pos = (new Vector2(-this.oPos.X, -this.oPos.Y) + sources[i].pos + half_n_lightsteps) / lightMapScale;
                    var scale = 1f / lightMapScale;
                    Globals.SpriteBatch.Draw(shadowMaps[frame][i], pos, null, Color.White, 0, Vector2.One * shadowMaps[frame][i].Width / 2, scale, SpriteEffects.None, 0.95f);
                    // On looping maps extra copies are drawn one map width or height further on,
                    // so light near an edge also appears across the wrap.
                    if (Globals.game_map.loop_horizontal && Globals.game_map.loop_vertical) {
                        Globals.SpriteBatch.Draw(shadowMaps[frame][i], new Vector2(Globals.game_map.width * TileMap2D.shadowMapTileS, Globals.game_map.height * TileMap2D.shadowMapTileS) / lightMapScale + pos, null, Color.White, 0, Vector2.One * shadowMaps[frame][i].Width / 2, scale, SpriteEffects.None, 0.95f);
                    }
                    if (Globals.game_map.loop_horizontal) {
                        Globals.SpriteBatch.Draw(shadowMaps[frame][i], new Vector2(Globals.game_map.width * TileMap2D.shadowMapTileS, 0) / lightMapScale + pos, null, Color.White, 0, Vector2.One * shadowMaps[frame][i].Width / 2, scale, SpriteEffects.None, 0.95f);
                    }
                    if (Globals.game_map.loop_vertical) {
                        Globals.SpriteBatch.Draw(shadowMaps[frame][i], new Vector2(0, Globals.game_map.height * TileMap2D.shadowMapTileS) / lightMapScale + pos, null, Color.White, 0, Vector2.One * shadowMaps[frame][i].Width / 2, scale, SpriteEffects.None, 0.95f);
                    }
                }
                if (player != null) {
                    var scale = 1f / lightMapScale;
                    Globals.SpriteBatch.Draw(characterLightMap, (new Vector2(-this.oPos.X, -this.oPos.Y) + player.GlobalPos * TileMap2D.shadowMapTileS) / lightMapScale, null, Color.White, 0, Vector2.One * characterLightMap.Width / 2, scale, SpriteEffects.None, 0.95f);
                }
            }
            Globals.SpriteBatch.End();
            this.light_initialized = true;
            Globals.Graphics.SetRenderTarget(null);
            // The additive light state is replaced with alpha blending for the rest of the frame.
            Globals.Device.BlendState = BlendState.AlphaBlend;
        }

        internal void CreateMapPicture() {
        }

        internal void DrawLight() {
            if(Constants.Lighting) {
                if (Globals.AutolightSettings.enabled || Globals.Graphics.fadingOut) {
                    if (light_initialized) {
                        Globals.SpriteBatchContinue("Tilemap2D.DrawLight0", SpriteSortMode.FrontToBack, GraphicStates.blendMult);
                        {
                            // Multiplies the quarter-size light map over the scene, scaled back up
                            // by lightMapScale and moved by the screen shake; the batch then
                            // continues with alpha blending.
                            Globals.SpriteBatch.Draw(lightmap_rt, Vector2.UnitX * Globals.game_set.screen.shake, null, Microsoft.Xna.Framework.Color.White, 0, Vector2.Zero, lightMapScale, SpriteEffects.None, 0.95f);
                        }
                        Globals.SpriteBatchContinue("Tilemap2D.DrawLight1", SpriteSortMode.FrontToBack, Microsoft.Xna.Framework.Graphics.BlendState.AlphaBlend);
                    }
                }
            }
        }
        /// <summary>
        /// Replaces a texture slot. A live, different previous texture is released from Cache by
        /// name first. Passing the texture already stored there changes nothing.
        /// </summary>
        internal static void SetBitmap(int p, Texture2D texture2D) {
            if (bitmaps[p]==null || bitmaps[p].IsDisposed) {
                bitmaps[p] = texture2D;
            } else if (bitmaps[p] != texture2D) {
                Cache.ReleaseSystem(bitmaps[p].Name);
                bitmaps[p] = texture2D;
            }
        }
        /// <summary>
        /// Drops the chunk, pre-render and light-map targets but keeps the tileset textures.
        /// pre_draw rebuilds the chunks and pre-render, while lightmap_rt is created again only by
        /// the constructor.
        /// </summary>
        internal static void InvalidateRTs() {
            if (MaxiTiles != null) {
                foreach (var t in MaxiTiles) {
                    t.Dispose();
                }
            }
            MaxiTiles = null;
            if (preRenderedTargets != null) { preRenderedTargets.Dispose(); }
            preRenderedTargets = null;
            if (lightmap_rt != null) { lightmap_rt.Dispose(); }
            lightmap_rt = null;
            LightMapGenerator.baseLight = null;
        }

        /// <summary>
        /// Each entry {tab, from, to} moves every map id in the from range to the same offset in
        /// the to range, on all layers and in place, so it must run before baking. Example: {0, 17,
        /// 20} maps 2870 (offset 6 from 2864) to 3008 + 6 = 3014.
        /// </summary>
        internal void reptiles(List<int[]> replist) {
            if (replist==null)
                return;
            foreach (var rep in replist) {
                int rangeMin, rangeSize, destMin,destSize;
                rpgmTileToTileRange(rep[0], rep[1], out rangeMin, out rangeSize);
                rpgmTileToTileRange(rep[0], rep[2], out destMin, out destSize);
                for (var i=0;i<map_data.sizex;i++) {
                    for (var j=0;j<map_data.sizey;j++) {
                        for (var k=0;k<map_data.sizez;k++) {
                            var value = map_data[i, j, k]-rangeMin;
                            if(value>=0 && value < rangeSize) {
                                map_data[i, j,  k] = (short)Math.Min(value + destMin, destMin+destSize);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tab 0 maps autotile numbers to 48-id ranges: 0..15 to A1, 16..47 to A2, 48..79 to A3 and
        /// 80..127 to A4. Numbers of 128 and up map to single A5 ids. Any other tab maps to one id,
        /// (tab - 1) * 256 + id: tab 2, id 5 gives 261 on sheet 6.
        /// </summary>
        private void rpgmTileToTileRange(int tab,int rpgmid,out int rangeMin,out int rangeSize) {
            if(tab==0) {//autotile
                rangeSize = 48;
                if(rpgmid<16) {
                    rangeMin = rpgmid * rangeSize + firstTileA1;
                } else if(rpgmid<48) {
                    rangeMin = (rpgmid - 16) * rangeSize + firstTileA2;
                } else if (rpgmid < 80) {
                    rangeMin = (rpgmid - 48) * rangeSize + firstTileA3;
                } else if (rpgmid < 128) {
                    rangeMin = (rpgmid - 80) *rangeSize + firstTileA4;
                } else {
                    rangeSize = 1;
                    rangeMin = rpgmid-128 + firstTileA5;
                }
            } else {//tileset tile
                rangeSize = 1;
                rangeMin = rpgmid+(tab-1)*256;
            }
        }

        internal void CreateMiniMap() {
            minimap = new Sprite_Minimap();
        }
    }
}
