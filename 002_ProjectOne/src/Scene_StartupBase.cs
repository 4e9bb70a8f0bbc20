/*
 * Shows the startup screen: it fades a logo in, holds it, then shows an animated title layout
 * behind it. All sprites and animation state are static, so the first instance builds them once;
 * later instances reuse them until destroy() clears them. Sprites are scaled to the back buffer
 * from one background image's pixel coordinates. A coroutine drives the logo timing, while Update
 * moves the sprite that bobs, pulses the stelle and starts the animated sprites at random. Every
 * sprite made by the two factory helpers is stored in spriteList, which is the single list
 * updated, drawn and disposed.
 */
using Android.Gms.Ads;
using RPG;
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace ProjectOne
{
	internal class Scene_StartupBase : Scene_Base
	{
		internal Window_Message message_window;

		protected static Sprite dorrirel_logo;
		protected static Sprite background;

		/// <summary>
		/// Guards one-time sprite creation across instances; destroy() clears it so the next
		/// constructor rebuilds everything.
		/// </summary>
		static bool Initialized;

		protected static bool animazione_logo_scomparso;
		protected static bool animazione_caricamento_completato;

		protected static bool one_shot_startup_procedure_completed = false;

		/// <summary>
		/// destroy() resets this to 0; nothing else in this class changes it.
		/// </summary>
		public static int progress_indicator = 0;
		/// <summary>
		/// Shared value that the startup coroutine drives and the set_group*_opacity helpers clamp
		/// to 0..1 and apply.
		/// </summary>
		private static float opacity = 1.0f;
		public static List<Sprite> spriteList = new List<Sprite>();


		private static Sprite_Animated bandana;
		private static Sprite corda;
		private static Sprite dirigibile;
		private static Sprite eroi;
		private static Sprite_Animated falo;
		private static Sprite_Animated collina;
		private static Sprite title;
		private static Sprite_Animated[] pala = new Sprite_Animated[2];
		private static Sprite[][] stelle = new Sprite[3][];
		private static float scale = 0.0f;
		private static float dirigibile_delta_y = 0.0f;
		private static float t = 0.0f;
		private static float[][] stelle_pulsazione_fase = new float[3][];
		private static float[] stelle_pulsazione_periodo = new float[3];
		private static float[] stelle_pulsazione_amp = new float[3];

		/// <summary>
		/// Seeded from the millisecond of the local clock, so only 1000 seeds are possible.
		/// </summary>
		private static Random rangen = new Random(Common.Time.systemClock.Now.LocalDateTime.Millisecond);
		private static Microsoft.Xna.Framework.Point buffersize;
		private static Microsoft.Xna.Framework.Vector2 offset;

		/// <summary>
		/// These are percentages per frame: pala start with 0.5% and bandana with 1% while paused,
		/// as checked in update_animation.
		/// </summary>
		double chance_to_start_pala = 0.5;
		double chance_to_start_bandana = 1.0;

		/// <summary>
		/// Empty, so nothing happens when this is called.
		/// </summary>
		protected override void returnScene()
		{
		}
		public override Screen_Type screen_type => Screen_Type.FullResolution;

		public override Scene_Type scene_type => Scene_Type.Menu;
		public bool PermissionsGranted => RPG.Constants.FileAccessPermitted;

		protected virtual bool canTransitionToNextScene => true;

		/// <summary>
		/// Resets the static state so the next constructor recreates the sprites and restarts the
		/// coroutine. The pala, stelle and other named fields still point at disposed sprites until
		/// CreateSprites runs again.
		/// </summary>
		public static void destroy()
		{
			Initialized = false;
			animazione_logo_scomparso = false;
			animazione_caricamento_completato = false;
			progress_indicator = 0;
			opacity = 1.0f;
			foreach (var sprt in spriteList)
			{
				if (sprt != null)
				{
					sprt.dispose();
				}
			}
			spriteList.Clear();
			if (dorrirel_logo != null)
			{
				dorrirel_logo.dispose();
			}
			dorrirel_logo = null;
			if (background != null)
			{
				background.dispose();
			}
			background = null;

			one_shot_startup_procedure_completed = false;
		}

		/// <summary>
		/// Three groups of positions in background-image pixels. PositionSprites scales and offsets
		/// them to the screen, and each group's length sets how many sprites CreateSprites makes
		/// for it.
		/// </summary>
		private static readonly Microsoft.Xna.Framework.Vector2[][] stelle_pos = new Microsoft.Xna.Framework.Vector2[][]
		{
			new Microsoft.Xna.Framework.Vector2[] {
				/*piccola*/
				new Microsoft.Xna.Framework.Vector2(1883, 396),
				new Microsoft.Xna.Framework.Vector2(1876, 73),
				new Microsoft.Xna.Framework.Vector2(1737, 20),
				new Microsoft.Xna.Framework.Vector2(1670, 159),
				new Microsoft.Xna.Framework.Vector2(1719, 332),
				new Microsoft.Xna.Framework.Vector2(1590, 376),
				new Microsoft.Xna.Framework.Vector2(1578, 119),
				new Microsoft.Xna.Framework.Vector2(1535, 207),
				new Microsoft.Xna.Framework.Vector2(1204, 382),
				new Microsoft.Xna.Framework.Vector2(1223, 319),
				new Microsoft.Xna.Framework.Vector2(1229, 46),
				new Microsoft.Xna.Framework.Vector2(1280, 122),
				new Microsoft.Xna.Framework.Vector2(1219, 150),
				new Microsoft.Xna.Framework.Vector2(1116, 98),
				new Microsoft.Xna.Framework.Vector2(1086, 199),
				new Microsoft.Xna.Framework.Vector2(1063, 330),
				new Microsoft.Xna.Framework.Vector2(954, 287),
				new Microsoft.Xna.Framework.Vector2(946, 147),
				new Microsoft.Xna.Framework.Vector2(824, 134),
				new Microsoft.Xna.Framework.Vector2(753, 200),
				new Microsoft.Xna.Framework.Vector2(820, 335),
				new Microsoft.Xna.Framework.Vector2(739, 356),
				new Microsoft.Xna.Framework.Vector2(547, 267),
				new Microsoft.Xna.Framework.Vector2(843, 57),
				new Microsoft.Xna.Framework.Vector2(690, 22),
				new Microsoft.Xna.Framework.Vector2(590, 57),
				new Microsoft.Xna.Framework.Vector2(117, 31),
				new Microsoft.Xna.Framework.Vector2(97, 128),
				new Microsoft.Xna.Framework.Vector2(446, 200),
				new Microsoft.Xna.Framework.Vector2(298, 112)
			},
			new Microsoft.Xna.Framework.Vector2[] {
				/*media*/
				new Microsoft.Xna.Framework.Vector2(162, 218),
				new Microsoft.Xna.Framework.Vector2(342, 73),
				new Microsoft.Xna.Framework.Vector2(979, 40),
				new Microsoft.Xna.Framework.Vector2(1155, 28),
				new Microsoft.Xna.Framework.Vector2(1648, 354),
				new Microsoft.Xna.Framework.Vector2(1522, 122),
				new Microsoft.Xna.Framework.Vector2(1652, 60),
				new Microsoft.Xna.Framework.Vector2(1476, 265),
				new Microsoft.Xna.Framework.Vector2(1281, 261),
				new Microsoft.Xna.Framework.Vector2(738, 251),
				new Microsoft.Xna.Framework.Vector2(674, 97),
				new Microsoft.Xna.Framework.Vector2(1818, 300),
				new Microsoft.Xna.Framework.Vector2(17, 176)
			},
			new Microsoft.Xna.Framework.Vector2[] {
				/*grande*/
				new Microsoft.Xna.Framework.Vector2(1610, 182),
				new Microsoft.Xna.Framework.Vector2(1160, 238),
				new Microsoft.Xna.Framework.Vector2(1021, 149),
				new Microsoft.Xna.Framework.Vector2(887, 85),
				new Microsoft.Xna.Framework.Vector2(354, 194)
			}
		};

		private static Sprite makeSystemSprite(string path)
		{
			// The flag is set only for this one load and cleared again at once, so other
			// Cache.System calls are unaffected.
			Cache.PrioritizeLocalContent = true;
			var sys_bitmap = Cache.System(path);
			Cache.PrioritizeLocalContent = false;
			var sprite = new Sprite()
			{
				bitmap = sys_bitmap,
				visible = false
			};
			spriteList.Add(sprite);
			return sprite;
		}

		public Scene_StartupBase() : base()
		{
			#region loading / preparing assets
			// Keeps an existing message object and creates one only when none exists yet.
			Globals.game_message = Globals.game_message ?? new Game_Message();
			if (Initialized == false)
			{
				CreateSprites();

				PositionSprites();


				// Sprites are created and positioned before the coroutine starts, because its
				// first step already sets the logo's opacity.
				CoroutineManager.Add(run_startup_animation().GetEnumerator());

				Initialized = true;
			}
			#endregion

		}

		public override void start()
		{

		}

		public override void Update()
		{
			update_animation();
			
			// The message window is created lazily, only when there is text or a visible message,
			// and only once the first font is loaded.
			if (message_window == null && (
				(Globals.game_message.texts != null && Globals.game_message.texts.Count > 0) || Globals.game_message.visible)
			)
			{
				if (Globals.Fonts[0] != null)
				{
					message_window = new Window_Message(false, true);
				}
			}

			if (message_window != null)
			{
				message_window.Update();
			}

			foreach (var sprite in spriteList)
			{
				sprite.update();
			}


			update_operation_progress();
			base.Update();
		}

		/// <summary>
		/// Moving a sprite to the end of spriteList makes it update and draw last.
		/// </summary>
		private void bringForward(Sprite sprite)
		{
			spriteList.Remove(sprite);
			spriteList.Add(sprite);
		}

		protected virtual void UpdateLoadingStatus()
		{

		}


		protected void update_operation_progress()
		{
		}

		protected void set_longoperation_status(float progress)
		{
		}


		public override void draw()
		{
			// Clears to black each frame, so uncovered areas around the scaled background stay
			// black.
			Globals.Device.Clear(Microsoft.Xna.Framework.Color.Black);
			base.draw();

			Globals.SpriteBatchBegin("Scene_StartupBase.draw", DrawContext.Screen, Microsoft.Xna.Framework.Graphics.SpriteSortMode.FrontToBack);
			foreach (Sprite sprite in spriteList)
			{
				sprite.Draw(0);
			}
			Globals.SpriteBatch.End();
		}

		public override void post_draw()
		{
			base.post_draw();
		}

		protected override void DrawBackTex()
		{
		}

		public static void prepareForShowClasses()
		{
		}

		/// <summary>
		/// Recomputes scale, offset and positions from the current back buffer size.
		/// </summary>
		internal override void reset()
		{
			PositionSprites();
			base.reset();
		}

		#region scene setup - animation update
		private void CreateSprites()
		{
			dorrirel_logo = makeSystemSprite("Title/dorrirel_logo");
			dorrirel_logo.visible = true;

			stelle[0] = new Sprite[stelle_pos[0].Length];
			for (int i = 0; i < stelle_pos[0].Length; i++)
			{
				stelle[0][i] = makeSystemSprite("Title/piccola");
			}
			stelle[1] = new Sprite[stelle_pos[1].Length];
			for (int i = 0; i < stelle_pos[1].Length; i++)
			{
				stelle[1][i] = makeSystemSprite("Title/media");
			}
			stelle[2] = new Sprite[stelle_pos[2].Length];
			for (int i = 0; i < stelle_pos[2].Length; i++)
			{
				stelle[2][i] = makeSystemSprite("Title/grande");
			}
			// Gives every sprite in a group a random phase in [0, period), so the pulses are out
			// of step. Each group has its own period (0.6, 1.0, 1.4 s) and amplitude.
			stelle_pulsazione_fase = new float[3][];
			stelle_pulsazione_periodo = new float[] { 0.6f, 1.0f, 1.4f };
			for (int j = 0; j < 3; j++)
			{
				stelle_pulsazione_fase[j] = new float[stelle[j].Length];
				for (int i = 0; i < stelle[j].Length; i++)
				{
					stelle_pulsazione_fase[j][i] = (float)(stelle_pulsazione_periodo[j] * rangen.NextDouble());
				}
			}
			stelle_pulsazione_amp = new float[] { 100.0f, 75.0f, 50.0f };

			// This value is passed as the fps argument of each animated sprite, not as a frame
			// count.
			int falo_frames = 6;
			falo = makeAnimatedSprite("Title/falo", 2, 2, falo_frames);
			falo.looping = true;

			bandana = makeAnimatedSprite("Title/bandana", 2, 2, falo_frames);

			eroi = makeSystemSprite("Title/eroi");

			collina = makeAnimatedSprite("Title/collina", 2, 2, falo_frames);
			collina.looping = true;

			corda = makeSystemSprite("Title/corda");

			pala[0] = makeAnimatedSprite("Title/pala", 2, 2, falo_frames);
			pala[1] = makeAnimatedSprite("Title/pala", 2, 2, falo_frames);

			dirigibile = makeSystemSprite("Title/dirigibile");

			title = makeSystemSprite("Title/title");

			background = makeSystemSprite("Title/background");
		}

		private static Sprite_Animated makeAnimatedSprite(string path, int rows, int cols, int fps)
		{
			var sys_bitmap = Cache.System(path);
			var sprite = new Sprite_Animated(rows, cols, fps, true)
			{
				bitmap = sys_bitmap,
				visible = false
			};
			spriteList.Add(sprite);
			return sprite;
		}

		private static void PositionSprites()
		{
			// Must run after CreateSprites, since it reads the background's size. Scale fits the
			// background's height to the buffer, and offset centres it across the width. A
			// 2400x1080 buffer with a 1920x1080 background gives scale 1 and offset x 240.
			buffersize = new Microsoft.Xna.Framework.Point(Globals.Device.PresentationParameters.BackBufferWidth, Globals.Device.PresentationParameters.BackBufferHeight);

			center(background);
			scale = buffersize.Y / (float)background.height;
			offset = new Microsoft.Xna.Framework.Vector2(((buffersize.X - background.width * scale) / 2), 0);
			background.set_scale(scale);
			background.z = 100;

			for (int j = 0; j < 3; j++)
			{
				for (int i = 0; i < stelle[j].Length; i++)
				{
					stelle[j][i].set_scale(scale);
					stelle[j][i].set_position(offset + stelle_pos[j][i] * scale);
					// Zero origin makes each position the sprite's top-left corner in scaled
					// background space.
					stelle[j][i].oPos.X = stelle[j][i].oPos.Y = 0;
					stelle[j][i].z = 105;
				}
			}

			posiziona_dirigibile();

			collina.set_scale(scale);
			collina.set_position(offset + new Microsoft.Xna.Framework.Vector2(953, 736) * scale);
			collina.oPos.X = collina.oPos.Y = 0;
			collina.z = 115;

			center(title);
			title.set_scale(scale);
			// The title is centred on its own origin at mid-width, one fifth of the way down the
			// buffer.
			title.set_position(new Microsoft.Xna.Framework.Vector2(buffersize.X / 2, buffersize.Y / 5));
			title.z = 106;

			falo.set_scale(scale);
			falo.set_position(offset + new Microsoft.Xna.Framework.Vector2(1372, 612) * scale);
			falo.oPos.X = falo.oPos.Y = 0;
			falo.z = 120;

			eroi.set_scale(scale);
			eroi.set_position(offset + new Microsoft.Xna.Framework.Vector2(1176, 538) * scale);
			eroi.oPos.X = eroi.oPos.Y = 0;
			eroi.z = 125;

			bandana.set_scale(scale);
			bandana.set_position(offset + new Microsoft.Xna.Framework.Vector2(1790, 693) * scale);
			bandana.oPos.X = bandana.oPos.Y = 0;
			bandana.z = 124;


			center(dorrirel_logo);

		}
		/// <summary>
		/// Sets only scale, origin and z; update_animation places these sprites again every frame.
		/// </summary>
		private static void posiziona_dirigibile()
		{
			var dirigibile_baseline = dirigibile.y;
			dirigibile.set_scale(scale);
			dirigibile.oPos.X = dirigibile.oPos.Y = 0;
			dirigibile.z = 110;
			pala[0].set_scale(scale);
			pala[0].z = 135;
			pala[1].set_scale(scale);
			pala[1].z = 136;
			corda.set_scale(scale);
			corda.oPos.X = corda.oPos.Y = 0;
			corda.z = 130;
		}

		private static void center(Sprite sprite)
		{
			// Puts the sprite's midpoint at the buffer centre by setting its origin to half its
			// own size.
			sprite.x = buffersize.X / 2;
			sprite.y = buffersize.Y / 2;
			sprite.oPos = new Microsoft.Xna.Framework.Vector2(sprite.width / 2, sprite.height / 2);
		}

		private void update_animation()
		{
			// Advances t by one frame's time, so t counts seconds if Update runs at frame_rate.
			t += 1f / Globals.Graphics.frame_rate;

			// Positions are reset from the base layout each frame before the bob is subtracted, so
			// the offset does not build up.
			dirigibile.set_position(offset + new Microsoft.Xna.Framework.Vector2(0, 242) * scale);
			pala[0].set_position(offset + new Microsoft.Xna.Framework.Vector2(110, 890) * scale);
			pala[1].set_position(offset + new Microsoft.Xna.Framework.Vector2(270, 918) * scale);
			corda.oPos.Y = corda.height / 2;
			// With the origin at half height and half a height added to y, the rotation pivots on
			// the middle of the left edge.
			corda.set_position(offset + new Microsoft.Xna.Framework.Vector2(516, 832 + corda.height / 2) * scale);

			var dirigibile_period = 16.0f;
			var dirigibile_amp = 60.0f;

			// Rises and falls between 0 and 60 image pixels over 16 s. At t = 4 the sine is 1,
			// giving 60, so the sprites move up by 60 * scale.
			dirigibile_delta_y = (float)(Math.Sin(t * Math.PI * 2 / dirigibile_period) + 1) / 2 * dirigibile_amp;
			dirigibile.y -= (int)(dirigibile_delta_y * scale);
			pala[0].y -= (int)(dirigibile_delta_y * scale);
			pala[1].y -= (int)(dirigibile_delta_y * scale);
			corda.y -= (int)(dirigibile_delta_y * scale);
			corda.rotation = (float)Math.Atan(dirigibile_delta_y / corda.width);

			for (int j = 0; j < 3; j++)
			{
				for (int i = 0; i < stelle[j].Length; i++)
				{
					// The value ranges from amp/2 to 1.5*amp. For the first group (amp 100)
					// opacity swings between 105 and 205; for the last (amp 50), between 180 and
					// 230.
					int opacita = (int)(((Math.Sin((t + stelle_pulsazione_fase[j][i]) * 2 * Math.PI / stelle_pulsazione_periodo[j]) / 2) + 1) * stelle_pulsazione_amp[j]);
					stelle[j][i].opacity = (byte)(255 - opacita);
				}
			}

			if (pala[0].paused && rangen.NextDouble() * 100 < chance_to_start_pala)
				pala[0].play();
			if (pala[1].paused && rangen.NextDouble() * 100 < chance_to_start_pala)
				pala[1].play();
			if (bandana.paused && rangen.NextDouble() * 100 < chance_to_start_bandana)
				bandana.play();
		}
		#endregion

		#region start-up animation

		/// <summary>
		/// Showing Logo
		/// </summary>
		public static IEnumerable<bool> run_startup_animation()
		{
			#region 0.3s 
			// Durations are counted in frames. At 60 fps the fade-in is 18 steps, and since the
			// loop runs i = 0..18 opacity rises in 19 steps from 0 to 1.
			float duration = 0.3f * Globals.Graphics.frame_rate;
			for (int i = 0; i <= duration; i++)
			{
				opacity = i / (float)(duration);
				set_group1_opacity();
				yield return true;
			}
			#endregion

			#region 1s pause
			duration = 1.0f * Globals.Graphics.frame_rate;
			for (int i = 0; i <= duration; i++)
			{
				opacity = 1.0f;
				set_group1_opacity();
				yield return true;
			}
			#endregion

			animazione_logo_scomparso = true;

			// After the hold, every sprite is shown except the logo sprite, which is hidden.
			foreach (Sprite sprite in spriteList)
			{
				sprite.visible = sprite != dorrirel_logo;
			}
			#region 0.6s fade out

			duration = 0.6f * Globals.Graphics.frame_rate;
			for (int i = 0; i <= duration; i++)
			{
				opacity = 1 - (i / (float)(duration));
				set_group1_opacity();
				yield return true;
			}
			#endregion

			// Set only after the fade-out has finished; it is reset to false by destroy().
			animazione_caricamento_completato = true;
		}

		/// <summary>
		/// Set up the opacity of all and only the sprites created for the screen
		/// </summary>
		private static void set_group1_opacity()
		{
			// Clamped to 0..1 before conversion, so the byte value stays within 0..255.
			opacity = Math.Max(0.0f, Math.Min(opacity, 1.0f));
			dorrirel_logo.opacity = (byte)(opacity * 255.0f);
		}

		/// <summary>
		/// Set up the opacity of all and only sprites that are not defined in set_group1_opacity
		/// </summary>
		private static void set_group2_opacity()
		{
			opacity = Math.Max(0.0f, Math.Min(opacity, 1.0f));
			background.opacity = (byte)(opacity * 255.0f);
		}
		#endregion
	}
}
