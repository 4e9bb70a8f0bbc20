/*
 * Hosts the MonoGame game loop and brings the application up in stages: file tools, then the game
 * instance, then base settings, then base content, each gated by a readiness property that reads
 * the previous stage's flag. While ApplicationUtilities.LockGame is set, Update retries any
 * pending stage, counts down resume_timer and then rebuilds graphics-dependent state in
 * lockgame_elapsed, and Draw shows a centered logo with a loading counter. Once unlocked, doUpdate
 * and doDraw alternate, so each update pass is followed by a draw before the next one runs.
 * Activation, deactivation and resize events only raise flags, which update_activate handles at
 * the start or end of Update or Draw. Other threads pass work to the loop through RunOnUIThread's
 * locked queue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using RPG;
using Common;
using Android;
using MonoGame;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Object = System.Object;

namespace ProjectOne
{
    /// <summary>
    /// This is the main type for the application.
    /// </summary>
    public class Game1 : Game
    {
        public GraphicsDeviceManager graphics;
        public BloomComponent bloom;
        /// <summary>
        /// Bundle of content manager, device manager, device and sprite batch, built in LoadContent
        /// and passed to both Globals.LoadContentSoft stages.
        /// </summary>
        private GameServices HBGameServices;
        /// <summary>
        /// Stays -1 until InitializeGameInstance records the loop thread. Managed thread ids are
        /// positive, so until then isNotUiThread is true on every thread and RunOnUIThread queues
        /// every action.
        /// </summary>
        private static int mainThreadId = -1;
        // The GL context of MonoGame for Android can be lost while paused; DesktopGL keeps its context, so this stays false here.
        private bool AndroidContextLost;

        /// <summary>
        /// The readiness properties form a chain: each stage may run only after the one before it
        /// has set its flag.
        /// </summary>
        public bool ReadyToInitializeGameInstance{
            get{
                return FileTools.Initialized;
            }
        }
        public bool ReadyToInitializeBaseSettings
        {
            get
            {
                return gameInstanceInitialized;
            }
        }
        public bool ReadyToLoadBaseContent
        {
            get
            {
                return baseSettingsInitialized;
            }
        }
        /// <summary>
        /// Number of Globals.Update, sound and input iterations run in one update pass.
        /// </summary>
        public int updatePerFrame = 1;
        /// <summary>
        /// Locked update frames to wait before lockgame_elapsed resumes the game: 30 after
        /// deactivation, resize or switching to fullscreen, 10 after a restart request.
        /// </summary>
        private int resume_timer;
        /// <summary>
        /// Cleared on the first locked update that finds Globals initialized, which starts the
        /// pre-loading scene.
        /// </summary>
        private bool first_frame = true;
        /// <summary>
        /// Lazily loaded logo for the locked screen; nulled on deactivation so it is loaded again
        /// on resume.
        /// </summary>
        private Texture2D ResumingTexture;
        private bool gameInstanceInitialized = false;
        private bool baseSettingsInitialized = false;
        private bool baseContentLoaded = false;
        public static bool ExitHandled = false;
        public static bool restart_on_exit = false;
        /// <summary>
        /// Set by RequestRestart; update_locked performs the restart once the save files are
        /// initialized.
        /// </summary>
        private bool restartRequested = false;
        
        #region Constants

        /// <summary>
        /// Folder name handed to FileTools.Init before anything else starts.
        /// </summary>
        public const string gameFolderName = "Doom and Destiny";

        #endregion Constants
        
        #region Graphics-related members

        public SpriteBatch spriteBatch;
        /// <summary>
        /// True between the DeviceResetting and DeviceReset events; update_locked will not resume
        /// the game while it is set.
        /// </summary>
        private bool graphicsdevice_resetting = false;

        #endregion Graphics-related members

        /// <summary>
        /// Assigned at the end of InitializeGameInstance, so it stays null until the game-instance
        /// stage has run.
        /// </summary>
        public static Game1 Instance1;
        /// <summary>
        /// Static, so it can be raised before any instance work; cleared by DoActivate on every
        /// path.
        /// </summary>
        private static bool activation_requested;
        /// <summary>
        /// Tells Update and Draw that a pending activation, deactivation or resize needs
        /// update_activate.
        /// </summary>
        private bool special_update_operation_requested;
        /// <summary>
        /// Smallest back buffer DoChangeSize allows; a smaller window is clamped up to 544 by 416.
        /// </summary>
        private int minsizex = 544;
        private int minsizey = 416;
        private static bool deactivation_requested = false;
        /// <summary>
        /// doUpdate and doDraw form a handshake: an update pass sets doDraw, and a draw pass sets
        /// doUpdate again.
        /// </summary>
        private bool doUpdate = false;
        private bool doDraw = false;

        /// <summary>
        /// Counts down once per locked update, so Draw_Locked shows -framen as the number of locked
        /// frames so far; reset to 0 when the pre-loading scene starts.
        /// </summary>
        public int framen = 0;

        /// <summary>
        /// Index into the switch in the resolution setter; 7 maps to 848 by 480.
        /// </summary>
        private int _resolution = 7;
        /// <summary>
        /// Actions from other threads, drained on the loop thread at the end of each
        /// update_internal; every access is under a lock on the queue itself.
        /// </summary>
        private static Queue<Action> uiThreadActions = new Queue<Action>();

        #region Game methods

        /// <summary>
        /// Order matters: task support and constants are reset first, the culture is captured
        /// before anything else can change it, and Content is replaced with MyContentManager before
        /// the GraphicsDeviceManager is created.
        /// </summary>
        public Game1()
        {
            TaskSupport.initialize();
            Constants.reset();

            Globals.ServiceProvider = new Fake_ServiceProvider(this);

            Globals.current_version_string = ApplicationUtilities.GetVersionString();

            Globals.original_culture = System.Globalization.CultureInfo.CurrentCulture;

            bool containerassets = false;
            {
                Content = new MyContentManager(Services, "Content",containerassets);
                graphics = new GraphicsDeviceManager(this);

                ApplicationUtilities.Init(this, this.graphics);
                ApplicationUtilities.SetGraphic();
            }
        }

        /// <summary>
        /// Raises graphicsdevice_resetting so that update_locked holds the game locked until
        /// DeviceReset clears it.
        /// </summary>
        void GraphicsDevice_DeviceResetting(object sender, EventArgs e)
        {
            if (!graphicsdevice_resetting)
            {
                graphicsdevice_resetting = true;
            }
            MyDebug.WriteLine("GraphicsDevice_DeviceResetting");
        }

        void GraphicsDevice_DeviceReset(object sender, EventArgs e)
        {
            graphicsdevice_resetting = false;
            MyDebug.WriteLine("GraphicsDevice_DeviceReset");
        }

        void GraphicsDevice_DeviceLost(object sender, EventArgs e)
        {
            MyDebug.WriteLine("GraphicsDevice_DeviceLost");
        }

        /// <summary>
        /// Locks the game at once; the restart itself happens in update_locked, which waits for the
        /// save files and then allows 10 frames before resuming.
        /// </summary>
        internal void RequestRestart()
        {
            this.restartRequested = true;
            ApplicationUtilities.LockGame = true; resume_timer = 10;
        }
        /// <summary>
        /// Needs a created GraphicsDevice for the event hookups, so it runs only after
        /// base.Initialize. Records the loop thread for RunOnUIThread, loads constants and
        /// preferences, and sets gameInstanceInitialized last so that base settings can follow.
        /// </summary>
        private void InitializeGameInstance()
        {
            GraphicsDevice.DeviceLost += new EventHandler<EventArgs>(GraphicsDevice_DeviceLost);
            GraphicsDevice.DeviceReset += new EventHandler<EventArgs>(GraphicsDevice_DeviceReset);
            GraphicsDevice.DeviceResetting += new EventHandler<EventArgs>(GraphicsDevice_DeviceResetting);

            mainThreadId = Thread.CurrentThread.ManagedThreadId;

            Window.AllowUserResizing = true;
            Window.ClientSizeChanged += new EventHandler<EventArgs>(Window_ClientSizeChanged);

            ShutDownDetect.StartUp();

            Constants.Load();

            Preferences.Load();

            InputHelper.set_touchMode(Preferences.instance.touchMode);

            // With fastRefreshMode the fixed step is turned off and Update runs once per presented
            // frame; otherwise MonoGame aims for the 60 Hz target below.
            this.IsFixedTimeStep = !Preferences.instance.fastRefreshMode;
            TargetElapsedTime = TimeSpan.FromSeconds(1.0/60.0); // 60 FPS

            this.Init_Notifications();

            this.Init_Web_Services();

            MyDebug.WriteLine("App version is : " + Globals.current_version_string);

            Insights.GameCreating();

            ApplicationUtilities.Init(this, this.graphics);
            ApplicationUtilities.SetGraphic();
            Instance1 = this;
            this.gameInstanceInitialized = true;
        }

        private void Init_Web_Services()
        {
        }

        private void Init_Notifications()
        {
        }
        /// <summary>
        /// FileTools.Init must come first because ReadyToInitializeGameInstance reads
        /// FileTools.Initialized. Any stage that is not ready here is retried by update_locked
        /// while the game is locked.
        /// </summary>
        protected override void Initialize()
        {
            FileTools.Init(gameFolderName);

            // MonoGame calls LoadContent from base.Initialize. At that point base settings have
            // not run, so the base content stage is always deferred to update_locked.
            base.Initialize();

            GraphicStates.Initialize();

            if (this.ReadyToInitializeGameInstance)
            {
                this.InitializeGameInstance();
            }
            
            if (this.ReadyToInitializeBaseSettings)
            { 
                this.Initialize_BaseSettings();
            }
        }

        /// <summary>
        /// Subscribes the activation, deactivation and exit handlers, then calls Game1_Activated
        /// directly so an activation pass runs on the first update even if no Activated event
        /// arrives.
        /// </summary>
        private void Initialize_BaseSettings()
        {
            this.init_console();

            Globals.DeviceManager = graphics;
            Vocab.lang = Preferences.active_language_string;
            Activated += new EventHandler<EventArgs>(Game1_Activated);
            Deactivated += new EventHandler<EventArgs>(Game1_Deactivated);
            Exiting += new EventHandler<EventArgs>(Game1_Exiting);
            Game1_Activated(null, null);
            this.baseSettingsInitialized = true;
        }

        void Game1_Exiting(object sender, EventArgs e)
        {
            ShutDownDetect.Exiting();
        }

        #endregion Game methods

        public static bool licenseErrorShown = false;
        /// <summary>
        /// Only raises flags; DoActivate runs later from update_activate, on the loop thread,
        /// between frames.
        /// </summary>
        void Game1_Activated(object sender, EventArgs e)
        {
            activation_requested = true;
            special_update_operation_requested = true;
        }

        void Game1_Deactivated(object sender, EventArgs e)
        {
            deactivation_requested = true;
            special_update_operation_requested = true;
        }

        /// <summary>
        /// Resumes platform, file and sound services. It does not unlock the game; that happens
        /// when resume_timer runs out in update_locked. If game_options is null it returns early
        /// and skips the input pause and the sound resume.
        /// </summary>
        private void DoActivate()
        {
            MyDebug.WriteLine("Activated");
            ApplicationUtilities.onResumed();

            FileTools.OnGameActivated();

            Insights.GameActivated();

            if (Globals.game_options == null)
            {
                activation_requested = false;
                return;
            }
            InputHelper.Sleep(10);
            if (Globals.Sound != null)
            {
                Globals.Sound.OnGameActivated();
            }
            activation_requested = false;
        }

        /// <summary>
        /// Pauses the current map or battle scene, locks the game, stops both loop phases and sets
        /// resume_timer to 30, so about 30 locked updates pass before lockgame_elapsed resumes. Any
        /// exception is logged, and the request flag is cleared either way.
        /// </summary>
        public void DoDeactivate()
        {
            try
            {
                MyDebug.WriteLine("Deactivated");
                FileTools.OnGameDeactivated();

                Insights.GameDeactivated();
                var currentScene_map = Globals.scene as Scene_Map;
                var currentScene_battle = Globals.scene as Scene_Battle;
                if (currentScene_map != null)
                {
                    currentScene_map.paused = true;
                }
                else if (currentScene_battle != null)
                {
                    currentScene_battle.paused = true;
                }
                ApplicationUtilities.LockGame = true;
                doDraw = false;
                doUpdate = false;
                ResumingTexture = null;
                resume_timer = 30;

                if (Globals.Sound != null)
                {
                    Globals.Sound.OnGameDeActivated();
                }
            }
            catch (Exception e) { MyDebug.WriteLine(e); }
            deactivation_requested = false;
        }

        /// <summary>
        /// Rebuilds graphics state after a lock. If Globals is already initialized it recreates the
        /// sprite batch and reinitializes only when the render target was disposed or lost.
        /// Otherwise it runs the first full initialization and resumes the achievement provider. It
        /// then reloads fonts, unlocks, and sets doUpdate so that the same update_internal call
        /// runs an update pass.
        /// </summary>
        private void lockgame_elapsed()
        {
            if (graphicsdevice_resetting)
            {
                throw new InvalidOperationException("Game tried to initialize while the GraphicsDevice was still resetting. Check that upon resetting the GraphicsDevice.Textures are null.");
            }
            if (Globals.initialized)
            {
                spriteBatch = new MySpriteBatch(GraphicsDevice);
                Globals.SpriteBatch = (MySpriteBatch)spriteBatch;
                Globals.reset_resize();
                if (Globals.BufferToTarget != null && (Globals.BufferToTarget.IsDisposed || Globals.BufferToTarget.IsContentLost))
                {
                    Globals.Initialize(false);
                }
            }
            else
            {
                Globals.Initialize(false);
                if (Globals.AchiProvider != null)
                {
                    Globals.AchiProvider.Resume();
                }
            }
            if (Globals.Sound != null)
            { Globals.Sound.CheckResume(); }
            // Only in this case are cached resources and the black texture recreated.
            if (AndroidContextLost)
            {
                Cache.OnGameResumed();
                Globals.CreateBlack();
                AndroidContextLost = false;
            }
            Globals.LoadFont(true);
            ApplicationUtilities.LockGame = false;
            if (Globals.Sound != null)
            {
                Globals.Sound.OnGameActivated();
            }
            doUpdate = true;
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();

            this.HBGameServices = createGameServices();
            Globals.LoadContentSoft(-1, HBGameServices);

            if (this.ReadyToLoadBaseContent)
            {
                this.LoadBaseContent();
            }
        }

        /// <summary>
        /// Stage 0 content load; setting the flag lets update_locked move on to the resume
        /// countdown.
        /// </summary>
        private void LoadBaseContent()
        {
            Globals.LoadContentSoft(0, HBGameServices);

            this.baseContentLoaded = true;
        }

        /// <summary>
        /// Creates the first sprite batch, which lockgame_elapsed replaces with a new one whenever
        /// the game resumes.
        /// </summary>
        private GameServices createGameServices()
        {
            spriteBatch = new MySpriteBatch(this.GraphicsDevice);

            GameServices result = new GameServices 
            {
                contentManager = this.Content,
                graphics = this.graphics,
                GraphicsDevice = this.GraphicsDevice,
                spriteBatch = this.spriteBatch
            };
            return result;
        }
        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            if (special_update_operation_requested) update_activate();

            try
            {
                base.Update(gameTime);
                update_internal(gameTime);
            }
            catch (Exception e)
            {
                Insights.LogUnhandledException(e);
                throw new DorrirelLoggedException(e);
            }
            if (special_update_operation_requested) update_activate();
        }

        /// <summary>
        /// Clears the shared flag before acting. If activation and deactivation are both pending,
        /// deactivation runs second, so the game ends up locked.
        /// </summary>
        private void update_activate()
        {
            special_update_operation_requested = false;
            if (activation_requested) DoActivate();
            if (deactivation_requested) DoDeactivate();
            if (clientSizeChangedSignalled) DoChangeSize();
        }

        /// <summary>
        /// Does nothing while the window is inactive and screen dimming is enabled. Otherwise it
        /// runs the locked path, then at most one update pass if the handshake allows, then drains
        /// the thread queue.
        /// </summary>
        internal void update_internal(GameTime gameTime)
        {
            if (!IsActive &&
                ApplicationUtilities.ScreenDimEnabled) return;
            if (ApplicationUtilities.LockGame)
            {
                update_locked();
            }
            if (doUpdate)
            {
                Globals.ElapsedGameTime = gameTime.ElapsedGameTime;
                Globals.TotalGameTime = gameTime.TotalGameTime;

                updateCallFullscreen();

                // updatePerFrame can run the game logic several times per drawn frame; input
                // updates only while the window is active.
                for (int i = 0; i < updatePerFrame; ++i)
                {
                    Globals.Update();
                    if (Globals.Sound != null)
                        Globals.Sound.update((float)Globals.ElapsedGameTime.TotalSeconds);
                    if (Globals.Input != null && this.IsActive)
                    {
                        Globals.Input.Update();
                    }
                }
                doUpdate = false;
                doDraw = true;
            }
            Bench_PerformanceTools.Update();

            // If any action is queued by game threads, execute them.
            while(true){
                // The action is taken out under the lock but invoked outside it, so an action can
                // queue another one without deadlock; that one runs in this same loop.
                Action next;
                lock (uiThreadActions)
                {
                    if (uiThreadActions.Count == 0) break;
                    next = uiThreadActions.Dequeue();
                }
                next.Invoke();
            }
        }

        /// <summary>
        /// Each pending stage either runs or makes the method return early, so startup advances at
        /// most as far as readiness allows in each frame. Only after all stages are done does the
        /// resume countdown run.
        /// </summary>
        private void update_locked()
        {
            framen--;
            if (restartRequested)
            {
                if (FileTools.Saves.Initialized)
                {
                    Preferences.Load();
                    InputHelper.set_touchMode(Preferences.instance.touchMode);
                    ApplicationUtilities.restart_game(true);
                    restartRequested = false;
                }
                else
                    return;
            }
            if (!gameInstanceInitialized)
            {
                if (this.ReadyToInitializeGameInstance)
                {
                    this.InitializeGameInstance();
                }
                else return;
            }
            
            if (!baseSettingsInitialized)
            {
                if (this.ReadyToInitializeBaseSettings)
                {
                    this.Initialize_BaseSettings();
                } else return;
            }

            if (!baseContentLoaded)
            {
                if (this.ReadyToLoadBaseContent)
                {
                    this.LoadBaseContent();
                }
                else return;
            }

            // After the first frame, a license check that is still in progress freezes both the
            // countdown and the resume.
            if (!first_frame && (Game.Activity as Activity1).isCheckingLicense)
            {
                return;
            }
            if (resume_timer > 0)
            {
                resume_timer--;
            }
            else if (!graphicsdevice_resetting)
            {
                lockgame_elapsed();
            }
            // The first time Globals is initialized, this creates the ad and achievement
            // providers, pushes the pre-loading scene and resets the frame counter.
            if (first_frame && Globals.initialized)
            {
                first_frame = false;
                doUpdate = true;
                Globals.AdProvider = new AdProvider();
                Globals.AchiProvider = new AchievementProvider(this);

                Globals.scene_stack_push(new Scene_Pre_Loading());

                framen = 0;
                return;
            }
        }

        private void updateCallFullscreen(){
        }

        /// <summary>
        /// Clears to black and draws the logo with its origin at its own center, so it sits
        /// centered on the back buffer. The text "Loading... (n)" shows n = -framen; for example,
        /// after 12 locked frames framen is -12 and it reads "Loading... (12)". The text is
        /// centered horizontally, two text heights above the bottom. Errors are ignored so that the
        /// locked screen never stops the loop.
        /// </summary>
        private void Draw_Locked()
        {
            try
            {
                GraphicsDevice.Clear(Color.Black);
                ResumingTexture = ResumingTexture ?? Cache.Content.Load<Texture2D>("Graphics/System/Title/dorrirel_logo");
                if (ResumingTexture != null && !ResumingTexture.IsDisposed && !GraphicsDevice.IsContentLost)
                {
                    Globals.SpriteBatchBegin("Game1.draw_locked", DrawContext.Null, SpriteSortMode.Immediate);
                    Globals.SpriteBatch.Draw(ResumingTexture,
                        new Vector2(GraphicsDevice.PresentationParameters.BackBufferWidth / 2, GraphicsDevice.PresentationParameters.BackBufferHeight / 2),
                        null, new Color(255, 255, 255, 255), 0f,
                        new Vector2(ResumingTexture.Width / 2, ResumingTexture.Height / 2),
                        1f, SpriteEffects.None, 0.5f);
                    if (Globals.Fonts != null && Globals.Fonts.Count > 0 && Globals.Fonts[0] != null)
                    {
                        string loadingText = string.Format("Loading... ({0})", -framen);
                        Vector2 textSize = Globals.Fonts[0].MeasureString(loadingText);
                        PresentationParameters pp = GraphicsDevice.PresentationParameters;
                        Globals.SpriteBatch.DrawString(Globals.Fonts[0], loadingText, new Vector2((pp.BackBufferWidth - textSize.X) / 2f, pp.BackBufferHeight - 2f * textSize.Y), Color.White);
                    }
                    Globals.SpriteBatch.End();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            if (special_update_operation_requested) update_activate();
            try
            {
                draw_internal(gameTime);
                base.Draw(gameTime);
            }
            catch (Exception e)
            {
                Insights.LogUnhandledException(e);
                throw new DorrirelLoggedException(e);
            }
            if (special_update_operation_requested) update_activate();
        }

        /// <summary>
        /// Skips drawing only when the game is inactive, fullscreen and screen dimming is enabled.
        /// While locked it shows the loading screen. Otherwise it draws only after an update pass,
        /// then sets doUpdate so the next Update may run.
        /// </summary>
        void draw_internal(GameTime gameTime)
        {
            if (!IsActive && graphics.IsFullScreen &&
                ApplicationUtilities.ScreenDimEnabled) return;

            if (ApplicationUtilities.LockGame)
            {
                Draw_Locked();
                return;
            }

            if (doDraw)
            {
                DoDraw();
                DrawTextOverlays();
                doDraw = false;
                doUpdate = true;
                // The input overlay is drawn in its own batch in screen context, after the game
                // and text overlays, so it sits on top.
                Globals.SpriteBatchBegin("Game1.draw_internal", DrawContext.Screen, SpriteSortMode.Deferred);
                Globals.Input.Draw();
                Globals.SpriteBatch.End();
                Bench_PerformanceTools.Draw();
            }
        }

        /// <summary>
        /// While input help is showing, game drawing is replaced by a black clear, and the render
        /// target is set back to the back buffer.
        /// </summary>
        private static void DrawGame()
        {
            if (!Globals.Input.showingHelp)
            {
                Globals.Draw();
            }
            else
            {
                Globals.Device.Clear(Color.Black);
                Globals.Graphics.SetRenderTarget(null);
            }
        }
        
        private void DoDraw()
        {
            DrawGame();
        }

        /// <summary>
        /// Runs the action at once on the loop thread; from any other thread it is queued until the
        /// next update_internal drains the queue.
        /// </summary>
        public static void RunOnUIThread(Action action)
        {
            if (isNotUiThread())
            {
                lock (uiThreadActions) uiThreadActions.Enqueue(action);
                return;
            }
            action.Invoke();
        }

        public static bool isNotUiThread()
        {
            return Thread.CurrentThread.ManagedThreadId != mainThreadId;
        }

        private void DrawTextOverlays()
        {
        }

        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            base.OnExiting(sender, args);
        }
        /// <summary>
        /// Teardown runs in three steps: sound is stopped and a pending draw gets up to 20 short
        /// sleeps; then the sprite batch and the static subsystems are destroyed; then content is
        /// unloaded and the base game disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            DisposePt1();
            DisposePt2();
            DisposePt3(disposing);
        }

        private void DisposePt1()
        {
            if (Globals.Sound != null)
            {
                Globals.Sound.OnGameDeActivated();
                Globals.Sound.dispose();
            }
            for (int i = 0; doDraw && i < 20; i++)
            {
                TaskSupport.Sleep(1);
            }
        }

        private void DisposePt2()
        {
            if (spriteBatch != null){
                spriteBatch.Dispose();
            }
            Globals.destroy();
            Preferences.Destroy();
            TileMap2D.destroy();
            ProjectOne.Window.destroy();
            LightMapGenerator.destroy();
            Scene_Base.destroy();
            Cache.destroy();
            LoadSaveUtilities.destroy();
            FileTools.destroy();
        }

        /// <summary>
        /// When Content exists, base disposal and content disposal run inside a try whose errors
        /// are discarded, after Content.Unload.
        /// </summary>
        private void DisposePt3(bool disposing)
        {
            if (Content != null)
            {
                Content.Unload();
                try
                {
                    base.Dispose(disposing);
                    if (Content != null) Content.Dispose();
                }
                catch
                {
                }
            }
            else
                base.Dispose(disposing);
        }
        private void init_console()
        {
        }
        /// <summary>
        /// Chooses tile limits by display aspect ratio, then caps the back buffer. Below 1.6 it
        /// uses 17 by 13 tiles and caps at 768 by 480; for example, 1024 by 768 gives 768 by 480.
        /// At wider ratios the width cap is (tile width + aspect) * 32 and the height cap is (tile
        /// height + 1) * 32. For example, 2560 by 1080 (aspect about 2.37) uses 25 by 14 tiles and
        /// gives 875 by 480.
        /// </summary>
        internal void SetFullScreenRes()
        {
            if (graphics.GraphicsDevice.DisplayMode.AspectRatio < 1.6f)
            {
                Globals.tile_width_limit = 17;
                Globals.tile_height_limit = 13;
            }
            else if (graphics.GraphicsDevice.DisplayMode.AspectRatio < 1.7777778f)
            {
                Globals.tile_width_limit = 24;
                Globals.tile_height_limit = 15;
            }
            else
            {
                Globals.tile_width_limit = 25;
                Globals.tile_height_limit = 14;
            }

            if (graphics.GraphicsDevice.DisplayMode.AspectRatio < 1.6f)
            {
                if (graphics.GraphicsDevice.DisplayMode.Width > 768)
                {
                    graphics.PreferredBackBufferWidth = 768;
                }
                else
                {
                    graphics.PreferredBackBufferWidth = graphics.GraphicsDevice.DisplayMode.Width;
                }
                if (graphics.GraphicsDevice.DisplayMode.Height > 480)
                {
                    graphics.PreferredBackBufferHeight = 480;
                }
                else
                {
                    graphics.PreferredBackBufferHeight = graphics.GraphicsDevice.DisplayMode.Height;
                }
            }
            else
            {
                if (graphics.GraphicsDevice.DisplayMode.Width > (Globals.tile_width_limit + graphics.GraphicsDevice.DisplayMode.AspectRatio) * 32)
                {
                    graphics.PreferredBackBufferWidth = (int)((Globals.tile_width_limit + graphics.GraphicsDevice.DisplayMode.AspectRatio) * 32);
                }
                else
                {
                    graphics.PreferredBackBufferWidth = graphics.GraphicsDevice.DisplayMode.Width;
                }
                if (graphics.GraphicsDevice.DisplayMode.Height > (Globals.tile_height_limit + 1) * 32)
                {
                    graphics.PreferredBackBufferHeight = (Globals.tile_height_limit + 1) * 32;
                }
                else
                {
                    graphics.PreferredBackBufferHeight = graphics.GraphicsDevice.DisplayMode.Height;
                }
            }
        }
        /// <summary>
        /// Only raises flags; DoChangeSize runs later from update_activate.
        /// </summary>
        private void Window_ClientSizeChanged(object sender, EventArgs e)
        {
            clientSizeChangedSignalled = true;
            special_update_operation_requested = true;
        }
        /// <summary>
        /// When set, DoChangeSize drops resize notifications without changing anything.
        /// </summary>
        internal static bool IgnoreResizes = false;
        private bool clientSizeChangedSignalled;

        /// <summary>
        /// Does nothing when the back buffer already matches the window. Otherwise it clamps the
        /// size to at least 544 by 416 (a 400 by 300 window gives 544 by 416), applies it, stores
        /// it in preferences without saving, and locks the game for 30 frames.
        /// </summary>
        private void DoChangeSize()
        {
            clientSizeChangedSignalled = false;
            if (IgnoreResizes) return;
            if (graphics.PreferredBackBufferWidth == Window.ClientBounds.Width &&
                graphics.PreferredBackBufferHeight == Window.ClientBounds.Height) return;

            graphics.PreferredBackBufferWidth = Math.Max(Window.ClientBounds.Width, minsizex);
            graphics.PreferredBackBufferHeight = Math.Max(Window.ClientBounds.Height, minsizey);

            graphics.ApplyChanges();
            Preferences.instance.resX = Math.Max(Window.ClientBounds.Width, minsizex);
            Preferences.instance.resY = Math.Max(Window.ClientBounds.Height, minsizey);
            ApplicationUtilities.LockGame = true; resume_timer = 30;
            doDraw = false;
            doUpdate = false;
        }
        /// <summary>
        /// Switching to fullscreen takes the display mode size, saves preferences and locks the
        /// game for 30 frames. Switching back applies twice: first it leaves fullscreen, then it
        /// sets a 768 by 448 window, without locking and without saving.
        /// </summary>
        internal void toggleFullscreen()
        {
            Preferences.instance.fullscreen = !graphics.IsFullScreen;
            if (Preferences.instance.fullscreen)
            {
                graphics.PreferredBackBufferWidth = graphics.GraphicsDevice.DisplayMode.Width;
                graphics.PreferredBackBufferHeight = graphics.GraphicsDevice.DisplayMode.Height;
                graphics.IsFullScreen = true;
                graphics.ApplyChanges();

                Preferences.Save();
                ApplicationUtilities.LockGame = true; resume_timer = 30;
                doDraw = false;
                doUpdate = false;
            }
            else
            {
                graphics.IsFullScreen = false;
                graphics.ApplyChanges();
                graphics.PreferredBackBufferWidth = 768;
                graphics.PreferredBackBufferHeight = 448;
                graphics.ApplyChanges();
            }
        }
        /// <summary>
        /// Moves to the next index, wrapping modulo the count of Preferences.resolutions; with a
        /// count of 10, index 9 goes back to 0. The new size is then applied and Globals is
        /// reinitialized.
        /// </summary>
        internal void changeRes()
        {
            resolution = (_resolution + 1) % Preferences.resolutions.Count;
            graphics.PreferMultiSampling = true;
            graphics.ApplyChanges();

            Globals.Initialize(false);
        }

        /// <summary>
        /// The setter maps indices 0 to 9 to preferred back buffer sizes; any other value only
        /// stores the index. The sizes take effect only on the next ApplyChanges, which changeRes
        /// performs.
        /// </summary>
        internal int resolution
        {
            get { return _resolution; }
            set
            {
                _resolution = value;

                MyDebug.WriteLine(string.Format("-- Resolution changed to {0}", _resolution));

                switch (_resolution)
                {
                    case 0:
                        graphics.PreferredBackBufferWidth = 800;
                        graphics.PreferredBackBufferHeight = 480;
                        break;
                    case 1:
                        graphics.PreferredBackBufferWidth = 768;
                        graphics.PreferredBackBufferHeight = 480;
                        break;
                    case 2:
                        graphics.PreferredBackBufferWidth = 1066;
                        graphics.PreferredBackBufferHeight = 600;
                        break;
                    case 3:
                        graphics.PreferredBackBufferWidth = 1920;
                        graphics.PreferredBackBufferHeight = 1080;
                        break;
                    case 4:
                        graphics.PreferredBackBufferWidth = 544;
                        graphics.PreferredBackBufferHeight = 416;
                        break;
                    case 5:
                        graphics.PreferredBackBufferWidth = 1378;
                        graphics.PreferredBackBufferHeight = 720;
                        break;
                    case 6:
                        graphics.PreferredBackBufferWidth = 640;
                        graphics.PreferredBackBufferHeight = 480;
                        break;
                    case 7:
                        graphics.PreferredBackBufferWidth = 848;
                        graphics.PreferredBackBufferHeight = 480;
                        break;
                    case 8:
                        graphics.PreferredBackBufferWidth = 800;
                        graphics.PreferredBackBufferHeight = 480;
                        break;
                    case 9:
                        graphics.PreferredBackBufferHeight = 416;
                        graphics.PreferredBackBufferWidth = 672;
                        break;
                }
            }
        }
    }
}
