/*
 * Abstract base for game scenes. It builds and runs a pause menu from parallel lists of labels,
 * actions and enabled flags. It slides registered windows on and off screen while fading the
 * scene's backdrop tint. It draws a captured screenshot behind menu scenes and moves between
 * scenes through the global scene stack. Subclasses call start() to begin the slide-in and
 * Update() every frame, which steps the transition and then drives the pause menu or discards it.
 * They call terminate() when leaving, which disposes every window in all_windows except the pause
 * menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using RPG;

namespace ProjectOne
{
	abstract class Scene_Base
	{
		/// <summary>
		/// Declared but never read in this class.
		/// </summary>
		private bool allow_save_anywhere = true;
		/// <summary>
		/// Every window the scene slides during transitions and draws in DrawWindows; null entries
		/// are pruned at draw time.
		/// </summary>
		internal List<Window> all_windows = new List<Window>();

		public bool can_pause;
		internal Window_Action window_pausemenu;
        protected bool _paused;

        public Color backColor = Color.White;

        /// <summary>
        /// Shared by all scenes; destroy() releases it and sets it to null.
        /// </summary>
        public static Texture2D pauseMenuOverlay;
        protected static Rectangle overlayRect;
		public Scene_Base()
		{
			// Sizes the overlay rectangle to the existing background snapshot, if one has been
			// taken; createPauseMenu later resizes it to the viewport.
			if(Globals.screenTex != null)
			{
				overlayRect = new Rectangle(0, 0,Globals.screenTex.Width,Globals.screenTex.Height);
			}
			if (window_pausemenu != null)
			{
				all_windows.Add(window_pausemenu);
			}

            // Announces the newly built scene through Globals.new_scene as soon as it is
            // constructed.
            Globals.new_scene = this;
		}
		public void Initialize()
		{

		}

        /// <summary>
        /// Static cleanup of resources shared by every scene: the startup-scene resources and the
        /// pause overlay texture.
        /// </summary>
        public static void destroy()
        {
            Scene_StartupBase.destroy();
            MC.Dispose(pauseMenuOverlay);
            pauseMenuOverlay = null;
        }

        /// <summary>
        /// Zeroes each battler's pending hp and mp change; an empty list does nothing.
        /// </summary>
        protected static void restore_gauges(List<Game_Battler> members)
        {
			foreach (var battler in members)
			{
				battler.hp_change = 0;
				battler.mp_change = 0;
			}
        }

        /// <summary>
        /// Setting the flag shows or hides the pause menu right away, so each assignment has side
        /// effects, not only the stored value.
        /// </summary>
        public bool paused
        {
            get => _paused;
			set
			{
                _paused = value;
				if (_paused)
				{
                    showPauseMenu();
				}
				else
				{
                    hidePauseMenu();
				}
			}
		}
        protected virtual bool savegame_enabled => false;

        /// <summary>
        /// Lazily builds the menu and adds it to all_windows at most once. It starts the menu fully
        /// closed (openness 0) so open() can animate it, and pauses both music channels. Indices 1
        /// and 2 are the save and options entries, which depend on the order used in
        /// add_D1_pause_menu_options.
        /// </summary>
        protected virtual void showPauseMenu()
        {
            Globals.Input.HelpIconOpacity = 255;
			if (window_pausemenu == null)
			{
                createPauseMenu();
			}
            if (!all_windows.Contains(window_pausemenu))
            {
                all_windows.Add(window_pausemenu);
            }

			window_pausemenu.z = 195;
            window_pausemenu.openness = 0;
            open_command_window();
			window_pausemenu.center();
			window_pausemenu.enabledChoices[1] = savegame_enabled;
			window_pausemenu.enabledChoices[2] = savegame_enabled;
            window_pausemenu.visible = true;
            window_pausemenu.active = true;
            BGM.Pause();
            BGS.Pause();
        }

        public void returnToBackGroundScene(bool bloomEnabled)
        {
            Globals.scene_stack_pop_last();
        }

        /// <summary>
        /// Creates the menu even when hiding, so the visible and active flags always have a window
        /// to be set on.
        /// </summary>
        protected virtual void hidePauseMenu()
		{
			if (window_pausemenu == null)
			{
				createPauseMenu();
			}
            window_pausemenu.visible = false;
            window_pausemenu.active = false;
            BGM.Unpause();
            BGS.Unpause();
        }

        [Obsolete]
        public static void invalidatePauseMenu()
        {
            
        }
        /// <summary>
        /// Static positions of the entries that updatePauseMenu relabels every frame; -1 means the
        /// entry has not been added. They are shared by all scenes because the fields are static.
        /// </summary>
        static int login_achi_menuIndex = -1;
        static int sync_achi_menuIndex = -1;
        static int show_achi_menuIndex = -1;

        /// <summary>
        /// Entry 0 is always Resume, and the remaining entries follow in the order
        /// add_D1_pause_menu_options appends them. The overlay texture is filled with a single
        /// premultiplied black colour of alpha 164, and overlayRect is reset to the current
        /// viewport size.
        /// </summary>
        private void createPauseMenu()
        {
            var commands = new List<string>();
            var actions = new List<Action>();
            var enabled = new List<bool>();
            commands.Add(Vocab.resume);
			actions.Add(() =>
			{
				Globals.scene.paused = false;
			});
			enabled.Add(true);
			add_D1_pause_menu_options(ref commands, ref actions, ref enabled);

			window_pausemenu = new Window_Action(256, commands.ToArray(), actions.ToArray(), 1, commands.Count, 24);
			window_pausemenu.padding = 1;
            pauseMenuOverlay.SetData(new Color[] { Color.Black.preMultiplied(164) });
            overlayRect = new Rectangle(0, 0, Globals.Device.Viewport.Bounds.Width, Globals.Device.Viewport.Bounds.Height);
        }

        /// <summary>
        /// Appends Save, Options and To Title, then the optional login, sync and show-achievements
        /// entries, then a developer reset. Each command string has an action and an enabled flag
        /// at the same index. Each action that leaves the menu hides it first.
        /// </summary>
        private void add_D1_pause_menu_options(ref List<string> commands, ref List<Action> actions, ref List<bool> enabled)
        {
			commands.Add(Vocab.save_game);
			actions.Add(() =>
			{
				hidePauseMenu();
				call_save_scene();
			});
			enabled.Add(savegame_enabled);

			commands.Add(Vocab.options);
			actions.Add(() =>
			{
				hidePauseMenu();
				call_scene(new Scene_Options(false));
			});
			enabled.Add(savegame_enabled);
			commands.Add(Vocab.to_title);
			actions.Add(() =>
			{
				hidePauseMenu();
				command_to_title();
			});
			enabled.Add(true);




			// Inside this block CanDisconnect is already true, so the label shows logout exactly
			// when the provider is connected.
			if (Globals.AchiProvider.CanDisconnect)
			{
                login_achi_menuIndex = commands.Count;
                commands.Add(string.Format(Globals.AchiProvider.Connected && Globals.AchiProvider.CanDisconnect ? Vocab.logout_format : Vocab.login_format, Vocab.game_service));
				actions.Add(() =>
				{
					Globals.AchiProvider.loginLogout();
					hidePauseMenu();
				});
				enabled.Add(Globals.AchiProvider.Connected ? Globals.AchiProvider.CanDisconnect : true);
			}

            sync_achi_menuIndex = commands.Count;
            commands.Add(Vocab.sync_achievements);
			actions.Add(() =>
			{
                Globals.AchiProvider.syncronize();
			});
			enabled.Add(!Globals.AchiProvider.syncronizing);

			if (Globals.AchiProvider.can_show_achievements)
			{
                show_achi_menuIndex = commands.Count;
                commands.Add(Vocab.show_achievements);
				actions.Add(() =>
				{
					hidePauseMenu();
					Globals.AchiProvider.show_achievements();
				});
				enabled.Add(!Globals.AchiProvider.syncronizing);
			}

			if (Constants.developer_mode_enabled)
			{
				commands.Add("[Reset achi]");
				actions.Add(() =>
				{
					hidePauseMenu();
					Globals.AchiProvider.reset_achievements();
				});
				enabled.Add(true);
			}
		}

		void call_save_scene()
		{
            call_scene(new Scene_File(true, FromScene.Pause));
        }
		/// <summary>
		/// When saving is not possible, the scene snapshots the screen and pushes an end scene on
		/// top; otherwise it goes straight to the title.
		/// </summary>
		void goToTitle()
		{
			if (!Scene_File.can_save)
			{
                snapshot_for_background();
                Globals.scene_stack_push(new Scene_End());
			}
			else
			{
				hidePauseMenu();
                command_to_title();
			}
		}
		/// <summary>
		/// The decision sound plays once, and then menu_beep is cleared. The current screen is
		/// snapshotted before the push so the new scene can draw it as a backdrop. The scene in
		/// Globals.scene then gets startA 0, so its fade lerps from 0 up to targetA.
		/// </summary>
		public void call_scene(Scene_Base scene)
		{
            if (Globals.game_temp.menu_beep)
            {
                Globals.Sound.play_decision();
                Globals.game_temp.menu_beep = false;
            }

            Globals.game_temp.next_scene = null;
            snapshot_for_background();
            Globals.scene_stack_push(scene);
            Globals.scene.startA = 0;
        }
        /// <summary>
        /// Runs each frame while the menu is visible and relabels the dynamic entries. The sync
        /// entry shows progress as current_sync_id over the achievement count while syncing, and is
        /// enabled only when connected and idle. Back unpauses through the paused setter, which
        /// hides the menu.
        /// </summary>
        protected void updatePauseMenu()
        {
            if (login_achi_menuIndex >= 0)
            {
				if (Globals.AchiProvider.Connected)
				{
                    window_pausemenu.commands[login_achi_menuIndex] = string.Format(Vocab.logout_format, Vocab.game_service);
				}
				else
				{
					window_pausemenu.commands[login_achi_menuIndex] = string.Format(Vocab.login_format, Vocab.game_service);
				}
				window_pausemenu.enabledChoices[login_achi_menuIndex] = Globals.AchiProvider.Connected ? Globals.AchiProvider.CanDisconnect : true;
            }
			if (sync_achi_menuIndex >= 0)
			{
				if (!Globals.AchiProvider.syncronizing)
				{
					window_pausemenu.commands[sync_achi_menuIndex] = Vocab.sync_achievements;
				}
				else
				{
					window_pausemenu.commands[sync_achi_menuIndex] = string.Format(Vocab.sync_status_format, Globals.AchiProvider.current_sync_id, Globals.game_achieves.Count);
				}
				window_pausemenu.enabledChoices[sync_achi_menuIndex] = Globals.AchiProvider.Connected && !Globals.AchiProvider.syncronizing;

			}
			if (show_achi_menuIndex >= 0)
			{
				window_pausemenu.enabledChoices[show_achi_menuIndex] = Globals.AchiProvider.Connected;
			}
			window_pausemenu.Update();
            if(Globals.Input.click(Command.BACK))
            {
                paused = false;
            }
        }
        private Dictionary<Window, Point> windowToTargetOut = new Dictionary<Window, Point>();
        /// <summary>
        /// Sets each window on its off-screen start point and aims it at its resting point. A
        /// targetIn.X of -1 means "not yet recorded", so the first call records the current
        /// position. Windows without a directional behaviour are skipped and stay where they are.
        /// Dictionary.Add throws if the same window appears twice in all_windows.
        /// </summary>
        public void StartTransitionIn()
        {
            windowToTargetOut.Clear();
            foreach (var window in all_windows)
            {
                if (window.targetIn.X == -1)
                {
                    window.targetIn = window.topLeftPoint;
                }
                switch (window.transitionBehav)
                {
                    case TransitionBehaviour.left:
                        windowToTargetOut.Add(window, new Point(-window.rectangle.Width, window.targetIn.Y));
                        break;
                    case TransitionBehaviour.top:
						windowToTargetOut.Add(window, new Point(window.targetIn.X, -window.rectangle.Height));
                        break;
                    case TransitionBehaviour.right:
                        // The right and bottom exits use fixed coordinates of x 544 and y 416, not
                        // sizes taken from the device.
                        windowToTargetOut.Add(window, new Point(544, window.targetIn.Y));
                        break;
                    case TransitionBehaviour.bottom:
						windowToTargetOut.Add(window, new Point(window.targetIn.X, 416));
						break;
                    case TransitionBehaviour.topleft:
						windowToTargetOut.Add(window, new Point(-window.rectangle.Width, -window.rectangle.Height));
						break;
                    case TransitionBehaviour.topright:
						windowToTargetOut.Add(window, new Point(544, -window.rectangle.Height));
						break;
                    case TransitionBehaviour.bottomleft:
						windowToTargetOut.Add(window, new Point(-window.rectangle.Width, 416));
						break;
                    case TransitionBehaviour.bottomright:
                        windowToTargetOut.Add(window, new Point(544, 416));
						break;
					default: continue;
				}
				window.topLeftPoint = windowToTargetOut[window];
				window.target = window.targetIn;

			}
			transitionTimer = 0f;
			transitioningIn = true;
			// Takes the first step at once, so the opening frame already shows the transition
			// moving.
			UpdateTransitions();
        }
        /// <summary>
        /// Sends only the windows recorded by StartTransitionIn back to their off-screen points; a
        /// window added after that call does not move.
        /// </summary>
        protected void StartTransitionOut()
        {
            foreach (var window in all_windows)
            {
                Point point;
                if(windowToTargetOut.TryGetValue(window, out point))
                {
                    window.target = point;
                }
            }
            transitioningOut = true;
            transitionTimer = 0f;

        }

        /// <summary>
        /// Fraction of the transition added per update, so a full transition takes 15 updates.
        /// </summary>
        public float transitionDelta = 1f / 15f;

        protected bool transitioningIn;
        protected bool transitioningOut;
        float transitionTimer;

        internal int startA = 255;
        internal int targetA = 255;

        
        protected Action onTransitionOutFinished = null;
        /// <summary>
        /// The outgoing transition takes priority and cancels any incoming one. The timer is
        /// clamped to 1, so the equality test for done is exact. Alpha is lerped from startA to
        /// targetA; with startA 0 and targetA 255, the first step gives about 17. When an outgoing
        /// transition ends, onTransitionOutFinished runs once.
        /// </summary>
        protected void UpdateTransitions()
        {
            if (transitioningOut)
            {
                transitioningIn = false;

                transitionTimer += transitionDelta;
                transitionTimer = MathHelper.Min(1.0f, transitionTimer);
                var byteA = (byte)MathHelper.Lerp(startA, targetA, transitionTimer);
                backColor = Color.White.preMultiplied(byteA);
                foreach (var window in all_windows)
                {
                    window.UpdateTransition(transitionTimer);
                }
                var done = transitionTimer == 1.0f;
                transitioningOut = !done;
                if (done)
                {
                    if (onTransitionOutFinished != null)
                    {
                        onTransitionOutFinished();
                    }
                }
            }
            else if (transitioningIn)
            {
                transitionTimer += transitionDelta;
                transitionTimer = MathHelper.Min(1.0f, transitionTimer);
                var byteA = (byte)MathHelper.Lerp(startA, targetA, transitionTimer);
                backColor = Color.White.preMultiplied(byteA);
                foreach (var window in all_windows)
                {
                    window.UpdateTransition(transitionTimer);
                }
                var done = transitionTimer == 1.0f;
                transitioningIn = !done;
            }
        }
        /// <summary>
        /// The timer starts at 0, so this reads true until some transition has reached 1.
        /// </summary>
        public bool transitioning => transitionTimer < 1.0f;

        /// <summary>
        /// Sized from Globals.renderSize when the scene is created.
        /// </summary>
        Rectangle backRect = new Rectangle(0, 0, Globals.renderSize.X, Globals.renderSize.Y);
        /// <summary>
        /// Draws nothing until a snapshot exists; otherwise it stretches the snapshot over the
        /// render area and darkens it in the same batch.
        /// </summary>
        protected virtual void DrawBackTex()
        {
            if (Globals.screenTex == null) { return; }
            Globals.SpriteBatchBegin("Scene_Base.DrawBackTex1", DrawContext.Map, bm: SpriteSortMode.Deferred);
            Globals.SpriteBatch.Draw(Globals.screenTex, backRect, Color.White);
            drawDarkOverlay();
            Globals.SpriteBatch.End();
        }

        /// <summary>
        /// The overlay is tinted by backColor, so its darkness follows the fade alpha set in
        /// UpdateTransitions; it is drawn at layer depth 0.925.
        /// </summary>
        internal void drawDarkOverlay()
        {
			Globals.SpriteBatch.Draw(pauseMenuOverlay, backRect, null, backColor, 0f, Vector2.Zero, SpriteEffects.None, 0.925f);
		}

        void open_command_window()
        {
            window_pausemenu.open();
        }
        void close_command_window()
        {
            window_pausemenu.close();
        }
        /// <summary>
        /// Fades all audio, drops the map data and empties the scene stack before pushing a fresh
        /// title scene and reinitialising globals. Any busy message is cleared, and messages are
        /// hidden so none shows over the title.
        /// </summary>
        public virtual void command_to_title()
        {
            Globals.Sound.play_decision();
            BGM.fade(800);
            BGS.fade(800);
            ME.fade(800);
            Globals.data_map = null;
            Globals.clear_stack();
            Globals.scene_stack_push(new Scene_Title(false, false));
            Globals.Initialize(false);
            if (Globals.game_message.busy)
            {
                Globals.game_message.Clear();
            }

            Globals.game_message.visible = false;
            if (window_pausemenu != null)
            {
                close_command_window();
            }
        }
        public void command_shutdown()
        {
            Globals.Sound.play_decision();
            ApplicationUtilities.ExitGame();
        }
        public virtual void start()
        {
            StartTransitionIn();
        }
        public virtual void perform_transition()
        {
        }
        public virtual void post_start()
        {
        }

        /// <summary>
        /// Transitions advance every frame, even while paused. If paused is true but the menu is
        /// hidden, it is shown and updated once. When not paused, a fully closed menu is disposed,
        /// and the reference is dropped, so the next pause rebuilds it with fresh labels.
        /// </summary>
        public virtual void Update()
        {
            UpdateTransitions();
            if (paused)
            {
                if (!window_pausemenu.visible)
                {
                    showPauseMenu();
                    window_pausemenu.Update();
                }
                else
                {
                    updatePauseMenu();
                }
            }
            else
            {
                if (window_pausemenu != null)
                {
                    if (window_pausemenu == null || window_pausemenu.openness == 0)
                    {
                        window_pausemenu.Dispose();
                    }
                    window_pausemenu = null;
                }
               
            }
            
        }
        /// <summary>
        /// On the generic back input it plays the cancel sound and defers to the subclass's
        /// returnScene.
        /// </summary>
        protected void update_return_scene()
        {
            if (Globals.Input.generic_back())
            {
                Globals.Sound.play_cancel();
                returnScene();
            }
        }

        public virtual void pre_draw()
        {
        }
        public virtual void draw()
        {
        }
        /// <summary>
        /// Menu and shop scenes draw the snapshot backdrop first, only when MenuBack is on, so the
        /// windows appear over it.
        /// </summary>
        public virtual void post_draw()
        {
            if (Constants.MenuBack)
            {
                if (scene_type == Scene_Type.Menu || scene_type == Scene_Type.Shop)
                {
                    DrawBackTex();
                }
            }
            if (Globals.UIEnabled)
            {
                DrawWindows();
            }
        }
        /// <summary>
        /// The first pass removes null entries; stepping i back keeps the next entry from being
        /// skipped. The batch is begun only if at least one window is visible.
        /// </summary>
        protected virtual void DrawWindows()
        {
            var any_visible = false;
            for(var i = 0; i < all_windows.Count; i++)
            {
                if(all_windows[i] == null)
                {
                    all_windows.RemoveAt(i);
                    i--;
                    continue;
                }
                any_visible |= all_windows[i].visible;
            }
            if(all_windows.Count > 0 & any_visible)
            {
                Globals.SpriteBatchBegin("Scene_Base.DrawWindows", DrawContext.Menu, bm: SpriteSortMode.FrontToBack);
                for (var i = 0; i < all_windows.Count; i++)
                {
                    if (all_windows[i].visible)
                    {
                        all_windows[i].Draw();
                    }
                }
                Globals.SpriteBatch.End();
            }
        }
        public virtual void pre_terminate()
        {
        }
        /// <summary>
        /// Iterates over a copy of the list while disposing. The pause menu is left out here,
        /// because Update disposes it.
        /// </summary>
        public virtual void terminate()
        {
            windowToTargetOut.Clear();
            onTransitionOutFinished = null;
            foreach (var window in all_windows.ToArray())
            {
				if (window != window_pausemenu)
				{
					window.Dispose();
				}
            }
            all_windows.Clear();
            terminated = true;

        }
        /// <summary>
        /// Does nothing unless MenuBack is on. It lazily creates a render-sized target that keeps
        /// its contents and asks the current scene to render into it; the base saveScreenTo draws
        /// nothing.
        /// </summary>
        public void snapshot_for_background()
        {
            if (!Constants.MenuBack) { return; }
            if (Globals.screenTex == null) { Globals.screenTex = TextureFactory.MakeRenderTarget(Globals.Device, Globals.renderSize.X, Globals.renderSize.Y, false, SurfaceFormat.Color, DepthFormat.None, 1, RenderTargetUsage.PreserveContents, "SnapshotForBack"); }
            Globals.scene.saveScreenTo((object)Globals.screenTex as RenderTarget2D);
        }

        /// <summary>
        /// Total game seconds plus Globals.timeoffset.
        /// </summary>
        protected float t => (float)Globals.TotalGameTime.TotalSeconds + Globals.timeoffset;

        protected void load_background_content()
        {
        }

        protected virtual void saveScreenTo(RenderTarget2D target)
        {
        }

        protected bool terminated;

        protected Texture2D image;

        internal bool returnToMap;

        abstract protected void returnScene();

        public abstract Scene_Type scene_type { get; }
        public abstract Screen_Type screen_type { get; }

        internal virtual void reset()
        {
        }

        public virtual void go_foreground()
        {
        }

        public void go_background()
        {
        }

        internal void reset_window(Window w)
        {
        }

        /// <summary>
        /// The overlay and the window use separate batches, so the window is drawn after the full
        /// dark layer and sits above it.
        /// </summary>
        protected void DrawOverlayWindow(Window window)
        {
            Globals.SpriteBatchBegin("Scene_Base.DrawOverlayWindow0", DrawContext.Map, bm: SpriteSortMode.Immediate);
            drawDarkOverlay();
            Globals.SpriteBatch.End();

            Globals.SpriteBatchBegin("Scene_Base.DrawOverlayWindow1", DrawContext.Menu, bm: SpriteSortMode.FrontToBack);
            window.Draw();
            Globals.SpriteBatch.End();
            
        }
    }
}
