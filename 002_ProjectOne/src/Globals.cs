/*
 * Holds the game's shared state in static fields (runtime game objects, database arrays, device
 * and batch objects, layout rectangles and transform matrices) and drives each frame from that
 * state. Startup calls LoadContentSoft with phase -1, then 0, then a later phase. Initialize needs
 * the Device, Graphics and Input made in phase 0, and from the back buffer it derives the render
 * size, letterbox bars, render target and matrices. Update and Draw act on the scene at the top of
 * a private stack, which changes only through scene_stack_push, clear_stack, scene_stack_pop_last
 * and destroy. Update drains queued actions and ticks services, then updates the top scene with
 * freeze requests applied between passes; Draw renders either through BufferToTarget scaled onto
 * the back buffer or straight to the back buffer, then paints the bars. destroy and MEMCLR tear
 * the state down: the first disposes GPU objects and terminates scenes, and the second clears the
 * cache and drops references.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using RPG;
using Microsoft.Xna.Framework.Content;
using Common;
using System.Threading;
using System.Collections.Concurrent;

namespace ProjectOne
{
    /// <summary>
    /// All members are static, so every value here is process-wide. Anything that destroy or MEMCLR
    /// resets has to be rebuilt by LoadContentSoft and Initialize before the code that reads it
    /// runs again.
    /// </summary>
    static class Globals
    {
        public const int current_version = 3820;
        public const int max_secrets = 39;
        public static int max_episode = 7;
        public static DateTime version_released_date = new DateTime(2024, 9, 4);
        public static TimeSpan error_log_expiration_time = TimeSpan.FromDays(180);
        public static System.Globalization.CultureInfo original_culture;
        public static string current_version_string;
        public static string data_version_string = "";
        public static Autolight_Settings AutolightSettings;
        public static Random rangen;
        public static Random rangen_draw;
        /// <summary>
        /// Caps on the visible map in 32-pixel tiles, applied by Initialize. 25 by 13 tiles is at
        /// most 800 by 416 pixels of render size.
        /// </summary>
        public static int tile_width_limit = 25;
        public static int tile_height_limit = 13;
        public static PlatformServiceProvider ServiceProvider;
        /// <summary>
        /// Pixel size of the render area, set by Initialize from the tile counts. Until Initialize
        /// runs it holds the standard 544 by 416, which is 17 by 13 tiles of 32 pixels.
        /// </summary>
        public static int mapMaxWidth = mapStdWidth;
        public static int mapMaxHeight = mapStdHeight;
        public const int mapStdWidth = 544;
        public const int mapStdHeight = 416;
        public static GraphicsManagement Graphics;
        /// <summary>
        /// Reads through Graphics, so it throws a NullReferenceException before LoadContentSoft
        /// phase 0 assigns Graphics or after destroy clears it.
        /// </summary>
        public static int FPS => Graphics.frame_rate;
        public static Game_Actors game_actors;
        public static Game_Temp game_temp;
        /// <summary>
        /// Created eagerly so options exist before any content load. destroy replaces it with a
        /// fresh instance, while MEMCLR sets it to null, a case LoadFont handles by picking the
        /// fallback font.
        /// </summary>
        public static Game_Options game_options = new Game_Options();
        public static Game_Troop game_troop;
        public static Game_Message game_message;
        public static Game_System game_system;
        public static Game_Party game_party;
        public static Game_Set game_set;
        public static Game_Map game_map { get; set; }
        public static Game_Battle game_battle;
        public static Game_Player game_player;
        public static Game_Switches game_switches;
        public static Game_SelfSwitches game_self_switches;
        public static Game_Variables game_variables;
        public static Game_BattleLog game_battlelog = new Game_BattleLog();
        public static Game_Achievements game_achieves;
        public static List<Game_Sidequest> game_sidequests;
        public static global::RPG.MapInfo[] data_mapinfo;
        public static global::RPG.Map data_map;
        public static global::RPG.Map data_battle;
        public static global::RPG.Area[] data_areas;
        public static global::RPG.Actor[] data_actors;
        public static global::RPG.State[] data_states;
        public static global::RPG.Armor[] data_armors;
        public static global::RPG.Weapon[] data_weapons;
        public static global::RPG.Enemy[] data_enemies;
        public static global::RPG.CommonEvent[] data_common_events;
        public static global::RPG.Class[] data_classes;
        public static Game_IconLog Log;
        public static LocalDictionary event_dictionary;
        public static LocalDictionary item_dictionary;
        public static LocalDictionary item_dictionary_en;
        public static global::RPG.Skill[] data_skills;
        public static global::RPG.Item[] data_items;
        public static global::RPG.Troop[] data_troops;
        public static global::RPG.Animation[] data_animations;
        public static List<string> data_tags = new List<string>();
        public static global::RPG.System data_system;
        public static Color tintColor = Color.White;
        public static GraphicsDevice Device;
        public static GraphicsDeviceManager DeviceManager;
        public static MySpriteBatch SpriteBatch;
        public static MyContentManager Content;
        public static InputHelper Input;
        public static global::RPG.SoundManager Sound;
        /// <summary>
        /// LoadFont clears this list and puts the current font at index 0, which SpriteBatchString
        /// draws with.
        /// </summary>
        public static List<SpriteFont> Fonts = new List<SpriteFont>();
        /// <summary>
        /// Set elsewhere each tick; update_timers reads only its millisecond component.
        /// </summary>
        public static TimeSpan ElapsedGameTime;
        public static TimeSpan TotalGameTime;
        public static List<Sprite> AdditiveBlendingSpriteList = new List<Sprite>();
        /// <summary>
        /// Filled by Initialize. presentViewport is the display mode size, presentTitlesafeArea is
        /// that size shrunk by the overscan percentage on every side, renderSize is the render
        /// resolution, bufferToRTViewport is where the scaled render lands inside the back buffer,
        /// and renderTargetViewport is the whole render area at the origin.
        /// </summary>
        public static Rectangle presentViewport = new Rectangle();
        public static Rectangle presentTitlesafeArea = new Rectangle();
        public static Point renderSize = new Point();
        public static Rectangle renderTileSafeArea = new Rectangle();
        public static Rectangle bufferToRTViewport = new Rectangle();
        public static Rectangle renderTargetViewport = new Rectangle();
        public static global::RPG.Map data_world_encounters;
        public static Dictionary<string, int[]> itemNames;
        public static Dictionary<string, int[]> itemNamesEng;
        /// <summary>
        /// While true, Update skips scene updates but still runs services, timers and
        /// Messages_Manager.
        /// </summary>
        public static bool showing_ad = false;
        /// <summary>
        /// Run lengths for CreateTurnReductionVector. Each entry says how many consecutive indices
        /// of Game_Battler.tred share one value before the value rises by one. The first 27 entries
        /// already reach index 245 and the 28th would end past 254, so the loop never reads beyond
        /// the array.
        /// </summary>
        static int[] tred_prog = new int[] { 2, 2, 2, 2, 2, 2, 2, 3, 3, 3, 4, 4, 5, 5, 6, 7, 9, 10, 12, 13, 15, 17, 19, 21, 23, 25, 27, 29 };
        static Texture2D _screenTex;
        /// <summary>
        /// Windows drawn and updated over whatever scene is active. post_update_scene and post_draw
        /// iterate this list while holding a lock on the list object itself.
        /// </summary>
        public static List<Window> floating_windows = new List<Window>();
        public static bool hasClockError = false;
        public static bool clockErrorMessageShown = false;
        /// <summary>
        /// Offscreen target sized to renderSize. BuildRenderTarget creates it only when
        /// CreateRenderTargetCheck allows it, so it stays null while frame-buffer scaling is off,
        /// or when hardware scaling already matches the back buffer.
        /// </summary>
        public static RenderTarget2D BufferToTarget = null;
        /// <summary>
        /// content_loaded is set at the end of LoadContentSoft's last phase and initialized at the
        /// end of Initialize; destroy clears both.
        /// </summary>
        public static bool content_loaded = false;
        public static bool initialized = false;
        /// <summary>
        /// Black bars covering the back buffer outside bufferToRTViewport. Every Initialize
        /// rebuilds them, and they are drawn last in Draw.
        /// </summary>
        static List<Rectangle> windowing_rects = new List<Rectangle>();
        public static Texture2D black = null;
        /// <summary>
        /// Random offset in the range 0 to 100, chosen once in LoadContentSoft's last phase.
        /// </summary>
        public static float timeoffset = 0;
        /// <summary>
        /// Transforms rebuilt by Initialize. The map and menu translations centre content in the
        /// render area, rtToBufferMatrix scales and offsets the render area into the back buffer,
        /// and the ScaleMatrix forms combine the two when scaling is done per draw call.
        /// </summary>
        public static Matrix mapTranslateMatrix = Matrix.Identity;
        public static Matrix menuTranslateMatrix = Matrix.Identity;
        public static Matrix bloomMenuScaleMatrix = Matrix.Identity;
        public static Matrix mapTranslateScaleMatrix = Matrix.Identity;
        public static Matrix menuTranslateScaleMatrix = Matrix.Identity;
        /// <summary>
        /// Always the inverse of the scaled menu transform, even when buffer scaling is on, so it
        /// maps back-buffer positions to menu coordinates.
        /// </summary>
        public static Matrix inverseMenuTranslateScaleMatrix = Matrix.Identity;
        public static Matrix rtToBufferMatrix = Matrix.Identity;
        /// <summary>
        /// The top entry is the active scene. Update and Draw act only on the top; lower scenes
        /// keep their state until popped, reset or terminated.
        /// </summary>
        static Stack<Scene_Base> scene_stack = new Stack<Scene_Base>();
        /// <summary>
        /// Pending scene assigned through new_scene; scene_stack_push accepts only this exact
        /// object.
        /// </summary>
        static Scene_Base _new_scene = null;
        public static LocalDictionary quest_dictionary = null;
        /// <summary>
        /// Context of the last SpriteBatchBegin, reused by SpriteBatchContinue to restart the batch
        /// with the same transform and sampler.
        /// </summary>
        static DrawContext current_context;

        public const bool IsFree = true;
        /// <summary>
        /// Name of the font LoadFont last loaded; comparing against it skips reloading an unchanged
        /// font.
        /// </summary>
        static string last_font_name;

        public static AdProviderBase AdProvider;
        public static AchievementProviderBase AchiProvider;
        public static bool UIEnabled = true;
        public static bool Fullscreen_Resolution_locked = false;

        /// <summary>
        /// Freeze requests are latched into these flags and take effect in update_freeze_state at
        /// the start of the next scene update pass, not at the moment scene_freeze or
        /// scene_unfreeze is called.
        /// </summary>
        public static bool scene_frozen = false;
        public static bool scene_freeze_next_update = false;
        public static bool scene_unfreeze_next_update = false;
        public static bool scene_restart_next_update = false;

        /// <summary>
        /// Actions from RunOnNextUpdate. They run in queue order at the start of Update, on
        /// whatever thread calls Update, and run even when Graphics is null.
        /// </summary>
        static Queue<Action> update_critical_actions = new Queue<Action>();

        internal static bool player_locked_by_window;

        /// <summary>
        /// Clears the ready flags first, disposes the GPU objects before dropping the device and
        /// batch references, then terminates every stacked scene top first (Stack enumeration
        /// order) before clearing the stack. ServiceProvider is disposed with no null check, so it
        /// must still be set when this runs.
        /// </summary>
        internal static void destroy()
        {
            initialized = false;
            content_loaded = false;
            
            GraphicHelper.destroy();
            if (BufferToTarget != null) MC.Dispose(BufferToTarget);
            BufferToTarget = null;
            MC.Dispose(screenTex);
            _screenTex = null;
            MC.Dispose(black);
            black = null;
            ServiceProvider.dispose();
            ServiceProvider = null;
            if (Graphics != null)
                Graphics.dispose();
            Graphics = null;
            Device = null;
            SpriteBatch = null;
            foreach (Scene_Base scene in scene_stack)
                scene.terminate();
            scene_stack.Clear();
            // A fresh options object rather than null, so code that reads game_options after
            // teardown still finds defaults.
            game_options = new Game_Options();
            game_actors = null;
            game_temp = null;
            game_troop = null;
            game_message = null;
            game_system = null;
            game_party = null;
            game_set = null;
            game_map = null;
            game_battle = null;
            data_mapinfo = null;
            data_map = null;
            data_battle = null;
            data_areas = null;
            data_actors = null;
            data_states = null;
            data_armors = null;
            data_weapons = null;
            data_enemies = null;
            data_common_events = null;
            data_classes = null;
            // Resetting these flags makes the loading scene treat the database as not yet loaded
            // on the next start.
            Scene_Loading.database_loaded = false;
            Scene_Loading._load_thread_finished = false;
            Spriteset_Battle.destroy();
        }

        /// <summary>
        /// Finds the message window by checking scene types in a fixed order: Scene_Map, then
        /// Scene_Battle, then Scene_StartupBase. With no scene, or a scene of any other type, it
        /// falls back to the first Window_Message among floating_windows, and returns null if there
        /// is none.
        /// </summary>
        public static Window_Message message_window
        {
            get
            {
                if (scene is Scene_Map) return (scene as Scene_Map).message_window;
                if (scene is Scene_Battle) return (scene as Scene_Battle).message_window;
                if (scene is Scene_StartupBase) return (scene as Scene_StartupBase).message_window;
                Window window = floating_windows.FirstOrDefault(w => w is Window_Message);
                if (window != null) return (Window_Message)window;
                return null;
            }
        }

        /// <summary>
        /// Maps type 1 to items, 2 to weapons, 3 to armors and 4 to skills, with 1-based ids, so
        /// (2, 5) reads data_weapons[4]. Any other type returns the first item whatever the id. An
        /// id of 0, or one past the array length, throws IndexOutOfRangeException.
        /// </summary>
        internal static BaseItem data_baseitem(int type, int id)
        {
            switch (type)
            {
                case 1: return data_items[id - 1];
                case 2: return data_weapons[id - 1];
                case 3: return data_armors[id - 1];
                case 4: return data_skills[id - 1];
                default: return data_items[0];
            }
        }

        /// <summary>
        /// Runs in stages chosen by phase. -1 binds the sprite batch and content manager and starts
        /// the cache; 0 creates the device references, input, graphics management and the black
        /// texture; any other value loads sound, fonts, random generators and textures. The last
        /// stage uses Device and Input, so phase 0 has to run before it.
        /// </summary>
        internal static void LoadContentSoft(int phase, GameServices game)
        {
            if (phase == -1)
            {
                // Direct casts: a batch or content manager of any other type throws
                // InvalidCastException here.
                SpriteBatch = (MySpriteBatch)game.spriteBatch;
                Content = (MyContentManager)game.contentManager;

                global::RPG.Cache.initialize(game, SpriteBatch);
               
            }
            else if (phase == 0)
            {
                // Kept when already set, so a repeated phase 0 preserves earlier autolight
                // settings.
                if (AutolightSettings == null)
                    AutolightSettings = new Autolight_Settings(false, false, ObstacleGenMode.AUTO);
                // Device must be assigned before CreateBlack, which builds its texture on this
                // device.
                Device = game.GraphicsDevice;
                DeviceManager = game.graphics;
                Input = new InputHelper();
                Graphics = new GraphicsManagement();
          
                CreateBlack();
            }
            else
            {
                Sound = new global::RPG.SoundManager();
                // Volumes are applied as soon as Sound exists, and the same manager is then handed
                // to AudioFile's static Sound field.
                game_options.applyVolumes();
                global::RPG.AudioFile.Sound = Sound;
                // last_font_name is still empty on first use, so this call always loads a font the
                // first time.
                LoadFont();

                Input.LoadContent();
                Input.InitializeIcons();

                // Both generators are seeded from the millisecond part of the local clock, a value
                // from 0 to 999.
                rangen = new Random(Time.systemClock.Now.LocalDateTime.Millisecond);
                rangen_draw = new Random(Time.systemClock.Now.LocalDateTime.Millisecond);
                timeoffset = (float)rangen.NextDouble() * 100;
                LoadInitialTextures();

                LightMapGenerator.shadowTex = TextureFactory.MakeTexture(Device, 1, 1, "LMapGenerator.shadowTex");
                LightMapGenerator.effect = new BasicEffect(Device);

                Scene_Base.pauseMenuOverlay = TextureFactory.MakeTexture(Device, 1, 1, "Scene_Base.Ctor");
                // One texel of premultiplied black at alpha 164 of 255, so stretching it over the
                // screen darkens it by about 64 percent.
                Scene_Base.pauseMenuOverlay.SetData(new[] { Ext_Xna.preMultiplied(Color.Black, 164) });

                // The table is static on Game_Battler, so it is built once and survives later
                // content reloads.
                if (Game_Battler.tred == null)
                    CreateTurnReductionVector();

                // Set only after every step above, so an exception earlier in this phase leaves
                // content_loaded false.
                content_loaded = true;
            }
        }

        /// <summary>
        /// Pulls the shared UI textures and number fonts from Cache into static fields of the
        /// classes that draw them. Local content is preferred only while the number fonts load, and
        /// the flag is reset straight after.
        /// </summary>
        public static void LoadInitialTextures()
        {
            Cache.PrioritizeLocalContent = true;
            // Nine fonts at fixed positions; the order here is the index order of
            // GameplayMessage.numbers, so inserting one shifts every later index.
            GameplayMessage.numbers = new SpriteFont[]
            { 
                Cache.Font("Number_minus"), Cache.Font("Number_plus"), Cache.Font("MP_Number_minus"),
                Cache.Font("MP_Number_plus"),Cache.Font("GoldNumber"),Cache.Font("Number_minus_critical"),
                Cache.Font("Number_plus_critical"), Cache.Font("MP_Number_minus_critical"),Cache.Font("MP_Number_plus_critical")
            };
            Cache.PrioritizeLocalContent = false;

            GameplayMessage.bigBalloon = Cache.System("BigBalloon");
            Window.windowskin = Cache.System("Window");
            LightMapGenerator.baseLight = Cache.System("Base");
            Sprite_BattleCharacter.shadow = Cache.System("Shadow");

            Window_Message.dimBackground = Cache.System("MessageBack");
            Input.LoadContent();
        }

        /// <summary>
        /// One opaque black texel, which Draw stretches to paint the letterbox bars; it needs
        /// Device to be set first.
        /// </summary>
        public static void CreateBlack()
        {
            black = TextureFactory.MakeTexture(Device, 1, 1, "Globals.initialize");
            black.SetData(new[]{Color.Black});
        }

        /// <summary>
        /// Fills 255 entries that start at -5 and rise by one after each run, with run lengths
        /// taken from tred_prog. Traced: indices 0-1 hold -5, 2-3 hold -4, and so on in pairs up to
        /// 12-13 holding 1. Runs of three then give 2 at 14-16, 3 at 17-19 and 4 at 20-22, and runs
        /// of four give 5 at 23-26 and 6 at 27-30. The 27th step, at index 245, reaches 22, which
        /// lasts to index 254.
        /// </summary>
        private static void CreateTurnReductionVector()
        {
            Game_Battler.tred = new int[255];
            int k = 0;
            int t = -5;
            int po = 0;
            for (int i = 0; i < Game_Battler.tred.Length; i++)
            {
                // End of the current run: po is the index where the run began, and tred_prog[k] is
                // its length.
                int nextturn = tred_prog[k] + po;
                if (i >= nextturn)
                {
                    k++;
                    po = i;
                    t++;
                }
                Game_Battler.tred[i] = t;
            }
        }
        internal static void LoadMap(int _map_id, out global::RPG.Map data_mapp)
        {
            data_mapp = Cache.Map(_map_id);
        }
        public static Texture2D screenTex
        {
            get { return _screenTex; }
            set { _screenTex = value; }
        }

        /// <summary>
        /// Runs once per game tick. Services and queued actions always run. Everything after them
        /// is skipped when Graphics is null, and scene updates, floating windows, party and
        /// Messages_Manager are skipped while Graphics.waiting. Play-time timers tick even while
        /// waiting or frozen, as long as the party has actors.
        /// </summary>
        internal static void Update()
        {
            Time.Update();
            if (AdProvider != null) AdProvider.Update();
            if (AchiProvider != null) AchiProvider.Update();
            FileTools.Update();
            MC.Update();
            // Count is checked on every pass, so an action that queues another action has it run
            // in this same drain.
            while (update_critical_actions.Count > 0)
                update_critical_actions.Dequeue()();
            // Without Graphics, nothing past services and queued actions runs this tick, including
            // Messages_Manager.
            if (Graphics == null) return;
            Graphics.Update();
            if (scene != null)
            {
                if (game_party != null && game_party.actors.Count > 0)
                    update_timers();
            }
            if (Graphics.waiting) return;
            if (scene != null && !showing_ad)
            {
                // Integer 61 / frame_rate gives 1 at 60 or 45 fps and 2 at 30 fps, so at 30 fps
                // the scene advances twice per tick. Above 61 fps the division gives 0, and Max
                // keeps it at one pass.
                int frames = Math.Max(1, 61 / Graphics.frame_rate);
                // Each pass applies pending freeze changes first, then updates the top scene
                // unless frozen. Floating windows, party, troop and coroutines are updated
                // afterwards even while the scene is frozen.
                for (int i = 0; i < frames; i++)
                {
                    pre_update_scene();
                    if (!scene_frozen)
                        scene.Update();
                    post_update_scene();
                }
            }
            Messages_Manager.Update();
        }

        /// <summary>
        /// Count is read outside the lock as a cheap skip. game_troop is updated whenever
        /// game_party is set, so it has to exist whenever the party does.
        /// </summary>
        private static void post_update_scene()
        {
            if (floating_windows.Count > 0)
            {
                lock (floating_windows)
                {
                    foreach (Window window in floating_windows) window.Update();
                }
            }
            if (game_party != null)
            {
                game_party.Update();
                game_troop.Update();
            }
            CoroutineManager.Update();
        }

        private static void pre_update_scene()
        {
            update_clock_error();
            update_freeze_state();
        }

        /// <summary>
        /// Adds the millisecond component of this tick's elapsed time to the counter for the
        /// current scene type; a 16 ms tick in a shop adds 16 to time_spent_in_shops. Nothing is
        /// counted while episode is 0 or in unlisted scene types. game_temp is read here, so it
        /// must exist whenever the party has actors.
        /// </summary>
        private static void update_timers()
        {
            if (game_temp.episode > 0)
            {
                switch (scene.scene_type)
                {
                    case Scene_Type.Map:
                        game_party.stats.time_spent_in_map += ElapsedGameTime.Milliseconds;
                        break;
                    case Scene_Type.Battle:
                        game_party.stats.time_spent_in_battle += ElapsedGameTime.Milliseconds;
                        break;
                    case Scene_Type.Shop:
                        game_party.stats.time_spent_in_shops += ElapsedGameTime.Milliseconds;
                        break;
                    case Scene_Type.Menu:
                        game_party.stats.time_spent_in_menus += ElapsedGameTime.Milliseconds;
                        break;
                }
            }
        }

        private static void update_clock_error()
        {
        }

        /// <summary>
        /// FullResolution scenes: the overlays (frozen dim, post_draw, floating windows) are
        /// rendered first into BufferToTarget, cleared transparent. The scene is then drawn
        /// straight to the backbuffer, and the buffer is blended over it. Other scenes draw into
        /// BufferToTarget, or into the backbuffer when there is no buffer (as FullResolution
        /// scenes do too while buffered scaling is off).
        /// </summary>
        internal static void Draw()
        {
            if (scene == null) return;
            // FullResolution scenes draw at back-buffer resolution themselves, so only their
            // overlays pass through the buffer.
            if (scene.screen_type == Screen_Type.FullResolution && BufferToTarget != null)
            {
                Graphics.SetRenderTarget(BufferToTarget);
                Device.Clear(Color.Transparent);
                post_draw();
				Graphics.SetRenderTarget(null);
                Device.Clear(Color.Black);


                // Scene output goes straight to the back buffer, at its full resolution.
                scene.pre_draw();
                scene.draw();

                // The Present context applies rtToBufferMatrix, scaling the render-size buffer
                // into bufferToRTViewport; AlphaBlend keeps the scene visible through the
                // transparent parts.
                SpriteBatchBegin("Globals.Draw0", DrawContext.Present, SpriteSortMode.Immediate, BlendState.AlphaBlend);
                SpriteBatch.Draw(BufferToTarget, Vector2.Zero, Color.White);
                SpriteBatch.End();
            }
            else
            {
                // A buffer disposed elsewhere is rebuilt here: Initialize(false) reaches
                // CreateRenderTargetCheck, which allows a new target when the old one IsDisposed.
                if (BufferToTarget != null && BufferToTarget.IsDisposed) Initialize(false);
            
                Graphics.SetRenderTarget(BufferToTarget);
                scene.pre_draw();
                // With scaling on, this clear is left out and overlays are drawn later by
                // PresentBuffer, still into the buffer, so they are scaled along with the scene.
                if (!Constants.FrameBufferScaling) Device.Clear(Color.Black);
                scene.draw();
                if (!Constants.FrameBufferScaling) post_draw();
            }

            if (BufferToTarget != null)
            {
                // FullResolution output already sits on the back buffer, so only other scenes need
                // their buffer presented.
                if(scene == null ||scene.screen_type != Screen_Type.FullResolution)
				{
                    PresentBuffer();
                    SwapBuffers();
                }
            }
            // DrawContext.Screen has no case in SpriteBatchBegin and falls to the default, so the
            // bars use the identity transform in back-buffer pixels. Opaque blend makes them fully
            // cover anything outside the viewport.
            SpriteBatchBegin("Globals.Draw1", DrawContext.Screen, SpriteSortMode.Deferred, BlendState.Opaque);
            for (int i = 0; i < windowing_rects.Count; i++)
                SpriteBatch.Draw(Globals.black, windowing_rects[i], Color.Black);
            SpriteBatch.End();
        }

        /// <summary>
        /// Draws the overlays in order: the frozen dim, then the scene's own post_draw unless
        /// frozen, then visible floating windows in the menu context. It draws onto whichever
        /// render target is bound, which Draw and PresentBuffer choose, and leaves the batch
        /// closed.
        /// </summary>
        private static void post_draw()
        {
            draw_frozen_state();
            if (!scene_frozen)
                scene.post_draw();

            // The batch is begun only when at least one floating window is visible, avoiding an
            // empty Begin and End pair.
            bool visiblewindows = false;
            foreach (Window w in floating_windows)
                visiblewindows |= w.visible;

            if (floating_windows.Count > 0 & visiblewindows)
            {
                // Held while drawing, so code that changes the list under the same lock cannot
                // alter it mid-loop.
                lock (floating_windows)
                {
                    SpriteBatchBegin("Globals.post_draw", DrawContext.Menu, SpriteSortMode.FrontToBack);
                    foreach (Window window in floating_windows)
                        if (window.visible)
                            window.Draw();
                    SpriteBatch.End();
                }
            }
        }
        /// <summary>
        /// Finishes the buffered path. Overlays are drawn into the still-bound buffer, then the
        /// target switches to the back buffer and the buffer is copied through rtToBufferMatrix
        /// with Opaque blend. With no scene, only the target is reset.
        /// </summary>
        private static void PresentBuffer()
        {
            if (scene == null)
            {
                Graphics.SetRenderTarget(null);
                return;
            }
            post_draw();
            Graphics.SetRenderTarget(null);
            SpriteBatchBegin("Globals.PresentBuffer", DrawContext.Present, SpriteSortMode.Immediate, BlendState.Opaque);
            SpriteBatch.Draw(BufferToTarget, Vector2.Zero, Color.White);
            SpriteBatch.End();
        }

        private static void SwapBuffers()
        {
        }

        /// <summary>
        /// Top of the stack, or null when the stack is empty; reading it removes nothing.
        /// </summary>
        public static Scene_Base scene
        {
            get
            {
                if (scene_stack.Count <= 0) return null;
                return scene_stack.Peek();
            }
        }
        /// <summary>
        /// With forced, every cached render target is invalidated and the buffer and screenTex are
        /// disposed first, so the new buffer matches the current renderSize. Without it, a buffer
        /// is made only when none is alive. The buffer uses DiscardContents, so its contents may be
        /// lost on a target switch and it is redrawn every frame.
        /// </summary>
        private static void BuildRenderTarget(bool forced)
        {
            if (forced)
            {
                TileMap2D.InvalidateRTs();
                Window.InvalidateRTs();
                if (BufferToTarget != null) MC.Dispose(BufferToTarget);
                BufferToTarget = null;
                if (screenTex != null) MC.Dispose(screenTex);
                screenTex = null;
                GraphicHelper.InvalidateRTs();
            }
            if (CreateRenderTargetCheck())
                BufferToTarget = TextureFactory.MakeRenderTarget(Device, renderSize.X, renderSize.Y, false,
                SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents, "Globals.Initialize");
        }

        /// <summary>
        /// True when the display mode size differs from the one the last Initialize recorded;
        /// reset_resize uses it to choose a full Initialize over a render-target rebuild.
        /// </summary>
        public static bool presentViewportChanged
        {
            get
            {
                if (presentViewport.Width != Device.DisplayMode.Width) return true;
                if (presentViewport.Height != Device.DisplayMode.Height) return true;
                return false;
            }
        }

        /// <summary>
        /// Derives the whole layout from the back buffer and display mode: tile counts, render
        /// size, the scaled viewport and its bars, the render target, and the map and menu
        /// matrices. It needs Graphics and Input from LoadContentSoft phase 0. Pass true to discard
        /// and rebuild the render targets after a size change.
        /// </summary>
        internal static void Initialize(bool recreateRenderTargets)
        {
            // Explicit throws name the missing object instead of failing later with an unnamed
            // null dereference.
            if (Device == null) throw new NullReferenceException("Device");
            if (Device.PresentationParameters == null) throw new NullReferenceException("Device.PresentationParameters");
            var logicalmapsize = new Point(mapStdWidth, mapStdHeight);
            
            // GraphicHelper textures are built once here; a forced render-target rebuild recreates
            // them through InvalidateRTs.
            if (!GraphicHelper.initialized)
            {
                GraphicHelper.initialize();
            }
            // The display mode, not the back buffer, sets the present viewport and the extent of
            // the letterbox bars.
            presentViewport.Width = Device.DisplayMode.Width;
            presentViewport.Height = Device.DisplayMode.Height;

            // With overscan respected, the title-safe area loses overscanSizePercent on every
            // side; at 5 percent, a 1920-wide display gives d = 96 and a safe width of 1728.
            if (Constants.respect_tilesafe)
            {
                int d = (int)(presentViewport.Width * Preferences.overscanSizePercent / 100f);
                int e = (int)(presentViewport.Height * Preferences.overscanSizePercent / 100f);
                
                presentTitlesafeArea = new Rectangle(d, e,
                    presentViewport.Width - 2 * d, presentViewport.Height - 2 * e);
            }
            else
                presentTitlesafeArea = presentViewport;

            float present2safeX = ((float)presentTitlesafeArea.Width / (float)presentViewport.Width);
            float present2safeY = ((float)presentTitlesafeArea.Height / (float)presentViewport.Height);
            int backbufferSafeWidth = (int)(present2safeX * Device.PresentationParameters.BackBufferWidth);
            int backbufferSafeHeight = (int)(present2safeX * Device.PresentationParameters.BackBufferHeight);
            // Rows of 32-pixel tiles that fit the safe height, capped at tile_height_limit;
            // columns follow the back-buffer aspect ratio, capped at tile_width_limit. At 1280 by
            // 720 with no overscan, 720 / 32 = 22 is capped to 13 rows, and 13 x 1280 / 720 = 23.1
            // gives 23 columns.
            int heightTiles = Math.Min(backbufferSafeHeight / 32, tile_height_limit);
            int widthTiles = Math.Min((int)(heightTiles  * (backbufferSafeWidth / (float)backbufferSafeHeight)), tile_width_limit);
            
            // Ratio of the tile area to the standard 544 by 416 area; a value below 1 means fewer
            // tiles fit than the standard 17 by 13 in that axis.
            float mapScrToStdScrY = (heightTiles * 32) / (float)logicalmapsize.Y;
            float mapScrToStdScrX = (widthTiles * 32) / (float)logicalmapsize.X;

            // On screens too small for the standard area, the smaller axis gets its standard tile
            // count and the other follows the aspect ratio, leaving the scale step to shrink the
            // result. At 480 by 320, 10 rows and 15 columns give ratios 0.77 and 0.88, so rows
            // become 13 and columns (int)(544 x 0.88 / 0.77 / 32) = 19, a 608 by 416 render.
            if (mapScrToStdScrY < 1 || mapScrToStdScrX < 1)
            {
                if (mapScrToStdScrY < mapScrToStdScrX)
                {
                    heightTiles = 13;
                    widthTiles = Math.Min((int)((544 * mapScrToStdScrX) / mapScrToStdScrY / 32f), tile_width_limit);
                }
                else
                {
                    widthTiles = 17;
                    heightTiles = Math.Min((int)((516 * mapScrToStdScrY) / mapScrToStdScrX / 32f), tile_height_limit);
                }
            }
            // Render size is always a whole number of 32-pixel tiles.
            mapMaxHeight = heightTiles * 32;

            mapMaxWidth = widthTiles * 32;
            
            renderSize.X = mapMaxWidth;
            renderSize.Y = mapMaxHeight;

            // Uniform scale that fits the render area into the safe back-buffer area, taking the
            // smaller axis ratio so nothing is cropped. Continuing 480 by 320: min(480 / 608, 320
            // / 416) = 0.77, which gives a 467 by 320 viewport. At 1280 by 720, with a 736 by 416
            // render, the factor is about 1.73.
            float viewportToMaxRenderFactor = 1.0f;
            float ratioX = backbufferSafeWidth / (float)renderSize.X;
            float ratioY = backbufferSafeHeight / (float)renderSize.Y;

            viewportToMaxRenderFactor = Math.Min(ratioX, ratioY);
            bufferToRTViewport.Width = (int)(renderSize.X * viewportToMaxRenderFactor);
            bufferToRTViewport.Height = (int)(renderSize.Y * viewportToMaxRenderFactor);
            // Centring offsets, clamped at 0 so a viewport wider than the back buffer starts at
            // the edge instead of a negative position; the 467-wide viewport on 480 starts at x =
            // 6.
            bufferToRTViewport.X = Math.Max((Device.PresentationParameters.BackBufferWidth - bufferToRTViewport.Width) / 2, 0);
            bufferToRTViewport.Y = Math.Max((Device.PresentationParameters.BackBufferHeight - bufferToRTViewport.Height) / 2,0);


            renderTargetViewport.X = 0;
            renderTargetViewport.Y = 0;
            renderTargetViewport.Width = renderSize.X;
            renderTargetViewport.Height = renderSize.Y;

            
            // Built only after renderSize is final, because the target is created at that size.
            BuildRenderTarget(recreateRenderTargets);

            // Asks for back-buffer contents to be kept when switching render targets.
            Device.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PreserveContents;
            Point map_size;
            // In battle the battle's own size is centred; otherwise the current map's size is.
            if (game_temp != null && game_temp.in_battle)     
                map_size = getBattleSize();
            else
                map_size = getMapSize();
            // Integer centring offsets. A 640 by 320 map in a 736 by 416 render moves by 48 on
            // each axis, and the standard 544 by 416 menu in the same render moves by 96 and 0.
            mapTranslateMatrix = Matrix.CreateTranslation((renderSize.X - map_size.X) / 2, (renderSize.Y - map_size.Y) / 2, 0);
            menuTranslateMatrix = Matrix.CreateTranslation((renderSize.X - logicalmapsize.X) / 2, (renderSize.Y - logicalmapsize.Y) / 2, 0);

            // Scale first, then translate into bufferToRTViewport, mapping render pixels to
            // back-buffer pixels.
            rtToBufferMatrix = Matrix.CreateScale(new Vector3(viewportToMaxRenderFactor, viewportToMaxRenderFactor, 1.0f)) * Matrix.CreateTranslation(new Vector3(bufferToRTViewport.X, bufferToRTViewport.Y, 0));

            // Bars are cleared and rebuilt on every call. Each side bar starts one pixel past the
            // screen edge and is one pixel wider than the offset: with x = 6 on a 480-wide screen,
            // the left bar spans -1 to 5 and the right bar starts at 473, just past the viewport.
            windowing_rects.Clear();
            if (bufferToRTViewport.X > 0)
            {
                windowing_rects.Add(new Rectangle(-1, 0, bufferToRTViewport.X + 1, presentViewport.Height));
                windowing_rects.Add(new Rectangle(presentViewport.Width - bufferToRTViewport.X - 1, 0, bufferToRTViewport.X + 1, presentViewport.Height));
            }
            if (bufferToRTViewport.Y > 0)
            {
                windowing_rects.Add(new Rectangle(0, 0, presentViewport.Width, bufferToRTViewport.Y));
                windowing_rects.Add(new Rectangle(0, presentViewport.Height - bufferToRTViewport.Y, presentViewport.Width, bufferToRTViewport.Y));
            }

            // Without buffer scaling each batch scales itself, so the map and menu matrices
            // include rtToBufferMatrix. With buffer scaling, drawing stays in render pixels and is
            // scaled once when the buffer is presented.
            if (!Constants.FrameBufferScaling)
            {
                mapTranslateScaleMatrix = mapTranslateMatrix * rtToBufferMatrix;
                menuTranslateScaleMatrix = menuTranslateMatrix * rtToBufferMatrix;
            }
            else
            {
                mapTranslateScaleMatrix = mapTranslateMatrix;
                menuTranslateScaleMatrix = menuTranslateMatrix;
            }
            inverseMenuTranslateScaleMatrix = Matrix.Invert(menuTranslateMatrix * rtToBufferMatrix);
            // Frame rate follows the display refresh rate clamped to 30-60. One failure to read it
            // disables further attempts and falls back to 60.
            if (Constants.RefreshRateAvailable)
            {
                try
                {
                    Graphics.frame_rate = Math.Min(Math.Max(30, (int)Game1.Instance1.Window.RootView.Display.RefreshRate), 60);
                }
                catch
                {
                    Constants.RefreshRateAvailable = false;
                    Graphics.frame_rate = 60;
                }
            }
            // Input scale depends on the new render size, so it is recomputed on every layout
            // pass.
            Preferences.PlatformInputScale = ApplicationUtilities.GetInputScale(renderSize);

            // initialized is set last, so it turns true only after a complete pass.
            Input.InitializeIcons();
            initialized = true;
        }

        /// <summary>
        /// Allows a new buffer only while frame-buffer scaling is on and no live buffer exists. It
        /// is also skipped when the device has hardware scaling and the render size already equals
        /// the back buffer.
        /// </summary>
        private static bool CreateRenderTargetCheck()
        {
            if (!Constants.FrameBufferScaling) return false;
            if (Constants.DeviceHasHWScaling && renderSize.X == Device.PresentationParameters.BackBufferWidth &&
                renderSize.Y == Device.PresentationParameters.BackBufferHeight) return false;
            if (BufferToTarget != null && !BufferToTarget.IsDisposed) return false;
            return true;
        }
        /// <summary>
        /// Returns the pending scene, or the current top when nothing is pending, so new_scene and
        /// scene compare equal while no change is queued.
        /// </summary>
        public static Scene_Base new_scene
        {
            get
            {
                if (_new_scene == null)
                    return scene;
                return _new_scene;
            }
            set { _new_scene = value; }
        }
        /// <summary>
        /// Map size in pixels at 32 per tile, capped at the render size: a 40 by 10 tile map gives
        /// min(1280, mapMaxWidth) by min(320, mapMaxHeight). With no map it uses the render size
        /// capped by the back buffer.
        /// </summary>
        public static Point getMapSize()
        {
            if (game_map != null)
            {
                return new Point(Math.Min(game_map.width * 32, mapMaxWidth), Math.Min(game_map.height * 32, mapMaxHeight));
            }
            else
            {
                return new Point(Math.Min(mapMaxWidth, Device.PresentationParameters.BackBufferWidth),
                    Math.Min(mapMaxHeight, Device.PresentationParameters.BackBufferHeight));
            }
        }

        /// <summary>
        /// Same rule as getMapSize, applied to the battle's dimensions.
        /// </summary>
        public static Point getBattleSize()
        {
            if (game_battle != null)
            {
                return new Point(Math.Min(game_battle.width * 32, mapMaxWidth), Math.Min(game_battle.height * 32, mapMaxHeight));
            }
            else
            {
                return new Point(Math.Min(mapMaxWidth, Device.PresentationParameters.BackBufferWidth),
                    Math.Min(mapMaxHeight, Device.PresentationParameters.BackBufferHeight));
            }
        }
        internal static void goFullScreen()
        {
            return;
        }

        /// <summary>
        /// Applies pending device changes, clears to black and recomputes the layout, keeping any
        /// live render target.
        /// </summary>
        internal static void goWindowed()
        {
            DeviceManager.ApplyChanges();
            Device.Clear(Color.Black);
            Initialize(false);
        }
        /// <summary>
        /// Counts completed side quests on every read; it throws NullReferenceException when
        /// game_sidequests is null, as after MEMCLR.
        /// </summary>
        public static int completed_sidequests
        {
            get
            {
                int answer = 0;
                foreach (Game_Sidequest sq in game_sidequests)
                    if (sq.completed) answer++;
                return answer;
            }
        }
        /// <summary>
        /// Calls reset on every stacked scene, top first, over a copied list, so a reset that
        /// changes the stack does not disturb the loop.
        /// </summary>
        internal static void reload_scene_stack()
        {
            if (scene_stack == null)
                return;
            List<Scene_Base> scenestocall = scene_stack.ToList();
            foreach (Scene_Base scene in scenestocall)
                scene.reset();
            scenestocall.Clear();
        }

        /// <summary>
        /// Shorthand that uses alpha blending, and deferred sorting unless another sort mode is
        /// given.
        /// </summary>
        internal static void SpriteBatchBegin(string caller, DrawContext context, SpriteSortMode bm = SpriteSortMode.Deferred)
        {
            SpriteBatchBegin(caller, context, bm, BlendState.AlphaBlend);
        }

        /// <summary>
        /// Starts the shared batch with the transform and sampler for a drawing context. Menu and
        /// Map use their scale matrices with linear sampling, and Present uses rtToBufferMatrix
        /// with no depth testing. RenderTarget, and any unlisted context such as Screen, uses
        /// identity with point sampling. The context is remembered for SpriteBatchContinue.
        /// </summary>
        internal static void SpriteBatchBegin(string caller, DrawContext context, SpriteSortMode sort, BlendState blend)
        {
            current_context = context;
            switch (context)
            {
                case DrawContext.Menu:
                    SpriteBatch.Begin(caller, sort, blend, Globals.menuSampling, null, null, null, menuTranslateScaleMatrix);
                    break;
                case DrawContext.Map:
                    SpriteBatch.Begin(caller, sort, blend, Globals.mapSampling, null, null, null, mapTranslateScaleMatrix);
                    break;
                case DrawContext.Present:
                    SpriteBatch.Begin(caller, sort, blend, renderBufferSampling, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, rtToBufferMatrix);
                    break;
                default:
                case DrawContext.RenderTarget:
                    SpriteBatch.Begin(caller, sort, blend, defaultSampling, null, null, null, Matrix.Identity);
                    break;
            }
        }

        /// <summary>
        /// Draws white text at depth 1 with the font at Fonts[0], so LoadFont must have filled the
        /// list first.
        /// </summary>
        internal static void SpriteBatchString(string text, Vector2 v)
        {
            SpriteBatch.DrawString(Fonts[0], text, v, Color.White, 0, Vector2.Zero, 1, 0, 1);
        }

        /// <summary>
        /// Ends the open batch and begins again in the same context with new sort and blend
        /// settings; calling it with no batch open fails at End.
        /// </summary>
        internal static void SpriteBatchContinue(string caller, SpriteSortMode spriteSortMode, BlendState blendState)
        {
            SpriteBatch.End();
            SpriteBatchBegin(caller, current_context, spriteSortMode, blendState);
        }
        public static bool IsTrial { get { return false; } }

        /// <summary>
        /// A changed display mode gets a full Initialize with new render targets; otherwise only
        /// the targets are rebuilt at the current size. Every scene is then reset, and the calling
        /// thread sleeps one second before returning.
        /// </summary>
        internal static void reset_resize()
        {
            if (presentViewportChanged)
            {
                Initialize(true);
            }
            else
            {
                BuildRenderTarget(true);
            }
            reload_scene_stack();
            System.Threading.Thread.Sleep(1000);
        }

        /// <summary>
        /// Linear filtering is used for the scaled buffer, menus and maps; point sampling keeps
        /// unscaled render-target draws pixel exact.
        /// </summary>
        public static SamplerState renderBufferSampling { get { return SamplerState.LinearClamp;
        } }
        public static SamplerState menuSampling { get { return SamplerState.LinearClamp;
        } }
        public static SamplerState mapSampling { get { return SamplerState.LinearClamp;
        } }
        public static SamplerState defaultSampling { get { return SamplerState.PointClamp;
        } }

        /// <summary>
        /// Unbinds the render target and texture, then pops and terminates scenes from top to
        /// bottom until the stack is empty. A pending new_scene is left untouched.
        /// </summary>
        internal static void clear_stack()
        {
            PrepareDispose();
            if (scene_stack.Count > 0)
            {
                Scene_Base s = scene_stack.Pop();
                while (s != null)
                {
                    s.terminate();
                    s = scene_stack.Count > 0 ? scene_stack.Pop() : null;
                }
            }
        }

        /// <summary>
        /// Terminates the top scene, then brings the one beneath it to the foreground and starts
        /// its transition in. On an empty stack, Pop throws InvalidOperationException.
        /// </summary>
        internal static void scene_stack_pop_last()
        {
            PrepareDispose();
            scene_stack.Pop().terminate();
            if (scene != null)
            {
                scene.go_foreground();
                scene.StartTransitionIn();
            }
        }

        /// <summary>
        /// Clears the device's bound render target and texture so that no scene resource is still
        /// bound while scenes are terminated.
        /// </summary>
        private static void PrepareDispose()
        {
            Graphics.SetRenderTarget(null);
            Graphics.SetTexture(null);
        }

        /// <summary>
        /// Order of use: assign the scene to new_scene, then call this with the same object; any
        /// other argument throws. The old top goes to the background first, and the pending slot is
        /// cleared afterwards so new_scene again reports the top.
        /// </summary>
        internal static void scene_stack_push(Scene_Base new_scene)
        {
            if (scene_stack.Count > 0)
                scene_stack.Peek().go_background();
            if (_new_scene != new_scene) throw new NotImplementedException();
            scene_stack.Push(_new_scene);
            _new_scene = null;
        }

        /// <summary>
        /// Nearest Scene_Map searching from the top down, or null when no map scene is stacked.
        /// </summary>
        internal static Scene_Base scene_stack_get_map()
        {
            foreach (Scene_Base scene in scene_stack)
                if (scene is Scene_Map) return scene;
            return null;
        }
        
        internal static void LoadFont()
        {
            LoadFont(false);
        }
        /// <summary>
        /// Chinese text, or missing options, uses font entry 4; otherwise the font chosen in the
        /// options is used, with the Vocab suffix appended. The font reloads only when forced or
        /// when the resulting name differs from the last load, and the list is replaced so index 0
        /// always holds the current font.
        /// </summary>
        internal static void LoadFont(bool forced)
        {
            string font;
            if (game_options == null || Vocab.lang == "cn")
                font = Game_Options.fontNames[4] + Vocab.Font_Suffix;
            else
                font = game_options.fontName + Vocab.Font_Suffix;
            
            if (forced || string.IsNullOrEmpty(last_font_name) || last_font_name != font)
            {
                Fonts.Clear();
                Fonts.Add(Cache.Font(font));
                last_font_name = font;
            }
        }
        /// <summary>
        /// Clears the cache, then drops references to nearly all shared state, including options,
        /// fonts and lists. It calls no Dispose itself and leaves the scene stack, render targets
        /// and ready flags as they are, so anything nulled here has to be recreated before it is
        /// used again.
        /// </summary>
        internal static void MEMCLR()
        {
            Cache.MEMCLR();
            AutolightSettings = null;
            Graphics = null;
            game_actors = null;
            game_temp = null;
            game_options = null;
            game_troop = null;
            game_message = null;
            game_system = null;
            game_party = null;
            game_map = null;
            game_battle = null;
            game_player = null;
            game_switches = null;
            game_self_switches = null;
            game_variables = null;
            game_battlelog = null;
            game_sidequests = null;
            data_mapinfo = null;
            data_map = null;
            data_battle = null;
            data_areas = null;
            data_actors = null;
            data_states = null;
            data_armors = null;
            data_weapons = null;
            data_enemies = null;
            data_common_events = null;
            data_classes = null;
            event_dictionary = null;
            item_dictionary = null;
            item_dictionary_en = null;
            data_skills = null;
            data_items = null;
            data_troops = null;
            data_animations = null;
            data_tags = null;
            data_system = null;

            Device = null;
            DeviceManager = null;
            SpriteBatch = null;
            Content = null;
            Input = null;
            Sound = null;
            Fonts = null;
            AdditiveBlendingSpriteList = null;
            data_world_encounters = null;
            itemNames = null;
            itemNamesEng = null;
        }

        /// <summary>
        /// 3 plus one for each full 25 in attacker_level + 1: level 23 gives 3, level 24 gives 4,
        /// level 49 gives 5.
        /// </summary>
        public static int matchmaking_level_scissor(int attacker_level)
        {
            return 3 + (attacker_level + 1) / 25;
        }

        /// <summary>
        /// Uses the system clock's local time as the moment to convert.
        /// </summary>
        internal static int getTotalTimeSeconds()
        {
            return getTotalTimeSeconds(Time.systemClock.Now.LocalDateTime);
        }
        /// <summary>
        /// Whole seconds from a fixed base moment to the given time, truncated toward zero.
        /// getDateTimeFromSeconds adds seconds back to the same base, so a round trip loses only
        /// the fraction of a second.
        /// </summary>
        internal static int getTotalTimeSeconds(DateTime time)
        {
            return (int)(time - new System.DateTime(2014, 7, 3, 0, 0, 0)).TotalSeconds;
        }
        internal static DateTime getDateTimeFromSeconds(int seconds)
        {
            return new DateTime(2014, 7, 3, 0, 0, 0) + TimeSpan.FromSeconds(seconds);
        }
        /// <summary>
        /// Applies latched requests. A freeze cancels any pending unfreeze and restart. An unfreeze
        /// optionally restarts the game, clears all flags and runs one scene update here, so on
        /// that pass the scene updates here and again in Update's loop.
        /// </summary>
        static void update_freeze_state()
        {
            if (!scene_frozen)
            {
                if (scene_freeze_next_update)
                {
                    scene_frozen = true;
                    scene_freeze_next_update = false;
                    scene_unfreeze_next_update = false;
                    scene_restart_next_update = false;
                }
            }
            else
            {
                if (scene_unfreeze_next_update)
                {
                    scene_frozen = false;

                    if (scene_restart_next_update)
                    {
                        ApplicationUtilities.restart_game(true);
                    }

                    scene_freeze_next_update = false;
                    scene_unfreeze_next_update = false;
                    scene_restart_next_update = false;
                    if (scene != null)
                        scene.Update();
                }
            }
        }

        /// <summary>
        /// Dims the screen over a frozen scene in the Screen context; post_draw calls it first, so
        /// later overlays sit above the dim.
        /// </summary>
        private static void draw_frozen_state()
        {
            if (!scene_frozen) return;
            if (scene == null) return;
            SpriteBatchBegin("Globals.draw_frozen_state", DrawContext.Screen, SpriteSortMode.Deferred, BlendState.AlphaBlend);

            scene.drawDarkOverlay();
            SpriteBatch.End();
        }

        /// <summary>
        /// Only latches the request; update_freeze_state applies it on the next scene update pass.
        /// </summary>
        internal static void scene_freeze()
        {
            scene_freeze_next_update = true;
        }

        /// <summary>
        /// Latches an unfreeze, plus whether to restart the game when it is applied.
        /// </summary>
        internal static void scene_unfreeze(bool restart)
        {
            scene_unfreeze_next_update = true;
            scene_restart_next_update = restart;
        }
        /// <summary>
        /// Queues an action to run at the start of the next Update, before any scene code, in the
        /// order queued.
        /// </summary>
        public static void RunOnNextUpdate(Action action)
        {
            update_critical_actions.Enqueue(action);
        }

        /// <summary>
        /// Empties the cache's audio entries and the sound manager's dictionaries, so sounds are
        /// loaded again when next used.
        /// </summary>
        public static void RestoreAudioAfterContentDownload()
        {
            Cache.ClearAudio();
            Sound.ClearDictionaries();
        }

        public static bool other_window_has_priority
        {
            get
            {
                return game_message != null && game_message.visible;
            }
        }

        /// <summary>
        /// Lookup from an enemy name to its character sprite data, built when the class is first
        /// used. Each entry holds a sprite name, a number and a display name, and two entries also
        /// carry an offset Point. The display name can differ from the key, as the T-prefixed keys
        /// show, and several keys share one sprite.
        /// </summary>
        public static SDictionary<string, Game_EnemyCharacterData> EnemyToCharName = new SDictionary<string, Game_EnemyCharacterData>()
        {
            {"Grey Wolf", new Game_EnemyCharacterData("Wolf_01_96x128", 4, "Grey Wolf")},
            {"Thief", new Game_EnemyCharacterData("Thief_01_96x128", 4, "Thief")},
            {"Bard", new Game_EnemyCharacterData("Bard_01_96x128", 4, "Bard")},
            {"Skeleton", new Game_EnemyCharacterData("Skelet_01_96x128", 4, "Skeleton")},
            {"Skeletank", new Game_EnemyCharacterData("Skelet_02_96x128", 4, "Skeletank")},
            {"Skeletron", new Game_EnemyCharacterData("Skelet_03_96x128", 4, "Skeletron")},
            {"Skelezard", new Game_EnemyCharacterData("Skelet_04_96x128", 4, "Skelezard")},
            {"Super Skeleton", new Game_EnemyCharacterData("Skelet_05_96x128", 4, "Super Skeleton")},
            {"Super Skeletank", new Game_EnemyCharacterData("Skelet_06_96x128", 4, "Super Skeletank")},
            {"Super Skeletron", new Game_EnemyCharacterData("Skelet_07_96x128", 4, "Super Skeletron")},
            {"Super Skelezard", new Game_EnemyCharacterData("Skelet_08_96x128", 4, "Super Skelezard")},
            {"Mega Skeleton", new Game_EnemyCharacterData("Skelet_09_96x128", 4, "Mega Skeleton")},
            {"Mega Skeletank", new Game_EnemyCharacterData("Skelet_10_96x128", 4, "Mega Skeletank")},
            {"Mega Skeletron", new Game_EnemyCharacterData("Skelet_11_96x128", 4, "Mega Skeletron")},
            {"Mega Skelezard", new Game_EnemyCharacterData("Skelet_12_96x128", 4, "Mega Skelezard")},
            {"Orc", new Game_EnemyCharacterData("Orc_01_96x128", 4, "Orc")},
            {"Ork", new Game_EnemyCharacterData("Orc_02_96x128", 4, "Ork")},
            {"Orcubus", new Game_EnemyCharacterData("Orc_03_96x128", 4, "Orcubus")},
            {"Dire Bat", new Game_EnemyCharacterData("Bat_01_96x128", 4, "Dire Bat")},
            {"Omnivorous Plant", new Game_EnemyCharacterData("Plant_01_96x128", 4, "Omnivorous Plant")},
            {"EXP", new Game_EnemyCharacterData("Jelly_Blue_96x128", 4, "EXP")},
            {"Jelly", new Game_EnemyCharacterData("Jelly_Blue_96x128", 4, "Jelly")},
            {"Jelly, Lemon", new Game_EnemyCharacterData("Jelly_Green_96x128", 4, "Jelly, Lemon")},
            {"Jelly, Orange", new Game_EnemyCharacterData("Jelly_Orange_96x128", 4, "Jelly, Orange")},
            {"Armored Dude", new Game_EnemyCharacterData("Armored Dude_01_96x128", 4, "Armored Dude")},
            {"Rolling Stone", new Game_EnemyCharacterData("Stone_01_96x128", 4, "Rolling Stone")},
            {"Crazy Chicken", new Game_EnemyCharacterData("Chicken_01_96x128", 4, "Crazy Chicken")},
            {"Bloody Chicken", new Game_EnemyCharacterData("Chicken_02_96x128", 4, "Crazy Chicken")},
            {"Mercenary", new Game_EnemyCharacterData("Merc_01_96x128", 4, "Mercenary")},
            {"Enchanted Spirit", new Game_EnemyCharacterData("Angel_01_96x192", 4, "Enchanted Spirit")},
            {"Emerald Scorpion", new Game_EnemyCharacterData("Scorpio_01_192x256", 4, "Emerald Scorpion")},
            {"Super Orc", new Game_EnemyCharacterData("Orc_04_96x128", 4, "Super Orc")},
            {"Super Ork", new Game_EnemyCharacterData("Orc_05_96x128", 4, "Super Ork")},
            {"Super Orcubus", new Game_EnemyCharacterData("Orc_06_96x128", 4, "Super Orcubus")},
            {"White Wolf", new Game_EnemyCharacterData("Wolf_02_96x128", 4, "White Wolf")},
            {"Battle Pig", new Game_EnemyCharacterData("Pig_01_96x128", 4, "Battle Pig")},
            {"Rolling Stoned", new Game_EnemyCharacterData("Stone_02_96x128", 4, "Rolling Stoned")},
            {"Nazzighoul", new Game_EnemyCharacterData("Ghost_01_96x128", 4, "Nazzighoul")},
            {"Dark Knight", new Game_EnemyCharacterData("Impero_01_96x128", 4, "Dark Knight")},
            {"Dark Rogue", new Game_EnemyCharacterData("Impero_02_96x128", 4, "Dark Rogue")},
            {"Dark Cleric", new Game_EnemyCharacterData("Impero_03_96x128", 4, "Dark Cleric")},
            {"Dark Sorcerer", new Game_EnemyCharacterData("Impero_04_96x128", 4, "Dark Sorcerer")},
            {"Shiitake Trooper", new Game_EnemyCharacterData("Goomba_02_96x192", 4, "Shiitake Trooper")},
            {"Kappa Trooper", new Game_EnemyCharacterData("Kappa_02_96x192", 4, "Kappa Trooper")},
            {"Shiitake", new Game_EnemyCharacterData("Goomba_01_96x192", 4, "Shiitake")},
            {"Kappa", new Game_EnemyCharacterData("Kappa_01_96x192", 4, "Kappa")},
            {"Oni", new Game_EnemyCharacterData("Oni_01_96x128", 4, "Oni")},
            {"Ogre Magi", new Game_EnemyCharacterData("Oni_02_96x128", 4, "Ogre Magi")},
            {"Ramu", new Game_EnemyCharacterData("Oni_03_96x128", 4, "Lamu")},
            {"Real Bullman", new Game_EnemyCharacterData("Oni_04_96x128", 4, "Real Bullman")},
            {"Adam01", new Game_EnemyCharacterData("Robot_01_96x128", 4, "Adam01")},
            {"RoboSpinner99", new Game_EnemyCharacterData("Robot_02_96x128", 4, "RoboSpinner99")},
            {"BoilerTank3000", new Game_EnemyCharacterData("Robot_03_96x128", 4, "BoilerTank3000")},
            {"Sparkling Rat", new Game_EnemyCharacterData("Poke_01_96x128", 4, "Sparkling Rat")},
            {"Punk", new Game_EnemyCharacterData("Punk_01_96x128", 4, "Punk")},
            {"Destiny's Knight", new Game_EnemyCharacterData("Destino_01_96x128", 4, "Destiny's Knight")},
            {"Destiny's Soldier", new Game_EnemyCharacterData("Destino_02_96x128", 4, "Destiny's Soldier")},
            {"Destiny's Wizard", new Game_EnemyCharacterData("Destino_03_96x128", 4, "Destiny's Wizard")},
            {"Destiny's Secretary", new Game_EnemyCharacterData("Destino_04_96x128", 4, "Destiny's Secretary")},
            {"Mega Orc", new Game_EnemyCharacterData("Orc_07_96x128", 4, "Mega Orc")},
            {"Mega Ork", new Game_EnemyCharacterData("Orc_08_96x128", 4, "Mega Ork")},
            {"Mega Orcubus", new Game_EnemyCharacterData("Orc_09_96x128", 4, "Mega Orcubus")},
            {"Dark Wolf", new Game_EnemyCharacterData("Wolf_03_96x128", 4, "Dark Wolf")},
            {"Dark Mastiff", new Game_EnemyCharacterData("$Boss - Cerbero", 0, "Dark Mastiff")},
            {"Ice Man", new Game_EnemyCharacterData("$Ice_01_96x128", 1, "Ice Man")},
            {"Ice Banshee", new Game_EnemyCharacterData("Ice_02_96x128", 4, "Ice Banshee")},
            {"Frost Knight", new Game_EnemyCharacterData("Armored Dude_02_96x128", 4, "Frost Knight")},
            {"Ice Lady", new Game_EnemyCharacterData("Ice_04_96x128", 4, "Ice Lady")},
            {"Ghost", new Game_EnemyCharacterData("Ghost_02_96x128", 4, "Ghost")},
            {"Spectre", new Game_EnemyCharacterData("$Mid Boss - Ghost", 0, "Spectre")},
            {"Venomous Plant", new Game_EnemyCharacterData("Plant_02_96x128", 4, "Venomous Plant")},
            {"Dungeon", new Game_EnemyCharacterData("$Boss - Dungeon", 0, "Dungeon")},
            {"Dragon", new Game_EnemyCharacterData("$Boss - Drago", 0, "Dragon")},
            {"Warg", new Game_EnemyCharacterData("$Mid Boss - Worg", 0, "Warg")},
            {"Winter Wolf", new Game_EnemyCharacterData("$Mid Boss - Winter Wolf", 0, "Winter Wolf")},
            {"Cockatrice", new Game_EnemyCharacterData("$Mid Boss - Chicken", 0, "Cockatrice")},
            {"Orcus", new Game_EnemyCharacterData("$Boss - Ganon", 0, "Orcus")},
            {"Guardian of Power", new Game_EnemyCharacterData("$Boss - G_01", 0, "Guardian of Power")},
            {"Crazy Crystal", new Game_EnemyCharacterData("$Boss - Crystal_01", 0, "Crazy Crystal")},
            {"Cell Door", new Game_EnemyCharacterData("$Boss - Cell Door", 0, "Cell Door")},
            {"Mr. Marsh Mellon", new Game_EnemyCharacterData("$Boss - Puff", 0, "Mr. Marsh Mellon", new Point(48,-128))},
            {"Red Ninja", new Game_EnemyCharacterData("$Boss - Santa", 0, "Red Ninja")},
            {"Reindeer from the Past", new Game_EnemyCharacterData("$Boss - Deer White", 0, "Reindeer from the Past")},
            {"Reindeer from the Present", new Game_EnemyCharacterData("$Boss - Deer Green", 0, "Reindeer from the Present")},
            {"Reindeer from the Future", new Game_EnemyCharacterData("$Boss - Deer Brown", 0, "Reindeer from the Future")},
            {"Daemon Fiend", new Game_EnemyCharacterData("$Boss - Balor_01", 0, "Daemon Fiend")},
            {"Richard", new Game_EnemyCharacterData("$Boss - Bowser", 0, "Richard")},
            {"Mysterious Guy", new Game_EnemyCharacterData("$Boss - Cool", 0, "Mysterious Guy")},
            {"Super Mysterious Guy", new Game_EnemyCharacterData("$Boss - Cool", 0, "Super Mysterious Guy")},
            {"Grandpa Sensei", new Game_EnemyCharacterData("$Boss - Mutten", 0, "Grandpa Sensei")},
            {"???", new Game_EnemyCharacterData("$Raper", 0, "???")},
            {"Amazing Bullman", new Game_EnemyCharacterData("$Cow_Big", 0, "Amazing Bullman")},
            {"Bullman", new Game_EnemyCharacterData("$Cow_Med", 0, "Bullman")},
            {"RobotOne", new Game_EnemyCharacterData("$Boss - Robottone", 0, "RobotOne")},
            {"Cloudy Face", new Game_EnemyCharacterData("$Boss - FF_01", 0, "Cloudy Face")},
            {"Cheyd", new Game_EnemyCharacterData("$Boss - FF_02", 0, "Cheyd")},
            {"Saffron", new Game_EnemyCharacterData("$Boss - FF_03", 0, "Saffron")},
            {"Mr. B", new Game_EnemyCharacterData("$Boss - FF_04", 0, "Mr. B")},
            {"Destiny", new Game_EnemyCharacterData("$Boss - Destiny", 0, "Destiny")},
            {"Doom", new Game_EnemyCharacterData("$Boss - Doom", 0, "Doom")},
            {"Ice Dragon", new Game_EnemyCharacterData("$Boss - Dragon - Ice", 0, "Ice Dragon")},
            {"Emilio", new Game_EnemyCharacterData("$Boss - Emilio", 0, "Emilio")},
            {"DEMOn", new Game_EnemyCharacterData("$Boss - DEMO", 0, "DEMOn")},
            {"T Golem", new Game_EnemyCharacterData("Golem_Stone_192x256", 0, "Golem")},
            {"T Ice Golem", new Game_EnemyCharacterData("Golem_Ice_192x256", 0, "Ice Golem")},
            {"T Magma Golem", new Game_EnemyCharacterData("$Golem_Magma_192x256", 0, "Magma Golem")},
            {"T Ruby Scorpion", new Game_EnemyCharacterData("Scorpio_02_192x256", 4, "Ruby Scorpion")},
            {"T Fire Bat", new Game_EnemyCharacterData("FireBat_01_96x128", 4, "Fire Bat")},
            {"Scoundrel", new Game_EnemyCharacterData("Thief_02_96x128", 4, "Scoundrel")},
            {"Sandman", new Game_EnemyCharacterData("Bard_02_96x128", 4, "Sandman")},
            {"Fighter", new Game_EnemyCharacterData("Merc_02_96x128", 4, "Fighter")},
            {"Armored Man", new Game_EnemyCharacterData("Armored Dude_03_96x128", 4, "Armored Man")},
            {"Jelatinous Blob", new Game_EnemyCharacterData("$Boss - Jelly", 0, "Jelatinous Blob")},
            {"Jelly, Mint", new Game_EnemyCharacterData("Jelly_Blue2_96x128", 4, "Jelly, Mint")},
            {"Jelly, Eucalyptus", new Game_EnemyCharacterData("Jelly_Yellow_96x128", 4, "Jelly, Eucalyptus")},
            {"Dark Elf Warrior", new Game_EnemyCharacterData("Elf_01_96x128", 4, "Dark Elf Warrior")},
            {"Dark Elf Dirge Bard", new Game_EnemyCharacterData("Elf_02_96x128", 4, "Dark Elf Dirge Bard")},
            {"Mostrous Plant", new Game_EnemyCharacterData("Plant_03_96x128", 4, "Mostrous Plant")},
            {"Treant", new Game_EnemyCharacterData("$Boss - Treant", 0, "Treant")},
            {"Grand Wizard", new Game_EnemyCharacterData("Wiz_01_96x128", 4, "Grand Wizard")},
            {"Grand Priest", new Game_EnemyCharacterData("Wiz_02_96x128", 4, "Grand Priest")},
            {"Grand Sorcerer", new Game_EnemyCharacterData("Wiz_03_96x128", 4, "Grand Sorcerer")},
            {"Grand Oracle", new Game_EnemyCharacterData("Wiz_04_96x128", 4, "Grand Oracle")},
            {"Mana Golem", new Game_EnemyCharacterData("$Golem - Magic", 0, "Mana Golem")},
            {"Rubber Golem", new Game_EnemyCharacterData("$Golem - Force", 0, "Rubber Golem")},
            {"Arch Mage", new Game_EnemyCharacterData("$ArchMage", 0, "Arch Mage")},
            {"Aries", new Game_EnemyCharacterData("$Boss - Sheep", 0, "Aries")},
            {"Taurus", new Game_EnemyCharacterData("$Boss - Cow", 0, "Taurus")},
            {"Gemini", new Game_EnemyCharacterData("$Boss - Gemelli", 0, "Gemini")},
            {"Leo", new Game_EnemyCharacterData("$Boss - Leo", 0, "Leo")},
            {"Virgo", new Game_EnemyCharacterData("$Boss - Virgo", 0, "Virgo")},
            {"Scorpio", new Game_EnemyCharacterData("$Boss - Scorpio", 0, "Scorpio")},
            {"Sagittarius", new Game_EnemyCharacterData("$Boss - Cavall_01", 0, "Sagittarius")},
            {"Capricorn", new Game_EnemyCharacterData("$Boss - Sheep_02", 0, "Capricorn")},
            {"Aquarius", new Game_EnemyCharacterData("$Boss - Acquaris", 0, "Aquarius")},
            {"Pisces", new Game_EnemyCharacterData("$Boss - Pesci", 0, "Pisces")},
            {"Cyborg", new Game_EnemyCharacterData("Cyberorg_01_96x128", 4, "Cyborg")},
            {"Brain Borg", new Game_EnemyCharacterData("Cyberorg_02_96x128", 4, "Brain Borg")},
            {"Cyber Plant", new Game_EnemyCharacterData("Cyber_Plant_01_96x128", 4, "Cyber Plant")},
            {"Alien Blob", new Game_EnemyCharacterData("$Cyborg - Jelly", 0, "Alien Blob")},
            {"Orthocubus", new Game_EnemyCharacterData("$Boss - Cubo", 0, "Orthocubus")},
            {"Weak Orthocubus", new Game_EnemyCharacterData("$Boss - Cubo2", 0, "Weak Orthocubus")},
            {"Red Drake", new Game_EnemyCharacterData("Drake_01_96x128", 4, "Red Drake")},
            {"Blue Drake", new Game_EnemyCharacterData("Drake_02_96x128", 4, "Blue Drake")},
            {"Gold Drake", new Game_EnemyCharacterData("Drake_03_96x128", 4, "Gold Drake")},
            {"Poison Wyvern", new Game_EnemyCharacterData("Wyvern_01_96x128", 4, "Poison Wyvern")},
            {"Brute Wyvern", new Game_EnemyCharacterData("Wyvern_02_96x128", 4, "Brute Wyvern")},
            {"Megasaurus", new Game_EnemyCharacterData("$Boss - T-Rex", 0, "Megasaurus")},
            {"Ghost Pirate", new Game_EnemyCharacterData("Ghost_Pirate_01_96x128", 4, "Ghost Pirate")},
            {"Icebullmon", new Game_EnemyCharacterData("PokeCow_02_96x128", 4, "Icebullmon")},
            {"Purplebull", new Game_EnemyCharacterData("PokeCow_01_96x128", 4, "Purplebull")},
            {"Firesheepmon", new Game_EnemyCharacterData("Goat_01_96x128", 4, "Firesheepmon")},
            {"Zapsheepmon", new Game_EnemyCharacterData("Goat_02_96x128", 4, "Zapsheepmon")},
            {"Flashy Ninja", new Game_EnemyCharacterData("Ninja_01_96x128", 4, "Flashy Ninja")},
            {"Foot Ninja", new Game_EnemyCharacterData("Ninja_02_96x128", 4, "Foot Ninja")},
            {"White Ninja", new Game_EnemyCharacterData("Ninja_03_96x128", 4, "White Ninja")},
            {"Masked Punk", new Game_EnemyCharacterData("Punk_02_96x128", 4, "Masked Punk")},
            {"Robot Rogue", new Game_EnemyCharacterData("Robot_Clap_96x128", 4, "Robot Rogue")},
            {"Fire Bat", new Game_EnemyCharacterData("Bat_02_96x128", 4, "Fire Bat")},
            {"Fire Wolf", new Game_EnemyCharacterData("Wolf_04_96x128", 4, "Fire Wolf")},
            {"Jelly, Magma", new Game_EnemyCharacterData("Jelly_Magma_96x128", 4, "Jelly, Magma")},
            {"Fire Spirit", new Game_EnemyCharacterData("Ghost_Magma_96x128", 4, "Fire Spirit")},
            {"Dirt Golem", new Game_EnemyCharacterData("$Golem_Dirt", 0, "Dirt Golem")},
            {"Magma Golem", new Game_EnemyCharacterData("$Golem_Magma", 0, "Magma Golem")},
            {"Efreet", new Game_EnemyCharacterData("$Boss - Efreet", 0, "Efreet")},
            {"Phoenix", new Game_EnemyCharacterData("$Phoenix_288x384", 0, "Phoenix")},
            {"Ashes", new Game_EnemyCharacterData("$Boss - Ash", 0, "Ashes")},
            {"Super Shiitake", new Game_EnemyCharacterData("Goomba_03_96x192", 4, "Super Shiitake")},
            {"Super Kappa", new Game_EnemyCharacterData("Kappa_03_96x192", 4, "Super Kappa")},
            {"Fire Super Drake", new Game_EnemyCharacterData("$Boss - Drago Fire", 0, "Fire Super Drake")},
            {"Ice Super Drake", new Game_EnemyCharacterData("$Boss - Drago Ice", 0, "Ice Super Drake")},
            {"Lightining Super Drake", new Game_EnemyCharacterData("$Boss - Drago Light", 0, "Lightining Super Drake")},
            {"Fire Dragon", new Game_EnemyCharacterData("$Boss - Dragon - Fire", 0, "Fire Dragon")},
            {"Fallen Knight", new Game_EnemyCharacterData("Destino_05_96x128", 4, "Fallen Knight")},
            {"Fallen Soldier", new Game_EnemyCharacterData("Destino_06_96x128", 4, "Fallen Soldier")},
            {"Fallen Wizard", new Game_EnemyCharacterData("Destino_07_96x128", 4, "Fallen Wizard")},
            {"Fallen Secretary", new Game_EnemyCharacterData("Destino_08_96x128", 4, "Fallen Secretary")},
            {"Fallen Spirit", new Game_EnemyCharacterData("Angel_02_96x192", 4, "Fallen Spirit")},
            {"Griffin", new Game_EnemyCharacterData("$Mid Boss - Griffin", 0, "Griffin")},
            {"Extreme Chicken", new Game_EnemyCharacterData("Chicken_03_96x128", 0, "Extreme Chicken")},
            {"Giga Orc", new Game_EnemyCharacterData("Orc_10_96x128", 4, "Giga Orc")},
            {"Giga Ork", new Game_EnemyCharacterData("Orc_11_96x128", 4, "Giga Ork")},
            {"Giga Orcubus", new Game_EnemyCharacterData("Orc_12_96x128", 4, "Giga Orcubus")},
            {"Giga Skeleton", new Game_EnemyCharacterData("Skelet_13_96x128", 4, "Giga Skeleton")},
            {"Giga Skeletank", new Game_EnemyCharacterData("Skelet_14_96x128", 4, "Giga Skeletank")},
            {"Giga Skeletron", new Game_EnemyCharacterData("Skelet_15_96x128", 4, "Giga Skeletron")},
            {"Giga Skelezard", new Game_EnemyCharacterData("Skelet_16_96x128", 4, "Giga Skelezard")},
            {"Wraith", new Game_EnemyCharacterData("$Mid Boss - Ghost_2", 0, "Wraith")},
            {"Black Drake", new Game_EnemyCharacterData("Drake_04_96x128", 4, "Black Drake")},
            {"Green Drake", new Game_EnemyCharacterData("Drake_05_96x128", 4, "Green Drake")},
            {"Deadly Wyvern", new Game_EnemyCharacterData("Wyvern_03_96x128", 4, "Deadly Wyvern")},
            {"Swamp Wyvern", new Game_EnemyCharacterData("Wyvern_04_96x128", 4, "Swamp Wyvern")},
            {"Marut", new Game_EnemyCharacterData("Robot_04_96x128", 4, "Marut")},
            {"Steam Engine", new Game_EnemyCharacterData("Robot_05_96x128", 4, "Steam Engine")},
            {"Bronze Champion", new Game_EnemyCharacterData("Robot_Knight_01_96x128", 4, "Bronze Champion")},
            {"Bronze Drake", new Game_EnemyCharacterData("Drake_06_96x128", 4, "Bronze Drake")},
            {"Lightining Dragon", new Game_EnemyCharacterData("$Boss - Dragon - Light", 0, "Lightining Dragon")},
            {"White Drake", new Game_EnemyCharacterData("Drake_07_96x128", 4, "White Drake")},
            {"Blizard Banshee", new Game_EnemyCharacterData("Ice_05_96x128", 4, "Blizard Banshee")},
            {"Emilio 2.0", new Game_EnemyCharacterData("Robot_06_96x128", 4, "Emilio 2.0")},
            {"Great Daemon", new Game_EnemyCharacterData("$Boss - Balor_02", 1, "Great Daemon")},
            {"Epic Skeleton", new Game_EnemyCharacterData("Skelet_17_96x128", 4, "Epic Skeleton")},
            {"Epic Skelezard", new Game_EnemyCharacterData("Skelet_18_96x128", 4, "Epic Skelezard")},
            {"Ancient Hydra", new Game_EnemyCharacterData("$Mid Boss - Hidra", 0, "Ancient Hydra")},
            {"Ancient Mummy", new Game_EnemyCharacterData("Mummy_01_96x128", 4, "Ancient Mummy")},
            {"Dark Scorpion", new Game_EnemyCharacterData("Scorpio_03_192x256", 4, "Dark Scorpion")},
            {"Primordial Architect", new Game_EnemyCharacterData("Cyberorg_03_96x128", 4, "Primordial Architect")},
            {"Primordial Matter", new Game_EnemyCharacterData("$Boss - Jelly Piramide", 0, "Primordial Matter")},
            {"Predator", new Game_EnemyCharacterData("$Raptor_01", 0, "Predator")},
            {"Janni", new Game_EnemyCharacterData("$Boss - Genio_01", 0, "Janni")},
            {"T-Rex", new Game_EnemyCharacterData("$Boss - T-Rex_02", 0, "T-Rex")},
            {"Dire Treant", new Game_EnemyCharacterData("$Boss - Treant_02", 0, "Dire Treant")},
            {"Mandragora", new Game_EnemyCharacterData("Plant_04_96x128", 4, "Mandragora")},
            {"Blood Elf Warrior", new Game_EnemyCharacterData("Elf_03_96x128", 4, "Blood Elf Warrior")},
            {"Blood Elf Dirge Bard", new Game_EnemyCharacterData("Elf_04_96x128", 4, "Blood Elf Dirge Bard")},
            {"Un-Being", new Game_EnemyCharacterData("$Boss - Construct", 0, "Un-Being")},
            {"Ghostly Cloudy Face", new Game_EnemyCharacterData("$Boss - FF_01_G", 0, "Ghostly Cloudy Face")},
            {"Ghostly Cheyd", new Game_EnemyCharacterData("$Boss - FF_02_G", 0, "Ghostly Cheyd")},
            {"Ghostly Saffron", new Game_EnemyCharacterData("$Boss - FF_03_G", 0, "Ghostly Saffron")},
            {"Ghostly Mr. B", new Game_EnemyCharacterData("$Boss - FF_04_G", 0, "Ghostly Mr. B")},
            {"Ghostly Destiny", new Game_EnemyCharacterData("$Boss - Destiny_G", 0, "Ghostly Destiny")},
            {"Ghostly Orcus", new Game_EnemyCharacterData("$Boss - Ganon_G", 0, "Ghostly Orcus")},
            {"Ghostly Marsh Mellon", new Game_EnemyCharacterData("$Boss - Puff_G", 0, "Ghostly Marsh Mellon", new Point(48,-128))},
            {"Ghostly Red Ninja", new Game_EnemyCharacterData("$Boss - Santa_G", 0, "Ghostly Red Ninja")},
            {"Ghostly Reindeer, Past", new Game_EnemyCharacterData("$Boss - Deer White_G", 0, "Ghostly Reindeer, Past")},
            {"Ghostly Reindeer, Present", new Game_EnemyCharacterData("$Boss - Deer Green_G", 0, "Ghostly Reindeer, Present")},
            {"Ghostly Reindeer, Future", new Game_EnemyCharacterData("$Boss - Deer Brown_G", 0, "Ghostly Reindeer, Future")},
            {"Emilio 0.5", new Game_EnemyCharacterData("Robot_08_96x128", 4, "Emilio 0.5")},
            {"Emilio 1.0.0.1", new Game_EnemyCharacterData("Robot_07_96x128", 4, "Emilio 1.0.0.1")},
            {"Dire Doorway", new Game_EnemyCharacterData("!$Portone_08", 0, "Dire Doorway")},
            {"Brown Door", new Game_EnemyCharacterData("!$Portone_04", 0, "Brown Door")},
            {"Aquamarine Door", new Game_EnemyCharacterData("!$Portone_05", 0, "Aquamarine Door")},
            {"Purple Door", new Game_EnemyCharacterData("!$Portone_06", 0, "Purple Door")},
            {"Green Door", new Game_EnemyCharacterData("!$Portone_07", 0, "Green Door")},
            {"Evil Doorway", new Game_EnemyCharacterData("!$Portone_01", 0, "Evil Doorway")},
            {"Sinful Door", new Game_EnemyCharacterData("!$Portone_02", 0, "Sinful Door")},
            {"Immoral Door", new Game_EnemyCharacterData("!$Portone_03", 0, "Immoral Door")},
            {"P-Rex", new Game_EnemyCharacterData("$Boss - T-Rex_03", 0, "P-Rex")},
            {"Predator 2", new Game_EnemyCharacterData("$Raptor_02", 0, "Predator 2")},
            {"Dire Hydra", new Game_EnemyCharacterData("$Mid Boss - Hidra_02", 0, "Dire Hydra")},
            {"Behemoth", new Game_EnemyCharacterData("$Mid Boss - Behemoth", 0, "Behemoth")},
            {"Shadow Griffin", new Game_EnemyCharacterData("$Mid Boss - Griffin_02", 0, "Shadow Griffin")},
            {"Lich", new Game_EnemyCharacterData("Mummy_02_96x128", 4, "Lich")},
            {"Epic Thief", new Game_EnemyCharacterData("Thief_03_96x128", 4, "Epic Thief")},
            {"Epic Bard", new Game_EnemyCharacterData("Bard_03_96x128", 4, "Epic Bard")},
            {"Epic Mercenary", new Game_EnemyCharacterData("Merc_03_96x128", 4, "Epic Mercenary")},
            {"Arena Lord", new Game_EnemyCharacterData("$Boss - ArenaLord", 0, "Arena Lord")},
            {"Ninja Robot Juda", new Game_EnemyCharacterData("$Robot Juda", 0, "Ninja Robot Juda")},
            {"Emilio 1.5", new Game_EnemyCharacterData("Robot_09_96x128", 4, "Emilio 1.5")},
            {"Magma Dragon", new Game_EnemyCharacterData("$Boss - Dragon - Magma", 0, "Magma Dragon")},
            {"Cinder Dragon", new Game_EnemyCharacterData("$Boss - Dragon - Cinder", 0, "Cinder Dragon")},
            {"Diamond Dragon", new Game_EnemyCharacterData("$Boss - Dragon - Diamond", 0, "Diamond Dragon")},
            {"Thunder", new Game_EnemyCharacterData("$Mid Boss - Behemoth_02", 0, "Thunder")},
            {"Epic Cockatrice", new Game_EnemyCharacterData("$Mid Boss - Chicken_02", 0, "Epic Cockatrice")},
            {"Robot Juda Reloaded", new Game_EnemyCharacterData("$Robot Juda_Bis", 0, "Robot Juda Reloaded")},
            {"Ultra Emilio", new Game_EnemyCharacterData("Robot_10_96x128", 4, "Ultra Emilio")},
            {"Neo Adam", new Game_EnemyCharacterData("Robot_12_96x128", 4, "Neo Adam")},
            {"RoboSpinner9999", new Game_EnemyCharacterData("Robot_13_96x128", 4, "RoboSpinner9999")},
            {"BoilerTank9000", new Game_EnemyCharacterData("Robot_11_96x128", 4, "BoilerTank9000")},
            {"Dr. Insano", new Game_EnemyCharacterData("$Insano", 0, "Dr. Insano")},
            {"Gold Dragon", new Game_EnemyCharacterData("$Boss - Dragon - Gold", 0, "Gold Dragon")},
            {"Gold Behemoth", new Game_EnemyCharacterData("$Mid Boss - Behemoth_Gold", 0, "Gold Behemoth")},
            {"Gold Demilich", new Game_EnemyCharacterData("Mummy_03_96x128", 0, "Gold Demilich")},
            {"Gold Mastiff", new Game_EnemyCharacterData("$Boss - Cerbero_Gold", 0, "Gold Mastiff")},
            {"Gold Cow", new Game_EnemyCharacterData("$Boss - Cow_Gold", 0, "Gold Cow")},
            {"Spaghetti Pirate", new Game_EnemyCharacterData("Ghost_Pirate_01_96x128", 4, "Spaghetti Pirate")},
            {"Spaghetti Acolyte", new Game_EnemyCharacterData("$Spaghetti_01", 1, "Spaghetti Acolyte")},
            {"Spaghetti Dragon", new Game_EnemyCharacterData("$Dragon_Spaghetti", 0, "Spaghetti Dragon")},
            {"FSM", new Game_EnemyCharacterData("$Boss - FSM", 0, "FSM")},
            {"Evil Nigel", new Game_EnemyCharacterData("$H_Boss_01", 0, "Evil Nigel")},
            {"Evil Mike", new Game_EnemyCharacterData("$H_Boss_02", 0, "Evil Mike")},
            {"Evil Johnny", new Game_EnemyCharacterData("$H_Boss_03", 0, "Evil Johnny")},
            {"Evil Francis", new Game_EnemyCharacterData("$H_Boss_04", 0, "Evil Francis")},
            {"AAA", new Game_EnemyCharacterData("$H_Boss_01", 0, "AAA")},
            {"BBB", new Game_EnemyCharacterData("$H_Boss_02", 0, "BBB")},
            {"CCC", new Game_EnemyCharacterData("$H_Boss_03", 0, "CCC")},
            {"DDD", new Game_EnemyCharacterData("$H_Boss_04", 0, "DDD")}
        };

        /// <summary>
        /// Draws solid and gradient rectangles with the shared sprite batch, using two small
        /// textures it owns. initialize must run with Globals.Device set before any fill call, and
        /// a sprite batch must already be begun.
        /// </summary>
        internal static class GraphicHelper
        {
            static Texture2D mono = null;
            static Texture2D gradient = null;
            public static bool initialized;
            internal static void initialize()
            {
                // Disposing any existing texture first lets initialize also serve as a rebuild
                // without keeping the old texture alive.
                if (mono != null && !mono.IsDisposed) MC.Dispose(mono);
                mono = TextureFactory.MakeTexture(Globals.Device, 1, 1, "GraphicHelper.Initialize");
                mono.Name = "Mono";
                mono.SetData(new Color[] { Color.White });

                if (gradient != null && !gradient.IsDisposed) MC.Dispose(gradient);
                gradient = TextureFactory.MakeTexture(Globals.Device, 8, 1, "GraphicHelper.Initialize");
                gradient.Name = "HGradient";
                Color[] temp = new Color[8];
                // Eight texels rising from 0 to 0.875 in every channel, alpha included, so a
                // stretched draw tinted with a colour goes from transparent at the left edge to
                // mostly opaque at the right.
                for (byte i = 0; i < 8; i++)
                {
                    temp[i] = new Color((float)i / 8f, (float)i / 8f, (float)i / 8f, (float)i / 8f);
                }
                gradient.SetData(temp);
                initialized = true;
            }

            /// <summary>
            /// Fills the rectangle with gc1, then draws the horizontal gradient tinted gc2 as the
            /// second call. Its 0.0001 higher depth gives the two draws a fixed order in
            /// depth-sorted batches instead of a tie.
            /// </summary>
            internal static void gradient_fill_rect(Rectangle rect, Color gc1, Color gc2, float ld)
            {
                Globals.SpriteBatch.Draw(mono, rect, null, gc1, 0, Vector2.Zero, SpriteEffects.None, ld);
                Globals.SpriteBatch.Draw(gradient, rect, null, gc2, 0, Vector2.Zero, SpriteEffects.None, ld + .0001f);
            }

            internal static void fill_rect(Rectangle rect, Color gc1, float ld)
            {
                Globals.SpriteBatch.Draw(mono, rect, null, gc1, 0, Vector2.Zero, SpriteEffects.None, ld);
            }

            /// <summary>
            /// Only recreates the two textures; BuildRenderTarget calls it on a forced rebuild.
            /// </summary>
            public static void InvalidateRTs()
            {
                Globals.GraphicHelper.initialize();
            }

            /// <summary>
            /// Clears initialized so that Globals.Initialize builds the textures again on its next
            /// run.
            /// </summary>
            internal static void destroy()
            {
                initialized = false;
                MC.Dispose(mono);
                mono = null;
                MC.Dispose(gradient);
                gradient = null;
            }
        }
    }
}
