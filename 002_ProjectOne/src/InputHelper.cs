/*
 * Turns raw keyboard, gamepad and touch-panel readings into per-frame input queries for the game.
 * Each Update call saves the previous snapshots, reads new ones (or takes touches and keys from a
 * replayed Recorded_Input), and sends touches either to the help screen, the corner help and pause
 * icons, or a pair of virtual joypads. Those joypads and the gamepad left stick are reduced to one
 * StickState per side. The query methods compare the current snapshot with the previous one: click
 * means down now but not before, hold means down in both. Command-based queries try a command's
 * buttons, then sticks, then keys, and the static Sleep counter can blank all input for a number
 * of frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using RPG;
using Common;

namespace ProjectOne
{
	public class InputHelper
	{
		/// <summary>
		/// While true, the HELP command does not open the help screen.
		/// </summary>
		public bool InsertingText;
		/// <summary>
		/// Set by releasing a touch on the help icon or by the HELP command. While true, Update
		/// sends touches through the help-screen branch instead of the virtual joypads.
		/// </summary>
		public bool showingHelp;
		/// <summary>
		/// Update lowers this by one each frame but never below min_opacity. The result becomes the
		/// alpha and grey level of HelpIconColor.
		/// </summary>
		public byte HelpIconOpacity;
		Texture2D HelpIcon;
		Texture2D HelpScreen;
		/// <summary>
		/// True after the localized help image was missing and the ENG image was loaded instead.
		/// DrawHelpScreen then compares against the ENG name so it does not reload every frame.
		/// </summary>
		bool help_screen_loc_not_found;
		/// <summary>
		/// Set only by LoadContent. InitializeIcons and Draw do nothing useful until it is true.
		/// </summary>
		bool content_loaded;
		KeyboardState keyboard;
		KeyboardState oldKeyboard;
		/// <summary>
		/// This frame's raw touches, read from TouchPanel or rebuilt from input_override.
		/// </summary>
		internal TouchCollection realTouches;
		/// <summary>
		/// Previous frame's value of BackButtonPressed. Update shifts it before processing touches,
		/// and clickBackbutton compares the two.
		/// </summary>
		bool oldBackButtonPressed;
		bool BackButtonPressed;
		Texture2D move;
		GamePadState gamepad;
		GamePadState oldGamepad;
		public bool touchRun;

		/// <summary>
		/// Column and row into move_rects for the right-pad indicator. They persist between frames,
		/// so when the right pad is visible but neither tilted nor active, the last chosen cell is
		/// drawn again.
		/// </summary>
		int jpx = 1;
		int jpy = 2;
		#region Help Icon
		/// <summary>
		/// Floor for the help icon alpha, recomputed in Update from the party's average level.
		/// </summary>
		int min_opacity = 32;
		Texture2D PauseIcon;
		Texture2D PlayIcon;
		private Rectangle helpPicRect = new Rectangle(0, 0, 0, 0);
		/// <summary>
		/// Hit area in help-image pixel coordinates. Update scales touch positions into that space
		/// before testing them.
		/// </summary>
		private Rectangle videoHelpRect = new Rectangle(0, 300, 400, 174);
		public Color HelpIconColor = Color.White;
		/// <summary>
		/// A 4x4 grid of 128-pixel cells over the Move2 sheet, indexed [column, row].
		/// </summary>
		Rectangle[,] move_rects;
		#endregion
		/// <summary>
		/// Minimum stick vector length that counts as a direction. For touch pads the vector is the
		/// pixel offset divided by inputScale and then by 50, so at scale 1 a drag of 25 pixels
		/// reaches 0.5.
		/// </summary>
		public static float StickSensibility = 0.5f;
		/// <summary>
		/// Grows by 0.02 for each Update in which the right stick is active and resets to 0
		/// otherwise, so 50 frames of holding give 1.0.
		/// </summary>
		public float hold_time;


		private Vector2 off = new Vector2(128, 64) / 2;
		/// <summary>
		/// True only in TouchMode.Buttons (see set_touchMode). buttonClick, buttonHold and
		/// oldButtonPress then read the on-screen button bits instead of the gamepad.
		/// </summary>
		static bool onScreenTouch;
		static RPG.TouchMode touchMode;

		/// <summary>
		/// The input kind used most recently. It is switched by keyPress, buttonPress and touches,
		/// and it chooses the help image and the label drawn on the help icon.
		/// </summary>
		public RPG.InputMode favoriteInput = RPG.InputMode.Touch;
		/// <summary>
		/// Bit flags of on-screen buttons touched this frame. They are rebuilt in
		/// updateVirtualJoypad after the previous value is moved to oldTouchButtons.
		/// </summary>
		Buttons touchButtons;
		Buttons oldTouchButtons;
		/// <summary>
		/// Touch positions accepted this frame for the joypads. Update swaps this list with
		/// oldWpTouches instead of allocating a new one.
		/// </summary>
		internal List<Vector2> wpTouches = new List<Vector2>();
		internal List<Vector2> oldWpTouches = new List<Vector2>();
		/// <summary>
		/// Index 0 is the left pad or left stick, index 1 is the right pad. Both start as NotSet
		/// until the first TestSticks call.
		/// </summary>
		StickState[] old_stick_states = new StickState[2] { StickState.NotSet, StickState.NotSet };
		StickState[] stick_states = new StickState[2] { StickState.NotSet, StickState.NotSet };
		/// <summary>
		/// Frames a pad must stay resting or holding before UpdateHold promotes it to Holding. One
		/// counter is kept per side.
		/// </summary>
		int holding_max_frames = 30;
		int[] holding_frames = new int[2];
		/// <summary>
		/// Ids of touches that began in the screen-edge margin. They are ignored until released.
		/// </summary>
		HashSet<int> banned_touches = new HashSet<int>();
		bool[] vjoypad_active = new bool[2];
		/// <summary>
		/// Both start fully transparent. Update fades them in and out by adjusting alpha and keeps
		/// R, G and B equal to A.
		/// </summary>
		Color[] vjoypad_color = new Color[2] { new Color(255, 255, 255, 0), new Color(255, 255, 255, 0) };
		bool[] old_vjoypad_active = new bool[2];
		Vector2[] vjoypad_position = new Vector2[2];
		/// <summary>
		/// Draw origin at the centre of a 128-pixel cell.
		/// </summary>
		Vector2 c1 = Vector2.One * 64;
		Vector2 c2 = new Vector2(128, 64);
		/// <summary>
		/// Pixel where the current touch on each pad began, captured on the first frame the pad
		/// becomes active. In Buttons mode it is fixed near the bottom corners instead.
		/// </summary>
		Vector2[] vjoypad_px_neutral = new Vector2[2];
		/// <summary>
		/// Offset from the neutral point divided by inputScale, so it does not depend on scale.
		/// </summary>
		Vector2[] vjoypad_px_current = new Vector2[2];
		/// <summary>
		/// 0 means multiclick may fire. After it fires, Update advances the timer modulo
		/// multiclick_delay until it wraps back to 0.
		/// </summary>
		int multiclick_timer = 0;
		int multiclick_delay = 15;

		/// <summary>
		/// Ring buffer of vibration strengths, one slot per frame, consumed by update_rumble.
		/// </summary>
		float[] rumble_buffer = new float[rumble_buffer_size];
		float rumble_power = 0.75f;
		/// <summary>
		/// Id of the touch that was pressed on the help icon, or -1.
		/// </summary>
		int began_showing_help = -1;
		internal int pause_touch_input;

		/// <summary>
		/// Constructor.
		/// </summary>
		public InputHelper()
		{
            // If Command.Setup throws, the stored button and key controls are restored from
            // preferences and setup is tried once more. An exception from the second attempt is
            // not caught.
            try
            {
				Command.Setup();
			}
			catch
            {
				RPG.Preferences.instance.restore_btn_controls();
				RPG.Preferences.instance.restore_key_controls();
				Command.Setup();
			}
		}

		/// <summary>
		/// Becomes -1 after clearPlayerIndex. Update_Gamepad falls back to PlayerIndex.One for
		/// negative values.
		/// </summary>
		public int activePlayerIndex
		{
			get { return _activePlayerIndex; }
		}

		#region Re-implementation of Input functions with different naming convention.

		/// <summary>
		/// True only on the first frame a key is down.
		/// </summary>
		public bool keyClick(Keys key)
		{ return (keyboard.IsKeyDown(key) && oldKeyboard.IsKeyUp(key)); }

		/// <summary>
		/// Needs the key down in both snapshots, so it is false on the first frame of a press.
		/// </summary>
		public bool keyHold(Keys key)
		{ return (keyboard.IsKeyDown(key) && oldKeyboard.IsKeyDown(key)); }

		/// <summary>
		/// Besides reporting the key, a down key makes the keyboard the favorite input.
		/// </summary>
		public bool keyPress(Keys key)
		{
			if (keyboard.IsKeyDown(key))
				favoriteInput = RPG.InputMode.Keyboard;
			return keyboard.IsKeyDown(key);
		}

		public bool oldKeyPress(Keys key)
		{ return oldKeyboard.IsKeyDown(key); }



		/// <summary>
		/// Reads only current stick states. LeftStickResting is true for any state except Inactive,
		/// while RightStickResting requires exactly Resting.
		/// </summary>
		public bool stickHold(Sticks sticks)
		{
			switch (sticks)
			{
				case Sticks.LeftStickDown:
					return stick_states[0] == StickState.Down;
				case Sticks.LeftStickUp:
					return stick_states[0] == StickState.Up;
				case Sticks.LeftStickRight:
					return stick_states[0] == StickState.Right;
				case Sticks.LeftStickLeft:
					return stick_states[0] == StickState.Left;
				case Sticks.LeftStickResting:
					return (stick_states[0] != StickState.Inactive);
				case Sticks.RightStickDown:
					return stick_states[1] == StickState.Down;
				case Sticks.RightStickUp:
					return stick_states[1] == StickState.Up;
				case Sticks.RightStickRight:
					return stick_states[1] == StickState.Right;
				case Sticks.RightStickLeft:
					return stick_states[1] == StickState.Left;
				case Sticks.RightStickResting:
					return stick_states[1] == StickState.Resting;
				case Sticks.RightStickActive:
					return (stick_states[1] != StickState.Inactive);
				default:
					return false;
			}
		}
		/// <summary>
		/// The Holding and Resting queries answer only while touch is the favorite input. Here
		/// Resting means the pad has no touch (Inactive) in the given touch modes.
		/// </summary>
		public bool stickPress(Sticks sticks)
		{
			switch (sticks)
			{
				case Sticks.LeftStickDown:
					return stick_states[0] == StickState.Down;
				case Sticks.LeftStickUp:
					return stick_states[0] == StickState.Up;
				case Sticks.LeftStickRight:
					return stick_states[0] == StickState.Right;
				case Sticks.LeftStickLeft:
					return stick_states[0] == StickState.Left;
				case Sticks.LeftStickHolding:
					return favoriteInput == RPG.InputMode.Touch && stick_states[0] == StickState.Holding;
				case Sticks.RightStickDown:
					return stick_states[1] == StickState.Down;
				case Sticks.RightStickUp:
					return stick_states[1] == StickState.Up;
				case Sticks.RightStickRight:
					return stick_states[1] == StickState.Right;
				case Sticks.RightStickLeft:
					return stick_states[1] == StickState.Left;
				case Sticks.LeftStickResting:
					return favoriteInput == RPG.InputMode.Touch && touchMode == RPG.TouchMode.Fixed && stick_states[0] == StickState.Inactive;
				case Sticks.RightStickResting:
					return favoriteInput == RPG.InputMode.Touch && touchMode != RPG.TouchMode.Buttons && stick_states[1] == StickState.Inactive;
				default:	// Should do nothing.
					return false;
			}
		}
		/// <summary>
		/// Reads the states TestSticks saved before rebuilding. click pairs this with stickPress to
		/// detect a new direction.
		/// </summary>
		public bool oldStickPress(Sticks sticks)
		{
			switch (sticks)
			{
				case Sticks.LeftStickDown:
					return old_stick_states[0] == StickState.Down;
				case Sticks.LeftStickUp:
					return old_stick_states[0] == StickState.Up;
				case Sticks.LeftStickRight:
					return old_stick_states[0] == StickState.Right;
				case Sticks.LeftStickLeft:
					return old_stick_states[0] == StickState.Left;
				case Sticks.LeftStickHolding:
					return old_stick_states[0] == StickState.Holding;
				case Sticks.RightStickDown:
					return old_stick_states[1] == StickState.Down;
				case Sticks.RightStickUp:
					return old_stick_states[1] == StickState.Up;
				case Sticks.RightStickRight:
					return old_stick_states[1] == StickState.Right;
				case Sticks.RightStickLeft:
					return old_stick_states[1] == StickState.Left;
				case Sticks.LeftStickResting:
					return old_stick_states[0] != StickState.Resting;
				case Sticks.RightStickResting:
					return old_stick_states[1] != StickState.Resting;
				default:	// Should do nothing.
					return false;
			}
		}


		/// <summary>
		/// In Buttons touch mode the gamepad is ignored here. (touchButtons &amp; key) == key
		/// requires every bit of key, so a combined flag needs all of its buttons.
		/// </summary>
		public bool buttonClick(Buttons key)
		{
			if (onScreenTouch)
			{
				return ((touchButtons & key) == key && (oldTouchButtons & key) == 0);
			}
			else
				return (gamepad.IsButtonDown(key) && !oldGamepad.IsButtonDown(key));
		}

		public bool buttonHold(Buttons key)
		{
			if (onScreenTouch)
			{
				return ((touchButtons & key) == key && (oldTouchButtons & key) == key);
			}
			else
				return (gamepad.IsButtonDown(key) && oldGamepad.IsButtonDown(key));
		}

		/// <summary>
		/// Checks the gamepad first, even in Buttons touch mode, and makes it the favorite input
		/// when a button is down. The touch bits are only a fallback.
		/// </summary>
		public bool buttonPress(Buttons key)
		{
			if (gamepad.IsButtonDown(key))
			{
				favoriteInput = RPG.InputMode.Gamepad;
				return true;
			}
			else return (onScreenTouch && ((touchButtons & key) == key)) ;
		}

		public bool oldButtonPress(Buttons key)
		{
			if (onScreenTouch)
			{
				return ((oldTouchButtons & key) == key);
			}
			else return oldGamepad.IsButtonDown(key);
		}


		#endregion

		#region Command Input Commands
		/// <summary>
		/// Returns on the first bound button, stick or key found held in both frames.
		/// </summary>
		public bool hold(Command controls)
		{
			foreach (Buttons button in controls.buttons)
			{
				if (buttonHold(button))
				{
					return true;
				}
			}
			foreach (Sticks stick in controls.sticks)
			{
				if (stickHold(stick))
				{
					return true;
				}
			}
			foreach (Keys key in controls.keys)
			{
				if (keyHold(key))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A press counts only if it is down now and was not down in the previous snapshot. The
		/// back-icon release is included only for commands with backButton set.
		/// </summary>
		public bool click(Command controls)
		{
			foreach (Buttons button in controls.buttons)
			{
				if (buttonPress(button) && !oldButtonPress(button))
				{
					return true;
				}
			}
			foreach (Sticks stick in controls.sticks)
			{
				if (stickPress(stick) && !oldStickPress(stick))
				{
					// Starts a four-frame countdown that Update decrements.
					if (controls == Command.ACCEPT)
						blink_touch = 4;
					return true;
				}
			}
			foreach (Keys key in controls.keys)
			{
				if (keyPress(key) && !oldKeyPress(key))
				{
					return true;
				}
			}
			if (controls.backButton)
			{
				if (clickBackbutton())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Becomes true on the Update after a touch was released on the back icon. At that point
		/// the flag has moved into oldBackButtonPressed and the current flag was cleared, and the
		/// result lasts for one frame.
		/// </summary>
		private bool clickBackbutton()
		{
			return !BackButtonPressed && oldBackButtonPressed;
		}

		/// <summary>
		/// First reduces the repeat timer modulo timer, so a value below multiclick_delay repeats
		/// sooner. timer must not be 0. Example: with timer 5, a press sets the timer to 1, and
		/// Updates raise it to 5, which the modulo turns into 0, so a held command fires every 4
		/// frames.
		/// </summary>
		internal bool multiclick(Command list, int timer)
		{
			multiclick_timer %= timer;
			return multiclick(list);
		}

		/// <summary>
		/// Fires while the command is pressed and the timer is 0, then starts the timer. With the
		/// default delay of 15, Update brings it back to 0 after 14 frames, so a held command
		/// repeats every 14 frames.
		/// </summary>
		internal bool multiclick(Command list)
		{
			bool r = false;
			if (multiclick_timer == 0)
			{
				r = r || press(list);
			}
			if (r)
				multiclick_timer++;
			return r;
		}

		

		/// <summary>
		/// Current state only. The buttonPress and keyPress calls may change favoriteInput as a
		/// side effect.
		/// </summary>
		public bool press(Command controls)
		{
			foreach (Buttons button in controls.buttons)
			{
				if (buttonPress(button))
				{
					return true;
				}
			}
			foreach (Sticks stick in controls.sticks)
			{
				if (stickPress(stick))
				{
					return true;
				}
			}
			foreach (Keys key in controls.keys)
			{
				if (keyPress(key))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Previous-frame counterpart of press. In Buttons touch mode its button part reads the old
		/// touch bits.
		/// </summary>
		public bool old_press(Command controls)
		{
			foreach (Buttons button in controls.buttons)
			{
				if (oldButtonPress(button))
				{
					return true;
				}
			}
			foreach (Sticks stick in controls.sticks)
			{
				if (oldStickPress(stick))
				{
					return true;
				}
			}
			foreach (Keys key in controls.keys)
			{
				if (oldKeyPress(key))
				{
					return true;
				}
			}
			return false;
		}

		#endregion
		/// <summary>
		/// Buttons scanned while waiting for a binding. The scan does not stop at the first match,
		/// so the last pressed button in this order wins.
		/// </summary>
		static Buttons[] ButtonList = new Buttons[] {
					Buttons.DPadUp, Buttons.DPadDown,
					Buttons.DPadLeft, Buttons.DPadRight,
					Buttons.Start, Buttons.Back,
					Buttons.LeftStick, Buttons.RightStick,
					Buttons.LeftShoulder, Buttons.RightShoulder,
					Buttons.BigButton,
					Buttons.A, Buttons.B, Buttons.X, Buttons.Y,
					Buttons.LeftThumbstickLeft, Buttons.RightTrigger,
					Buttons.LeftTrigger, Buttons.RightThumbstickUp,
					Buttons.RightThumbstickDown, Buttons.RightThumbstickRight,
					Buttons.RightThumbstickLeft, Buttons.LeftThumbstickUp,
					Buttons.LeftThumbstickDown, Buttons.LeftThumbstickRight
				};

		/// <summary>
		/// Callbacks waiting for the next key or button to bind. Each is cleared once it is
		/// invoked.
		/// </summary>
		Action<Keys> waiting_keyboard_press;
		Action<Buttons> waiting_button_press;
		/// <summary>
		/// Shared by all instances. A positive value counts down frames, -1 waits for Wake, and 0
		/// means input is live.
		/// </summary>
		static int _sleeping = 0;

		int blink_touch;

		/// <summary>
		/// Disables input for certain frames. If you pass -1, it will only disable once when you call Wake() later.
		/// </summary>
		/// <param name="frames">Frames to disable input for. -1 means you'll need to call Wake() to wake this up again.</param>
		internal static void Sleep(int frames) { _sleeping = frames; }
		/// <summary>
		/// Sleeps until Wake is called. DrawHelpOverlay shows its wait message while the value is
		/// negative.
		/// </summary>
		internal static void Sleep() { _sleeping = -1; }
		internal static void Wake() { _sleeping = 0; }

		/// <summary>
		/// The 10-frame sleep keeps the key that started binding from being captured.
		/// Update_Keyboard later passes the first pressed key to action, or Keys.None if Start or
		/// Back is clicked on the gamepad.
		/// </summary>
		public void GetKeyPress(Action<Keys> action)
		{
			Sleep(10);
			waiting_keyboard_press = action;
		}
		/// <summary>
		/// Update_Gamepad passes the captured button to action, or Buttons.None if Escape is
		/// pressed. It then sleeps 30 frames.
		/// </summary>
		public void GetBtnPress(Action<Buttons> action)
		{
			Sleep(10);
			waiting_button_press = action;
		}

		/// <summary>
		/// Must run once per frame before any query, because every click and hold compares against
		/// the snapshots taken here.
		/// </summary>
		public void Update()
		{
			if (_sleeping != 0)
			{
				if (_sleeping > 0)
					_sleeping--;
				// Input is blanked on every sleeping frame. On the frame the counter reaches 0,
				// the devices are read here and again below, so a key held through the sleep is
				// already in the old snapshot and does not register as a new click.
				cleanState();
				if (_sleeping != 0)
					return;
				else
				{
					Update_Gamepad();
					Update_Keyboard();
				}
			}
			if (multiclick_timer > 0)
			{
				// Example with delay 15: the timer goes 1, 2, … 14, then wraps to 0.
				multiclick_timer = (multiclick_timer + 1) % multiclick_delay;
			}
			if (stickHold(Sticks.RightStickActive))
				hold_time += 0.02f;
			else
				hold_time = 0;
			// Moves last frame's back-icon release into the old slot. Touch processing below may
			// set the new value again.
			oldBackButtonPressed = BackButtonPressed;
			BackButtonPressed = false;
			Update_Gamepad();
			Update_Keyboard();
			// The previous list becomes the old one, and the list from two frames ago is cleared
			// and reused as the current one.
			var _swap = oldWpTouches;
			if (wpTouches != null)
				oldWpTouches = wpTouches;
			_swap.Clear();
			wpTouches = _swap;

			// During replay, touches come from the recorded frame instead of the touch panel.
			if(input_override != null)
            {
				realTouches = new TouchCollection();
				foreach (var loc in input_override.touches)
					realTouches.Add(loc);
            }
            else
            {
				realTouches = TouchPanel.GetState();
			}

			// For pause_touch frames, clear() wipes all state and the rest of Update is skipped.
			// Closing help by touch sets 30 frames, so the closing tap cannot reach the joypads.
			if (pause_touch > 0)
			{
				pause_touch--;
				clear();
				return;
			}
			if (blink_touch > 0)
				blink_touch--;
			// Reset every frame. It is set by processTouchLocationForVirtualButton for any touch
			// outside the help screen.
			touched = false;

			// If we press the Help Button in the corner, then show the help.
			// But not if we pressed close it.
			if (showingHelp)
			{
				foreach (var loc in realTouches)
				{
					if (HelpIcon != null)
					{
						// Maps screen pixels into help-image pixels using the rectangle from the
						// last DrawHelpScreen. Example: an 800-wide image drawn 400 wide gives a
						// ratio of 2, so a touch at (100, 200) is tested as (200, 400).
						var rt_over_buffer_ratio = (float)HelpScreen.Width / helpPicRect.Width;
						// The icon area is tested with its unscaled height. Only a touch that is
						// new or has just entered that area closes help, so a finger already
						// resting there does not.
						if (loc.Position.X > HelpIconPosition.X && loc.Position.Y < HelpIcon.Height)
						{
							TouchLocation prev_loc;
							if (!loc.TryGetPreviousLocation(out prev_loc) || !(prev_loc.Position.X > HelpIconPosition.X && prev_loc.Position.Y < HelpIcon.Height))
							{
								showingHelp = false;
								pause_touch = 30;
							}
						}
						else if(videoHelpRect.Contains((int)(loc.Position.X * rt_over_buffer_ratio), (int)(loc.Position.Y * rt_over_buffer_ratio)))
                        {
							// Opens a web page and closes the help screen.
							ApplicationUtilities.open_http("http://www.youtube.com/watch?v=Me1oCyPeviQ");
							showingHelp = false;
						}
						else
						{
							// Other touches still reach the joypads, but the icon and edge
							// bookkeeping is skipped.
							wpTouches.Add(new Vector2(loc.Position.X, loc.Position.Y));
						}
					}
				}
				if (buttonClick(Buttons.Back))
				{
					showingHelp = false;
					// Copying the state means the same Back press is not seen as a click again by
					// the command checks below.
					oldGamepad = gamepad;
				}
			}
			else
			{
				foreach (var loc in realTouches)
					processTouchLocationForVirtualButton(loc);
			}

			if (showingHelp)
			{
				// A click that closes help is consumed by syncing the old snapshots. Otherwise
				// game code querying after Update would see that click too.
				if (favoriteInput == RPG.InputMode.None
					|| click(Command.BACK) || click(Command.ACCEPT) || click(Command.PAUSE) || click(Command.HELP))
				{
					showingHelp = false;
					oldKeyboard = keyboard;
					oldGamepad = gamepad;
				}
			}
			else if (!InsertingText && favoriteInput != RPG.InputMode.None && click(Command.HELP))
			{
				showingHelp = true;
			}
			if (touched)
			{
				favoriteInput = RPG.InputMode.Touch;
			}
			// TestSticks must run before UpdateHold, because UpdateHold reads both the fresh and
			// the saved stick states.
			TestSticks();
			UpdateHold(0);
			UpdateHold(1);

			// The left pad fades by 32 per frame in both directions. The right pad fades in by 32
			// and out by 16. Both are clamped to 0..touchOpacity. Example: with touchOpacity 128,
			// the left pad appears in 4 frames and the right pad disappears in 8.
			var new_val = vjoypad_color[0].A + (vjoypad_active[0] ? 32 : -32);
			vjoypad_color[0].A =
					(byte)Math.Max(Math.Min(new_val, RPG.Preferences.instance.touchOpacity), 0);
			vjoypad_color[0].R =
			vjoypad_color[0].G =
			vjoypad_color[0].B = vjoypad_color[0].A;
			new_val = vjoypad_color[1].A + (vjoypad_active[1] ? 32 : -16);
			vjoypad_color[1].A =
				(byte)Math.Max(Math.Min(new_val, RPG.Preferences.instance.touchOpacity), 0);
			vjoypad_color[1].R = vjoypad_color[1].G = vjoypad_color[1].B = vjoypad_color[1].A;
			if (Globals.scene != null && !Globals.scene.paused)
			{
				if (Globals.game_party != null && Globals.game_party.avg_level < 5)
				{
					// Example: an average level of 0 gives 160, 2.5 gives 96, and level 5 or above
					// gives 32.
					min_opacity = (int)((5f - Globals.game_party.avg_level) / 5f * 128f) + 32;
				}
				else
				{
					min_opacity = 32;
				}
			}
			else
				min_opacity = 32;
			HelpIconOpacity = (byte)Math.Max(min_opacity, HelpIconOpacity - 1);
			HelpIconColor.A = HelpIconOpacity;
			HelpIconColor.R = HelpIconColor.G = HelpIconColor.B = HelpIconColor.A;
		}

		/// <summary>
		/// Frames left during which Update clears input and returns early.
		/// </summary>
		internal int pause_touch = 0;
		public bool touched;
		/// <summary>
		/// While true, touches do not drive the joypads, releasing on the help icon does not open
		/// help, and Draw skips the pads.
		/// </summary>
		public bool override_touch_system = false;
		/// <summary>
		/// Id of the touch that was pressed on the back icon.
		/// </summary>
		int began_back_press = 0;

		/// <summary>
		/// Sorts each touch by its phase. Icon presses are tracked by id until release, edge
		/// presses are banned, and everything else is queued in wpTouches. touched is set before
		/// the HelpIcon check, so it is set even before content loads.
		/// </summary>
		private void processTouchLocationForVirtualButton(TouchLocation loc)
		{
			touched = true;
			if (HelpIcon == null) { return; }

			switch (loc.State)
			{
				case TouchLocationState.Moved:
				default:
					// A move is dropped while it stays on the icon it started on, or if its id is
					// banned. A move that leaves the help icon clears began_showing_help, so a
					// later release cannot open help.
					if (loc.State == TouchLocationState.Moved)
					{
						if (began_showing_help == loc.Id && HelpIconRect.Contains(loc.Position))
							return;
						if (began_back_press == loc.Id && BackIconRect.Contains(loc.Position))
							return;
						if (banned_touches.Contains(loc.Id))
							return;
					}
					if (began_showing_help == loc.Id)
						began_showing_help = -1;
					wpTouches.Add(new Vector2(loc.Position.X, loc.Position.Y));
					break;
				// Releasing lifts any ban. Help opens, or the back flag is set, only when the same
				// touch both began and ended on that icon.
				case TouchLocationState.Released:
					banned_touches.Remove(loc.Id);
					if (began_showing_help == loc.Id && HelpIconRect.Contains(loc.Position) && !override_touch_system)
					{
						showingHelp = true;
					}
					else if (began_back_press == loc.Id && BackIconRect.Contains(loc.Position))
					{
						BackButtonPressed = true;
					}
					else
					{
						if (began_showing_help == loc.Id)
							began_showing_help = -1;
						wpTouches.Add(new Vector2(loc.Position.X, loc.Position.Y));
					}
					break;
				case TouchLocationState.Pressed:
					if (HelpIconRect.Contains(loc.Position))
					{
						began_showing_help = loc.Id;
					}
					else if (BackIconRect.Contains(loc.Position))
					{
						began_back_press = loc.Id;
					}
					else
                    {
						// The margins are the outer 1/40 of the width and 1/20 of the height.
						// Example: on a 1280x720 buffer, presses with x below 32 or above 1248, or
						// y below 36 or above 684, are banned.
						float left_limit = Globals.Device.PresentationParameters.BackBufferWidth / 40f;
						float right_limit = 39 * Globals.Device.PresentationParameters.BackBufferWidth / 40f;
						float up_limit = Globals.Device.PresentationParameters.BackBufferHeight / 20f;
						float down_limit = 19 * Globals.Device.PresentationParameters.BackBufferHeight/ 20f;
						if (loc.Position.X < left_limit || loc.Position.X > right_limit
							|| loc.Position.Y < up_limit || loc.Position.Y > down_limit)
							banned_touches.Add(loc.Id);
						else
						{
							if (began_showing_help == loc.Id)
								began_showing_help = -1;
							wpTouches.Add(new Vector2(loc.Position.X, loc.Position.Y));
						}
					}
					break;
			}
		}

		/// <summary>
		/// Hard-sets to current gamepad and keyboard states to empty ones. (For context-switching.)
		/// </summary>
		private void cleanState()
		{
			gamepad = new GamePadState();
			oldGamepad = new GamePadState();
			keyboard = new KeyboardState();
			oldKeyboard = new KeyboardState();
		}

		/// <summary>
		/// Counts consecutive frames in which the pad stays touched without a direction. Any
		/// directional or inactive state resets the count. At 30 the count is capped and the state
		/// is forced to Holding. Because updateVirtualJoypad rebuilds the state as Resting each
		/// frame, Holding is set again every frame while the count stays at 30.
		/// </summary>
		private void UpdateHold(int location)
		{
			if (stick_states[location] != StickState.Holding &&
				stick_states[location] != StickState.Moved && stick_states[location] != StickState.Resting)
			{
				holding_frames[location] = 0;
				return;
			}
			if (old_stick_states[location] == StickState.Resting || old_stick_states[location] == StickState.Holding)
			{
				holding_frames[location]++;
				if (holding_frames[location] >= holding_max_frames)
				{
					holding_frames[location] = holding_max_frames;
					stick_states[location] = StickState.Holding;
				}
			}
			else
			{
				holding_frames[location] = 0;
			}
		}

		/// <summary>
		/// Advances rumble on every read. While a binding is pending, the captured pad state is
		/// replaced by an empty one, so the bound button does not act as game input.
		/// </summary>
		private void Update_Gamepad()
		{
			oldGamepad = gamepad;
			// Negative indices, such as -1 after clearPlayerIndex, read player one.
			gamepad = GamePad.GetState(_activePlayerIndex >= 0 ? (PlayerIndex)_activePlayerIndex : PlayerIndex.One);
			update_rumble();

			if (waiting_button_press != null)
			{
				Buttons? b = null;
				foreach (Buttons button in ButtonList)
				{
					if (buttonPress(button))
					{
						b = button;
					}
				}
				if (b.HasValue)
				{
					waiting_button_press.Invoke(b.Value);
					waiting_button_press = null;
					Sleep(30);
				}
				else if (this.keyPress(Keys.Escape))
				{
					waiting_button_press.Invoke(Buttons.None);
					waiting_button_press = null;
					Sleep(30);
				}
				gamepad = new GamePadState();
			}
		}

		/// <summary>
		/// Replayed frames supply pressed keys through input_override. The cancel check uses the
		/// gamepad state read earlier in this Update, so Update_Gamepad must run first.
		/// </summary>
		private void Update_Keyboard()
		{
			oldKeyboard = keyboard;
			if(input_override != null)
            {
				keyboard = new KeyboardState(input_override.pressedKeys);
            }
            else
            {
				keyboard = Keyboard.GetState();
			}
			
			if (waiting_keyboard_press != null)
			{
				Keys[] keys = keyboard.GetPressedKeys();
				if (keys.Length > 0)
				{
					// The first reported key is taken when several keys are down.
					waiting_keyboard_press.Invoke(keys[0]);
					waiting_keyboard_press = null;
					Sleep(30);
				}
				else if (buttonClick(Buttons.Start) || buttonClick(Buttons.Back))
				{
					waiting_keyboard_press.Invoke(Keys.None);
					waiting_keyboard_press = null;
					Sleep(30);
				}
				keyboard = new KeyboardState();
			}
		}

		#region Helper
		/// <summary>
		/// Rebuilds both touch sticks from wpTouches. The first touch on the left half (any touch
		/// in Fixed mode) drives the left pad, and the first touch on the right half drives the
		/// right pad or the on-screen buttons. A touch exactly at the middle drives neither. The
		/// offset from the neutral point becomes a stick vector with Y flipped. Example at scale 1:
		/// dragging 40 px right and 10 px up gives (0.8, 0.2).
		/// </summary>
		private void updateVirtualJoypad()
		{
			float screen_width = Globals.Device.PresentationParameters.BackBufferWidth / 2;
			bool change_state_left = false, change_state_right = false;
			for (int i = 0; i < 2; i++)
			{
				vjoypad_px_current[i] = Vector2.Zero;
				vjoypad_position[i] = Vector2.Zero;
			}
			oldTouchButtons = touchButtons;
			touchButtons = Buttons.None;
			stick_states[0] = StickState.Inactive;
			if (override_touch_system == false)
			{
				stick_states[1] = StickState.Inactive;
				vjoypad_position[0] = Vector2.Zero;
				for (int i = 0; i < wpTouches.Count; i++)
				{
					if (change_state_left == false && (wpTouches[i].X < screen_width || touchMode == RPG.TouchMode.Fixed))
					{
						change_state_left = true;
						stick_states[0] = StickState.Resting;
						if (vjoypad_active[0] == false)
						{
							vjoypad_px_neutral[0] = wpTouches[i];
						}
						vjoypad_px_current[0] = (wpTouches[i] - vjoypad_px_neutral[0]) / RPG.Preferences.instance.inputScale;
						vjoypad_position[0].X = vjoypad_px_current[0].X / 50f;
						vjoypad_position[0].Y = -vjoypad_px_current[0].Y / 50f;
					}
					else if (change_state_right == false && wpTouches[i].X > screen_width)
					{
						change_state_right = true;
						stick_states[1] = StickState.Resting;
						if (touchMode != RPG.TouchMode.Buttons)
						{
							if (vjoypad_active[1] == false)
							{
								vjoypad_px_neutral[1] = wpTouches[i];
							}
							vjoypad_px_current[1] = (wpTouches[i] - vjoypad_px_neutral[1]) / RPG.Preferences.instance.inputScale;
							vjoypad_position[1].X = vjoypad_px_current[1].X / 50f;
							vjoypad_position[1].Y = -vjoypad_px_current[1].Y / 50f;
						}
						else
						{
							// In Buttons mode, A and B are circles of 50 screen pixels around
							// points 96 scaled pixels below and to the right of the right neutral
							// point. These match where DrawTwoFingers draws them.
							if ((wpTouches[i] - (vjoypad_px_neutral[1] + (Vector2.UnitY * 96) * RPG.Preferences.instance.inputScale)).Length() < 50)
								touchButtons |= Buttons.A;
							else if ((wpTouches[i] - (vjoypad_px_neutral[1] + (Vector2.UnitX * 96) * RPG.Preferences.instance.inputScale)).Length() < 50)
								touchButtons |= Buttons.B;
						}
					}
					if (change_state_left | change_state_right)
					{
						favoriteInput = RPG.InputMode.Touch;
					}
				}
			}
			if (gamepad.IsConnected)
            {
				// A connected gamepad's left stick replaces the touch pad when it is tilted
				// further. It is marked Resting so TestStick classifies it.
				if (gamepad.ThumbSticks.Left.Length() > vjoypad_position[0].Length())
                {
					stick_states[0] = StickState.Resting;
					vjoypad_position[0] = gamepad.ThumbSticks.Left;
				}
            }
			// A new array is created below, so the old reference does not change with the new
			// values.
			old_vjoypad_active = vjoypad_active;
			if (onScreenTouch == false)
			{
				vjoypad_active = new bool[] { change_state_left, change_state_right };
			}
			else
			{
				vjoypad_active = new bool[] { true, true };
				// In Buttons mode both pads are always active and their centres are pinned to
				// scaled offsets from the bottom corners of the back buffer.
				vjoypad_px_neutral[0] = new Vector2(100 * RPG.Preferences.instance.inputScale, Globals.Device.PresentationParameters.BackBufferHeight - 100 * RPG.Preferences.instance.inputScale);
				vjoypad_px_neutral[1] = new Vector2(Globals.Device.PresentationParameters.BackBufferWidth - 150 * RPG.Preferences.instance.inputScale, Globals.Device.PresentationParameters.BackBufferHeight - 150 * RPG.Preferences.instance.inputScale);
			}
		}

		/// <summary>
		/// Saves the states before rebuilding, which is what makes oldStickPress and UpdateHold see
		/// the previous frame.
		/// </summary>
		private void TestSticks()
		{
			old_stick_states[0] = stick_states[0];
			old_stick_states[1] = stick_states[1];

			updateVirtualJoypad();

			TestStick(vjoypad_position[0], 0);
			TestStick(vjoypad_position[1], 1);
		}

		/// <summary>
		/// Inactive sticks are left alone, and short vectors stay Resting. Otherwise the larger
		/// axis decides, and ties go vertical. Example: (0.4, -0.6) has length 0.72, and Y
		/// dominates and is negative, so the result is Down.
		/// </summary>
		private void TestStick(Vector2 state, int pos)
		{
			if (stick_states[pos] == StickState.Inactive) return;
			if (state.Length() > StickSensibility)
			{
				if (Math.Abs(state.X) > Math.Abs(state.Y))
				{
					if (state.X > 0)
						stick_states[pos] =
							StickState.Right;
					else
						stick_states[pos] =
							StickState.Left;
				}
				else
					if (state.Y > 0)
					stick_states[pos] =
						StickState.Up;
				else
					stick_states[pos] =
						StickState.Down;
			}
		}

		/// <summary>
		/// The new stick arrays hold the enum default Inactive, not NotSet.
		/// </summary>
		public void clear()
		{
			try
			{
				realTouches.Clear();
				wpTouches.Clear();
			}
			catch
            {
            }
			old_stick_states = new StickState[2];
			stick_states = new StickState[2];
			vjoypad_active = new bool[2];
			vjoypad_position = new Vector2[] { Vector2.Zero, Vector2.Zero };
			keyboard = new KeyboardState();
			oldKeyboard = new KeyboardState();
			gamepad = new GamePadState();
			oldGamepad = new GamePadState();
		}

		/// <summary>
		/// Digits follow the numeric-keypad layout. Any other string throws
		/// NotImplementedException.
		/// </summary>
		internal static Command CommandFromString(string p)
		{
			switch (p)
			{
				case "2": return Command.DOWN;
				case "4": return Command.LEFT;
				case "6": return Command.RIGHT;
				case "8": return Command.UP;
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Returns numeric-keypad directions: 7 8 9 on top, 4 and 6 in the middle, 1 2 3 below, and
		/// 0 when idle. Up wins over down and left over right when both are held.
		/// </summary>
		internal int GetMoveDir8()
		{
			if (hold(Command.UP))
			{
				if (hold(Command.LEFT))
					return 7;
				else if (hold(Command.RIGHT))
					return 9;
				else
					return 8;
			}
			else if (hold(Command.DOWN))
			{
				if (hold(Command.LEFT))
					return 1;
				else if (hold(Command.RIGHT))
					return 3;
				else
					return 2;
			}
			else if (hold(Command.LEFT))
				return 4;
			else if (hold(Command.RIGHT))
				return 6;
			else
				return 0;
		}

		/// <summary>
		/// Four-way version with priority up, down, left, right.
		/// </summary>
		internal int GetMoveDir()
		{
			if (hold(Command.UP))
			{
				return 8;
			}
			else if (hold(Command.DOWN))
			{
				return 2;
			}
			else if (hold(Command.LEFT))
			{
				return 4;
			}
			else if (hold(Command.RIGHT))
			{
				return 6;
			}
			else
				return 0;
		}
		#endregion

		bool _touchMainMenu = false;

		/// <summary>
		/// Reading returns the pending flag and clears it, so only one reader sees each true value.
		/// </summary>
		public bool touchMainMenu
		{
			get
			{
				if (_touchMainMenu)
				{
					_touchMainMenu = false;
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Static, so all instances share the icon hit areas computed by InitializeIcons.
		/// </summary>
		private static Vector2 HelpIconPosition;
		private static Rectangle HelpIconRect;
		private static Vector2 BackIconPosition;
		private static Rectangle BackIconRect;

		public void clearPlayerIndex()
		{ _activePlayerIndex = -1; }
		/// <summary>
		/// Filled with the input mode name and the language abbreviation.
		/// </summary>
		const string input_help_pattern = "Help_{0}_{1}";
		/// <summary>
		/// Puts the help icon at the top-right and the back icon at the top-left of the
		/// render-target viewport, with sizes scaled by inputScale. It does nothing until
		/// LoadContent has run.
		/// </summary>
		internal void InitializeIcons()
		{
			if (content_loaded)
			{
				HelpIconPosition = new Vector2(Globals.Device.PresentationParameters.BackBufferWidth -Globals.bufferToRTViewport.X - HelpIcon.Width * RPG.Preferences.instance.inputScale,
					Globals.bufferToRTViewport.Y);
				HelpIconRect = new Rectangle((int)HelpIconPosition.X, (int)HelpIconPosition.Y, (int)(HelpIcon.Width * RPG.Preferences.instance.inputScale), (int)(HelpIcon.Height * RPG.Preferences.instance.inputScale));

				BackIconPosition = new Vector2(Globals.bufferToRTViewport.X, Globals.bufferToRTViewport.Y);
				BackIconRect = new Rectangle((int)BackIconPosition.X, (int)BackIconPosition.Y, (int)(PauseIcon.Width * RPG.Preferences.instance.inputScale), (int)(PauseIcon.Height * RPG.Preferences.instance.inputScale));
			}
		}
		internal void LoadContent()
		{
			HelpIcon = RPG.Cache.System("HelpIcon");
			PauseIcon = RPG.Cache.System("PauseIcon");
			PlayIcon = RPG.Cache.System("PlayIcon");
			move = RPG.Cache.System("Move2");
			// Cell [i, j] covers x = 128·i, y = 128·j.
			move_rects = new Rectangle[4, 4];
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					move_rects[i, j] = new Rectangle(128 * i, 128 * j, 128, 128);
			content_loaded = true;
			InitializeIcons();
		}

		/// <summary>
		/// The help overlay is drawn even when override_touch_system hides the pads. The right pad
		/// is drawn only outside Fixed mode.
		/// </summary>
		internal void Draw()
		{
			if (!Globals.UIEnabled) { return; }
			if (content_loaded)
			{
				DrawHelpOverlay();
			}
			if (override_touch_system)
				return;
			if (!content_loaded) { return; }
			DrawLeftFinger();
			if (touchMode != RPG.TouchMode.Fixed)
				DrawTwoFingers();
		}

		/// <summary>
		/// Draws the base at the neutral point and the knob along the drag direction. The offset is
		/// capped at 50 unscaled pixels and then scaled. Example: a drag of 80 places the knob
		/// 50·inputScale away.
		/// </summary>
		private void DrawLeftFinger()
		{
			if (vjoypad_color[0].A <= 0) return;
			Globals.SpriteBatch.Draw(
				move,
				vjoypad_px_neutral[0], move_rects[1, 0], vjoypad_color[0],
				0.0f,
				c1, RPG.Preferences.instance.inputScale,
				SpriteEffects.None, 0.9f);

			float l = vjoypad_px_current[0].Length();
			Vector2 delta;

			if (l > 0)
				delta = Vector2.Normalize(vjoypad_px_current[0]) * Math.Min(50, l) * RPG.Preferences.instance.inputScale;
			else
				delta = Vector2.Zero;
			Globals.SpriteBatch.Draw(
				move,
				delta + vjoypad_px_neutral[0], move_rects[0, 0], vjoypad_color[0],
				0.0f,
				c1, RPG.Preferences.instance.inputScale,
				SpriteEffects.None, 1);
		}

		/// <summary>
		/// In Buttons mode, draws the two on-screen buttons at three-quarter scale, 96 scaled
		/// pixels right (B) and below (A) the right neutral point. Menu scenes shift the right
		/// button's column by one.
		/// </summary>
		private void DrawTwoFingers()
		{
			if (onScreenTouch)
			{
				jpx = 0; jpy = 2;
				if (Globals.scene.scene_type == Scene_Type.Menu) jpx++;
				Globals.SpriteBatch.Draw(
					move,
					vjoypad_px_neutral[1] + RPG.Preferences.instance.inputScale * Vector2.UnitX * 96, move_rects[jpx, jpy], vjoypad_color[1],
					0.0f, c1,
					0.75f * RPG.Preferences.instance.inputScale, SpriteEffects.None, 1);

				jpx = 3; jpy = 3;
				Globals.SpriteBatch.Draw(
					move,
					vjoypad_px_neutral[1] + RPG.Preferences.instance.inputScale * Vector2.UnitY * 96, move_rects[jpx, jpy], vjoypad_color[1],
					0.0f, c1,
					0.75f * RPG.Preferences.instance.inputScale, SpriteEffects.None, 1);
			}
            else
            {
				if (vjoypad_color[1].A > 64)
				{
					// Uses 0.8 × StickSensibility, so the indicator changes direction slightly
					// before TestStick does.
					if (vjoypad_position[1].Length() > 0.8f * StickSensibility)
					{
						if (Math.Abs(vjoypad_position[1].X) > Math.Abs(vjoypad_position[1].Y))
						{
							jpy = 2;
							if (vjoypad_position[1].X > 0)
								jpx = 2;
							else
								jpx = 0;
							if (Globals.scene.scene_type == Scene_Type.Menu) jpx++;
						}
						else
						{
							if (Globals.scene.scene_type == Scene_Type.Menu) jpx = 2;
							else jpx = 1;
							if (vjoypad_position[1].Y > 0)
								jpy = 1;
							else
								jpy = 3;
						}
					}
					else if (vjoypad_active[1])
					{
						jpx = 3; jpy = 3;
					}
					Globals.SpriteBatch.Draw(
						move,
						vjoypad_px_neutral[1], move_rects[3, 1], vjoypad_color[1],
						0.0f, c1,
						RPG.Preferences.instance.inputScale, SpriteEffects.None, 0.95f);

					Globals.SpriteBatch.Draw(
						move,
						vjoypad_px_neutral[1], move_rects[jpx, jpy], vjoypad_color[1],
						0.0f, c1,
						0.75f * RPG.Preferences.instance.inputScale, SpriteEffects.None, 1);

					// The knob offset is capped at 48 pixels and, unlike the left pad, is not
					// multiplied by inputScale.
					float right_length = vjoypad_px_current[1].Length();
					Vector2 right_delta = right_length > 0
						? Vector2.Normalize(vjoypad_px_current[1]) * Math.Min(48, right_length)
						: Vector2.Zero;
					Globals.SpriteBatch.Draw(
						move,
						right_delta + vjoypad_px_neutral[1],
						move_rects[0, 1], vjoypad_color[1],
						0.0f, c1,
						RPG.Preferences.instance.inputScale, SpriteEffects.None, 1);
				}
				else
                {
					jpx = 3; jpy = 3;
				}
			}
		}

		private void DrawHelpOverlay()
		{
			DrawHelpScreen();
			DrawOverlayCornerButtons();
			if (_sleeping < 0)
			{
				Globals.SpriteBatch.DrawString(Globals.Fonts[0], "Please wait...", 
					Vector2.One * 16,
					Color.Red, 0.0f, Vector2.Zero,
					1, SpriteEffects.None, 1);
			}
		}

		private void DrawOverlayCornerButtons()
		{
			// Corner icons are hidden entirely when tile-safe layout is required.
			if (RPG.Constants.respect_tilesafe)
				return;
			if (HelpIconColor.A > 0)
			{
				Globals.SpriteBatch.Draw(
						  HelpIcon,
						  HelpIconPosition,
						  null, HelpIconColor, 0, Vector2.Zero,
						  RPG.Preferences.instance.inputScale, SpriteEffects.None, 0);
				// Labels the help icon with the key or button that opens help for the current
				// input kind.
				switch(favoriteInput)
                {
					case RPG.InputMode.Gamepad:
                        {
							Globals.SpriteBatch.DrawString(Globals.Fonts[0], "Back",
							HelpIconPosition + new Vector2(16,12) * RPG.Preferences.instance.inputScale,
							HelpIconColor, 0.0f, Vector2.Zero, RPG.Preferences.instance.inputScale,
							SpriteEffects.None, 1);
						}
						break;
					case RPG.InputMode.Keyboard:
                        {
							Globals.SpriteBatch.DrawString(Globals.Fonts[0], "F1",
							HelpIconPosition + new Vector2(28,44) * RPG.Preferences.instance.inputScale,
							HelpIconColor, 0.0f, Vector2.Zero, RPG.Preferences.instance.inputScale,
							SpriteEffects.None, 1);
						}
						break;
					default:
						break;
				}
				// The pause or play icon appears only in scenes that can pause and only when touch
				// input is enabled.
				if (Globals.scene.can_pause && RPG.Constants.EnabledInputs.HasFlag(RPG.InputMode.Touch))
				{
					if (Globals.scene.paused)
						Globals.SpriteBatch.Draw(
						  PlayIcon,
						  BackIconPosition,
						  null, HelpIconColor, 0, Vector2.Zero,
						  RPG.Preferences.instance.inputScale, SpriteEffects.None, 0);
					else
						Globals.SpriteBatch.Draw(
						  PauseIcon,
						  BackIconPosition,
						  null, HelpIconColor, 0, Vector2.Zero,
						  RPG.Preferences.instance.inputScale, SpriteEffects.None, 0);
				}
			}
		}

		private void DrawHelpScreen()
		{
			if (!showingHelp)
				return;
			// Help closes if no input kind is chosen, since no help image matches it.
			if(favoriteInput == RPG.InputMode.None)
            {
				showingHelp = false;
				return;
			}
			// The help image is reloaded when the input mode or language changes. Once a localized
			// image has fallen back to ENG, the ENG name is compared instead, so the missing image
			// is not looked up again every frame.
			if (HelpScreen == null || 
				HelpScreen.Name != string.Format(input_help_pattern, favoriteInput.ToString(), help_screen_loc_not_found ? "ENG" : Vocab.language_abbrev))
			{
				string cont = favoriteInput.ToString();
				HelpScreen = RPG.Cache.System(string.Format(input_help_pattern, cont, Vocab.language_abbrev));
				// An empty name marks an image that could not be found, and the ENG image is used
				// instead.
				if (HelpScreen.Name == "")
				{
					HelpScreen = RPG.Cache.System(string.Format(input_help_pattern, cont, "ENG"));
					help_screen_loc_not_found = true;
				}
				else
					help_screen_loc_not_found = false;
			}
			// Fits the image inside the viewport with its aspect ratio kept and centres it.
			// Example: a 1280x720 viewport and an 800x600 image give scale_x 0.625 and scale_y
			// 0.833, so the width becomes 960 and X moves right by 160. Update reuses this
			// rectangle to map touches.
			helpPicRect = Globals.bufferToRTViewport;
			float scale_x = (float)HelpScreen.Width / (float)helpPicRect.Width;
			float scale_y = (float)HelpScreen.Height / (float)helpPicRect.Height;
			if (scale_x > scale_y)
			{
				int new_width = (int)(HelpScreen.Height / scale_x);
				helpPicRect.Y += (helpPicRect.Height - new_width) / 2;
				helpPicRect.Height = new_width;
			}
			else
			{
				int new_width = (int)(HelpScreen.Width / scale_y);
				helpPicRect.X += (helpPicRect.Width - new_width) / 2;
				helpPicRect.Width = new_width;
			}
			Globals.SpriteBatch.Draw(
							HelpScreen,
							helpPicRect,
							null, Color.White);
		}


		// Debugger
		private string gamepadToString(GamePadState pad)
		{
			return string.Format("Ts1:{0} Ts2:{1} Tr1:{2} Tr2:{3} Buttons:{4}",
				pad.ThumbSticks.Left,
				pad.ThumbSticks.Right,
				pad.Triggers.Left,
				pad.Triggers.Right,
				pad.Buttons.ToString());
		}

		/// <summary>
		/// Returns false while RUN is held or while the left stick is tilted between
		/// StickSensibility and 0.9. Example: a tilt of 0.7 gives false, while 1.0 or an idle stick
		/// gives true.
		/// </summary>
		public bool run()
		{
			float t = vjoypad_position[0].Length();
			return (!hold(Command.RUN))
					&& (!(t > StickSensibility) || !(t < 0.9f)
				);
		}
		/// <summary>
		/// Active after the watched pad has been held for holding_max_frames (the left pad in Fixed
		/// mode, otherwise the right one) or while CTRL is held.
		/// </summary>
		public bool turbo
		{
			get
			{
				bool is_turbo = false;
				if (touchMode == RPG.TouchMode.Fixed)
				{
					is_turbo |= holding_frames[0] >= holding_max_frames;
				}
				else
				{
					is_turbo |= holding_frames[1] >= holding_max_frames;
				}
				is_turbo |= hold(Command.CTRL);
				return is_turbo;
			}
		}
		public bool IsGamepadConnected { get; internal set; }

		const int rumble_buffer_size = 300;
		int rumble_buffer_index = 0;

		private int _activePlayerIndex;

		/// <summary>
		/// Writes the next frames slots, overwriting them rather than adding. frames is taken
		/// modulo the buffer size, so 300 writes nothing. Example: (1, 10) gives 0.75 for the next
		/// 10 updates.
		/// </summary>
		internal void set_rumble(float max_f, int frames)
		{
			frames %= rumble_buffer_size;
			for (int i = 1; i <= frames; i++)
			{
				rumble_buffer[(rumble_buffer_index + i) % rumble_buffer_size] = max_f * rumble_power;
			}
		}
		/// <summary>
		/// Each slot is zeroed after it is applied, so a pulse plays only once.
		/// </summary>
		internal void update_rumble()
		{
			rumble_buffer_index = (rumble_buffer_index + 1) % rumble_buffer_size;
			GamePad.SetVibration((PlayerIndex)activePlayerIndex, rumble_buffer[rumble_buffer_index], rumble_buffer[rumble_buffer_index]);
			rumble_buffer[rumble_buffer_index] = 0;
		}

		/// <summary>
		/// The first of the four pads showing Start becomes active. gamepad is left holding the
		/// last pad polled.
		/// </summary>
		internal void wait_press_start()
		{
			for (int i = 0; i < 4; i++)
			{
				gamepad = GamePad.GetState((PlayerIndex)i);
				if (gamepad.IsButtonDown(Buttons.Start))
				{
					_activePlayerIndex = i;
					return;
				}
			}
		}

		internal bool generic_back()
		{
			return click(Command.BACK);
		}

		/// <summary>
		/// Snapshot of one frame's keys, touches and pad data for recording and replay. Equals
		/// compares keys in order, packet number, analogs and touches, but not buttons.
		/// </summary>
		internal class Recorded_Input : IEquatable<Recorded_Input>
		{
			public List<TouchLocation> touches = new List<TouchLocation>();
			public Keys[] pressedKeys;
			public int packet_n;
			public long buttons;
			public float[] analogs;

			public bool Equals(Recorded_Input other)
			{
				if (pressedKeys.Length != other.pressedKeys.Length)
					return false;
				for(int i = 0; i < pressedKeys.Length; i++)
                {
					if (pressedKeys[i] != other.pressedKeys[i])
						return false;
                }
				if (packet_n != other.packet_n)
					return false;
				for(int i = 0; i < analogs.Length; i++)
                {
					if (analogs[i] != other.analogs[i])
						return false;
                }
				if (touches.Count != other.touches.Count)
					return false;
				for(int i = 0; i < touches.Count; i++)
                {
					if (!touches[i].Equals(other.touches[i]))
						return false;
                }
				return true;
			}
		}
		/// <summary>
		/// Button bits are rebuilt only when the pad's packet number differs from last_state,
		/// otherwise they are copied. The flags are distinct bits, so adding them equals OR-ing
		/// them. Analogs are always read fresh.
		/// </summary>
		internal Recorded_Input Serialize(Recorded_Input last_state)
		{
			Recorded_Input input = new Recorded_Input();
			input.pressedKeys = keyboard.GetPressedKeys();
            foreach (var t in realTouches)
            {
				input.touches.Add(t);
            }

			var padState = gamepad;
			var padInfo = gamepad;
            if (last_state == null || last_state.packet_n != padState.PacketNumber)
            {
				var buttons = (padState.DPad.Up == ButtonState.Pressed ? (long)Buttons.DPadUp : 0) +
					(padState.DPad.Down == ButtonState.Pressed ? (long)Buttons.DPadDown : 0) +
					(padState.DPad.Left == ButtonState.Pressed ? (long)Buttons.DPadLeft : 0) +
					(padState.DPad.Right == ButtonState.Pressed ? (long)Buttons.DPadRight : 0) +
					(padState.Buttons.Start == ButtonState.Pressed ? (long)Buttons.Start : 0) +
					(padState.Buttons.Back == ButtonState.Pressed ? (long)Buttons.Back : 0) +
					(padState.Buttons.LeftStick == ButtonState.Pressed ? (long)Buttons.LeftStick : 0) +
					(padState.Buttons.RightStick == ButtonState.Pressed ? (long)Buttons.RightStick : 0) +
					(padState.Buttons.LeftShoulder == ButtonState.Pressed ? (long)Buttons.LeftShoulder : 0) +
					(padState.Buttons.RightShoulder == ButtonState.Pressed ? (long)Buttons.RightShoulder : 0) +
					(padState.Buttons.BigButton == ButtonState.Pressed ? (long)Buttons.BigButton : 0) +
					(padState.Buttons.A == ButtonState.Pressed ? (long)Buttons.A : 0) +
					(padState.Buttons.B == ButtonState.Pressed ? (long)Buttons.B : 0) +
					(padState.Buttons.X == ButtonState.Pressed ? (long)Buttons.X : 0) +
					(padState.Buttons.Y == ButtonState.Pressed ? (long)Buttons.Y : 0) +
					(padInfo.IsButtonDown(Buttons.LeftThumbstickLeft) ? (long)Buttons.LeftThumbstickLeft : 0) +
					(padInfo.IsButtonDown(Buttons.LeftThumbstickRight) ? (long)Buttons.LeftThumbstickRight : 0) +
					(padInfo.IsButtonDown(Buttons.LeftThumbstickUp) ? (long)Buttons.LeftThumbstickUp : 0) +
					(padInfo.IsButtonDown(Buttons.LeftThumbstickDown) ? (long)Buttons.LeftThumbstickDown : 0) +
					(padInfo.IsButtonDown(Buttons.RightThumbstickLeft) ? (long)Buttons.RightThumbstickLeft : 0) +
					(padInfo.IsButtonDown(Buttons.RightThumbstickRight) ? (long)Buttons.RightThumbstickRight : 0) +
					(padInfo.IsButtonDown(Buttons.RightThumbstickUp) ? (long)Buttons.RightThumbstickUp : 0) +
					(padInfo.IsButtonDown(Buttons.RightThumbstickDown) ? (long)Buttons.RightThumbstickDown : 0) +
					(padInfo.IsButtonDown(Buttons.LeftTrigger) ? (long)Buttons.LeftTrigger : 0) +
					(padInfo.IsButtonDown(Buttons.RightTrigger) ? (long)Buttons.RightTrigger : 0);
				input.packet_n = gamepad.PacketNumber;
				input.buttons = buttons;
				input.analogs = new float[6] {
						padState.ThumbSticks.Left.X,
						padState.ThumbSticks.Left.Y,
						padState.ThumbSticks.Right.X,
						padState.ThumbSticks.Right.Y,
						padState.Triggers.Left,
						padState.Triggers.Right,
					};
			}
			else
            {
				input.packet_n = last_state.packet_n;
				input.buttons = last_state.buttons;
				input.analogs = new float[6] {
						padState.ThumbSticks.Left.X,
						padState.ThumbSticks.Left.Y,
						padState.ThumbSticks.Right.X,
						padState.ThumbSticks.Right.Y,
						padState.Triggers.Left,
						padState.Triggers.Right,
					};
			}
			return input;
		}

		/// <summary>
		/// While set, Update takes touches and Update_Keyboard takes pressed keys from it. Only
		/// those two parts are read here.
		/// </summary>
		Recorded_Input input_override;

		internal void deserialize(Recorded_Input recorded_Input)
		{
			input_override = recorded_Input;
		}

		/// <summary>
		/// Returns the digit of the lowest numeric-keypad key clicked this frame, or -1. This
		/// relies on NumPad0 through NumPad9 being consecutive in Keys.
		/// </summary>
		internal int keyNumClick()
		{
			for (int i = (int)Keys.NumPad0; i < (int)(Keys.NumPad9 + 1); i++)
			{
				if (keyClick((Keys)i))
					return i - (int)Keys.NumPad0;
			}
			return -1;
		}

		/// <summary>
		/// Updates the stored preference and the static mode together. onScreenTouch is true only
		/// for Buttons mode.
		/// </summary>
		internal static void set_touchMode(RPG.TouchMode newTouchMode)
		{
			RPG.Preferences.instance.touchMode = newTouchMode;
			touchMode = newTouchMode;
			onScreenTouch = (newTouchMode == RPG.TouchMode.Buttons);
		}

		/// <summary>
		/// Inactive is the default value, so arrays created by clear() start Inactive. The field
		/// initialisers use NotSet instead.
		/// </summary>
		private enum StickState
		{
			Inactive,
			Resting,
			Up,
			Down,
			Left,
			Right,
			NotSet,
			Holding,
			Moved,
		}
	}
}
