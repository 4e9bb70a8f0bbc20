/*
 * Draws a skinned nine-slice window with a vertical gradient background, a pulsing selection
 * cursor and an open/close height animation, and registers the window in the scene's window list.
 * Position, size and openness live in the base rectangle, and update_base derives the current
 * rectangle from it on each Update. The current_* and cursor_* setters shift the cached
 * destination arrays by the change instead of rebuilding them. Draw then passes those cached
 * rectangles to the shared SpriteBatch at depths derived from z. The gradient and lines textures
 * are static, built lazily and shared by all windows, while the windowskin is assigned from
 * outside.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RPG;

namespace ProjectOne
{
	// ** Window
	//####################################################################################################
	internal class Window : System.IDisposable
	{
		/// <summary>
		/// Shared skin sheet for all windows; border pieces are cut from its 64x64 region at (64,0)
		/// and cursor pieces from its 32x32 region at (64,64).
		/// </summary>
		public static Texture2D windowskin;

		public TransitionBehaviour transitionBehav = TransitionBehaviour.none;
		public Rectangle contents;
		/// <summary>
		/// Assigning a rectangle goes through the four cursor setters, so the cached cursor
		/// destinations move and resize with it; reading returns the stored value.
		/// </summary>
		public Rectangle cursor_rect
		{
			get => _cursor_rect;
			set { cursor_X = value.X; cursor_Y = value.Y; cursor_Width = value.Width; cursor_Height = value.Height; }
		}
		private Rectangle _cursor_rect;
		public bool active;
		public bool visible;
		public bool pause;
		public Rectangle current_rectangle { get{ return _current_rectangle; } }
		public Rectangle rectangle;
		private Rectangle _current_rectangle;

		/// <summary>
		/// Spacing between the content depth and each helper layer; the values below are only
		/// offsets until z is assigned, which rebases them around layer_content.
		/// </summary>
		protected const float layer_delta = 0.0005f;
		protected float layer_gradient = -2;
		protected float layer_border = -1;
		protected float layer_content = 0;
		protected float layer_gauge1 = +1;
		protected float layer_gauge2 = +2;
		protected float layer_gauge3 = +3;
		protected float layer_icons = +4;
		protected float layer_faces = +5;
		protected float layer_chars = +6;
		protected float layer_text = +8;
		protected float layer_cursor = +9;


		/// <summary>
		/// Moves both the base and the current position at once, so the border and cursor
		/// destinations shift right away rather than on the next update_base.
		/// </summary>
		public void setXY(int x, int y)
		{
			rectangle.X = x;
			rectangle.Y = y;
			current_X = x;
			current_Y = y;
		}

		/// <summary>
		/// Unlike setXY, the setter only moves the base rectangle; the drawn position follows on
		/// the next update_base call from Update, UpdateTransition or openness.
		/// </summary>
		public Point topLeftPoint
		{
			get => new Point(rectangle.X, rectangle.Y);
			set
			{
				rectangle.X = value.X;
				rectangle.Y = value.Y;
			}
		}

		/// <summary>
		/// Disposes the shared textures and clears them; the gradient and lines getters rebuild
		/// theirs lazily, but windowskin stays null until it is assigned again.
		/// </summary>
		internal static void destroy()
		{
			MC.Dispose(windowskin);
			MC.Dispose(_gradient);
			MC.Dispose(_lines);
			windowskin = null;
			_gradient = null;
			_lines = null;
		}

		public int _z = 0;
		/// <summary>
		/// Maps z to a depth slot and offsets every helper layer from it, for example z = 100 gives
		/// layer_content 0.4, layer_gradient 0.399 and layer_cursor 0.4045.
		/// </summary>
		public int z
		{
			get => _z;
			set
			{
				_z = value;
				// Content layers
				layer_content = (z * 10) / 2500f;

				// Helper layers
				layer_gradient = layer_content - 2 * layer_delta;
				layer_border = layer_content - 1 * layer_delta;
				layer_gauge1 = layer_content + 1 * layer_delta;
				layer_gauge2 = layer_content + 2 * layer_delta;
				layer_gauge3 = layer_content + 3 * layer_delta;
				layer_icons = layer_content + 4 * layer_delta;
				layer_faces = layer_content + 5 * layer_delta;
				layer_chars = layer_content + 6 * layer_delta;
				layer_text = layer_content + 8 * layer_delta;
				layer_cursor = layer_content + 9 * layer_delta;
			}
		}

		public Color _color = Color.White;
		/// <summary>
		/// Writes the same value to all four channels, so tinting by this color dims the RGB along
		/// with the alpha.
		/// </summary>
		public byte opacity { get => _color.A; set => _color.B = _color.G = _color.R = _color.A = value; }

		public Color _backColor = Color.White;
		/// <summary>
		/// Sets the gradient tint to a grey of the given level and also copies the alpha into the
		/// border color, so both fade together.
		/// </summary>
		public byte back_opacity
		{
			get => _backColor.A;
			set
			{
				_backColor.R = _backColor.G = _backColor.B = _backColor.A = value;
				_borderColor.A = value;
			}
		}

		private int _openness = 255;
		/// <summary>
		/// 255 is fully open; lower values shrink the drawn height around the vertical center, for
		/// example height 200 at openness 128 is drawn 100 pixels tall, starting 50 pixels below
		/// the top.
		/// </summary>
		public int openness
		{
			get => _openness;
			set
			{
				_openness = value;
				// Assume that base rectangles are already final, compute only
				update_base();
			}
		}

		/// <summary>
		/// Taken from the static normalFontColor when the window is created; later changes to the
		/// static do not reach it.
		/// </summary>
		internal Color fontColor = normalFontColor;
		private Color cursorColor = Color.White;

		/// <summary>
		/// When true, new windows skip adding themselves to the upcoming scene's window list.
		/// </summary>
		public static bool suppress_scene_handling = false;

		/// <summary>DEBUG new Window system</summary>
		public Window()
		{
			// This form leaves initialize to the caller, so the rectangles stay zero until a
			// subclass calls it.
			if (!suppress_scene_handling)
				Globals.new_scene.all_windows.Add(this);
		}

		public Window(Rectangle viewport)
		{
			initialize(viewport);
			if (!suppress_scene_handling)
				Globals.new_scene.all_windows.Add(this);
		}

		/// <summary>
		/// Nine-slice destinations stored as offsets: index 0 is the center, and 1 to 8 run
		/// clockwise from the top-left corner. The current_X, current_Y, current_Width and
		/// current_Height setters add the current rectangle into these, so X 100 and width 200 give
		/// a center X of 112 and width of 176, and a right column X of 288.
		/// </summary>
		Rectangle[] win_destinations = new Rectangle[9] {
			new Rectangle(12, 12, -24, -24), new Rectangle(0, 0, 12, 12), new Rectangle(12, 0, -24, 12), new Rectangle(-12, 0, 12, 12),
			new Rectangle(-12, 12, 12, -24), new Rectangle(-12, -12, 12, 12), new Rectangle(12, -12, -24, 12), new Rectangle(0, -12, 12, 12),
			new Rectangle(0, 12, 12, -24),
		};

		/// <summary>
		/// Same layout for the cursor with a 6-pixel border; the cursor setters add the cursor
		/// rectangle and the current X and Y setters add the window position, so the cursor is
		/// placed relative to the window.
		/// </summary>
		Rectangle[] cursor_destinations = new Rectangle[9] {
			new Rectangle(6, 6, -12, -12), new Rectangle(0, 0, 6, 6), new Rectangle(6, 0, -12, 6), new Rectangle(-6, 0, 6, 6),
			new Rectangle(-6, 6, 6, -12), new Rectangle(-6, -6, 6, 6), new Rectangle(6, -6, -12, 6), new Rectangle(0, -6, 6, 6),
			new Rectangle(0, 6, 6, -12),
		};

		public Color _borderColor = borderColor;
		public bool hideCursor;

		/// <summary>
		/// Cursor brightness, recomputed by Update and written into cursorColor on each
		/// DrawBackGround.
		/// </summary>
		internal byte cursorAlpha;
		protected int t;

		/// <summary>DEBUG new Window system</summary>
		public virtual void initialize(Rectangle viewport)
		{
			// The base rectangle must be set before update_base, which derives the current
			// rectangle and destinations from it.
			rectangle = viewport;
			// Update to set current rect.
			update_base();
			visible = true;
			active = true;
		}

		/// <summary>DEBUG new Window system</summary>
		public virtual void Dispose()
		{
			// Removes the window only if the current scene lists it; with no scene, or when it is
			// already removed, nothing happens.
			if (Globals.scene != null && Globals.scene.all_windows.Contains(this))
			{
				Globals.scene.all_windows.Remove(this);
			}
		}

		private static Texture2D _gradient;
		internal static Texture2D gradient
		{
			get
			{
				if (_gradient == null)
					RemakeGradient();
				return _gradient;
			}
		}

		public static void RemakeGradient()
		{
			RemakeGradient(false);
		}

		/// <summary>
		/// With force, the old texture is disposed and replaced; otherwise a live texture is reused
		/// and only its pixels are rewritten, so calling this after the gradient options change
		/// recolors every window.
		/// </summary>
		public static void RemakeGradient(bool force)
		{
			if (force)
			{
				MC.Dispose(_gradient);
				_gradient = null;
			}

			if (_gradient == null || _gradient.IsDisposed)
			{
				_gradient = TextureFactory.MakeTexture(Globals.Device, 1, 128, "Window.RemakeGradient");
				_gradient.Name = "Gradient";
			}
			Vector4 low = Globals.game_options.LowGradientc.ToVector4();
			Vector4 hi = Globals.game_options.HiGradientc.ToVector4();
			Color[] data = new Color[128];
			for (int i = 0; i < 128; i++)
			{
				// Row 0 is the high color and each row moves 1/128 toward the low color, so row
				// 127 is 127/128 of the way and the low color itself is never reached.
				data[i] = new Color(Vector4.Lerp(hi, low, i / 128f));
			}
			_gradient.SetData<Color>(data);
		}

		/// <summary>DEBUG new Window system</summary>
		private void update_base()
		{
			// Height is animated per openness
			current_Height = (int)(rectangle.Height * (openness / 255f));
			// Width remains the same
			current_Width = rectangle.Width;
			// X and Y positions depend on current height and Width and shift accordingly so that
			// window base stays the same throughout transition besides openness.
			current_X = rectangle.X;
			// Uses the height just written by current_Height, so the height must be set before
			// this line; the open part stays centered on the base rectangle.
			current_Y = rectangle.Y + (rectangle.Height - _current_rectangle.Height) / 2;
		}

		/// <summary>DEBUG new Window system</summary>
        public virtual void Update()
		{
            t = (t + 1) % int.MaxValue; // Just prevent overflowing
			if (active)
			{
				// Triangle wave with a period of 125 frames: t = 50 gives temp 200 and alpha 200,
				// and t = 70 gives temp 280 and alpha 220, so alpha climbs to 248 and falls back.
				// Inactive windows show the cursor at full strength.
				int temp = (t * 4) % 500;
				cursorAlpha = (byte)(temp < 250 ? temp : 500 - temp);
			}
			else
			{
				cursorAlpha = 255;
			}

            // Runs every frame, so changes made through rectangle or topLeftPoint reach the drawn
            // rectangle.
            update_base();
		}

		private static Texture2D _lines;
		private static Texture2D lines
		{
			get
			{
				if (_lines == null)
					RemakeLines();
				return _lines;
			}
		}

		public static void RemakeLines()
		{
			if (_lines == null || _lines.IsDisposed)
			{
				_lines = TextureFactory.MakeTexture(Globals.Device, 16, 16, "Window.RemakeLines");
			}
			Color[] data = new Color[16 * 16];
			for (int i = 0; i < 16 * 16; i++)
			{
				// Builds horizontal stripes one pixel high: i / 16 is the row, even rows are
				// transparent and odd rows white.
				data[i] = (i / 16) % 2 == 0 ? Color.Transparent : Color.White;
			}
			_lines.SetData<Color>(data);
		}


		/// <summary>DEBUG new Window system</summary>
		public virtual void Draw()
		{
			DrawBackGround();
		}

		protected void DrawBackGround()
		{
			// Nothing is drawn while the open height is 16 pixels or less, which hides the window
			// at the start and end of an openness animation.
			if (!visible || _current_rectangle.Height <= 16)
				return;
			// The gradient is stretched over the whole current rectangle and tinted by the back
			// color; the border is skipped along with it when either opacity is zero.
			if (opacity > 0 && _backColor.A > 0)
			{
				Globals.SpriteBatch.Draw(gradient, _current_rectangle, null, _backColor, 0, Vector2.Zero, SpriteEffects.None, layer_gradient);
				Draw_Border();
			}

			// The cursor does not depend on the background opacities; only hideCursor or a
			// zero-width cursor rectangle hides it.
			if (!hideCursor && cursor_rect.Width != 0)
			{
				cursorColor.R = cursorColor.G = cursorColor.B = cursorColor.A = cursorAlpha;
				Draw_Cursor(layer_content + 9 * layer_delta);
			}
			
		}

		public static Rectangle backGroundSkin = new Rectangle(0, 0, 64, 64);
		public static Rectangle backGroundLines = new Rectangle(0, 64, 64, 64);

		public static Rectangle borderLineU = new Rectangle(72, 0, 40, 8);
		public static Rectangle borderLineUL = new Rectangle(64, 0, 8, 8);
		public static Rectangle borderLineL = new Rectangle(64, 8, 8, 40);

		private static Rectangle window_source = new Rectangle(64, 0, 64, 64);
		private static Rectangle[] window_sources = new Rectangle[9] {
			new Rectangle(window_source.Left + 12, window_source.Top + 12, window_source.Width - 24, window_source.Height - 24), new Rectangle(window_source.Left, window_source.Top, 12, 12), new Rectangle(window_source.Left + 12, window_source.Top, window_source.Width - 24, 12), new Rectangle(window_source.Right - 12, window_source.Top, 12, 12),
			new Rectangle(window_source.Right - 12, window_source.Top + 12, 12, window_source.Height - 24), new Rectangle(window_source.Right - 12, window_source.Bottom - 12, 12, 12), new Rectangle(window_source.Left + 12, window_source.Bottom - 12, window_source.Width - 24, 12), new Rectangle(window_source.Left, window_source.Bottom - 12, 12, 12),
			new Rectangle(window_source.Left, window_source.Top + 12, 12, window_source.Height - 24)
		};
		public static Color borderColor = Color.White;


		internal void Draw_Border()
		{
			if (_borderColor.A > 0)
			{
				// Starts at 1, so only the eight border pieces are drawn and the gradient shows
				// through where slice 0 would be.
				for (int i = 1; i < window_sources.Length; i++)
				{
					Globals.SpriteBatch.Draw(windowskin, win_destinations[i], window_sources[i], _borderColor, 0, Vector2.Zero, SpriteEffects.None, layer_border);
				}
			}
		}

		private static Rectangle cursor_source = new Rectangle(64, 64, 32, 32);
		private static Rectangle[] cursor_sources = new Rectangle[9] {
			new Rectangle(cursor_source.Left + 6, cursor_source.Top + 6, cursor_source.Width - 12, cursor_source.Height - 12), new Rectangle(cursor_source.Left, cursor_source.Top, 6, 6), new Rectangle(cursor_source.Left + 6, cursor_source.Top, cursor_source.Width - 12, 6), new Rectangle(cursor_source.Right - 6, cursor_source.Top, 6, 6),
			new Rectangle(cursor_source.Right - 6, cursor_source.Top + 6, 6, cursor_source.Height - 12), new Rectangle(cursor_source.Right - 6, cursor_source.Bottom - 6, 6, 6), new Rectangle(cursor_source.Left + 6, cursor_source.Bottom - 6, cursor_source.Width - 12, 6), new Rectangle(cursor_source.Left, cursor_source.Bottom - 6, 6, 6),
			new Rectangle(cursor_source.Left, cursor_source.Top + 6, 6, cursor_source.Height - 12)
		};
		const int win_border = 12;
		const int background_border = 2;
		const int cursor_border = 6;



		internal void Draw_Cursor(float layer)
		{
			// Unlike the border, all nine cursor slices are drawn, with the center first.
			Globals.SpriteBatch.Draw(windowskin, cursor_destinations[0], cursor_sources[0], cursorColor, 0, Vector2.Zero, SpriteEffects.None, layer_cursor);
			for (int i = 1; i < cursor_sources.Length; i++)
			{
				Globals.SpriteBatch.Draw(windowskin, cursor_destinations[i], cursor_sources[i], cursorColor, 0, Vector2.Zero, SpriteEffects.None, layer_cursor);
			}
		}




		private void fill(Texture2D tex, Rectangle destination, Rectangle source, float linesLayer)
		{
			fill(tex, destination, source, linesLayer, Color.White);
		}

 		/// <summary>
 		/// Tiles source over destination: any entry larger than its source is replaced by
 		/// source-sized pieces, clipped at the right and bottom edges. For example, a 64x64 source
 		/// over a 150x70 area gives columns 64, 64 and 22 wide and rows 64 and 6 tall, six pieces
 		/// in all.
 		/// </summary>
 		private void fill(Texture2D tex, Rectangle destination, Rectangle source, float linesLayer, Color color)
		{
			List<Rectangle> destinations = new List<Rectangle>() { destination };
			List<Rectangle> sources = new List<Rectangle>() { source };
			List<Color> colors = new List<Color>() { color };

			for (int i = 0; i < sources.Count; i++)
			{
				if (sources[i].Width < destinations[i].Width || sources[i].Height < destinations[i].Height)
				{
					Rectangle toAdd = new Rectangle(0, 0, sources[i].Width, sources[i].Height);
					toAdd.X = destinations[i].X;
					// Source width and height are expected to be positive; with zero the position
					// would never advance.
					while (toAdd.X < destinations[i].Right)
					{
						toAdd.Y = destinations[i].Y;
						while (toAdd.Y < destinations[i].Bottom)
						{
							// Pieces are inserted right after the entry being split, then that
							// entry is removed and i stepped back, so the loop next examines the
							// first piece, which already fits.
							sources.Insert(i + 1, sources[i]);
							toAdd.Width = Math.Min(sources[i].Width, destinations[i].Right - toAdd.X);
							toAdd.Height = Math.Min(sources[i].Height, destinations[i].Bottom - toAdd.Y);
							destinations.Insert(i + 1, toAdd);
							colors.Insert(i + 1, colors[i]);

							toAdd.Y += toAdd.Height;
						}
						// toAdd.Width still holds the last clipped width, which depends only on X
						// and so matches the whole column.
						toAdd.X += toAdd.Width;
					}
					// destroy big chunk
					sources.RemoveAt(i);
					destinations.RemoveAt(i);
					colors.RemoveAt(i);
					i--;
				}
			}

			for (int i = 0; i < sources.Count; i++)
			{
				Globals.SpriteBatch.Draw(tex, destinations[i], sources[i], colors[i]);
			}
		}

		/// <summary>Normal (enabled and not selected) font color.</summary>
		public static Color normalFontColor
		{
			get => _fontColor;
			set
			{
				_fontColor = value;
				// The disabled color halves every channel including alpha, so white becomes (127,
				// 127, 127, 127).
				disabledFontColor = new Color(_fontColor.R / 2, _fontColor.G / 2, _fontColor.B / 2, _fontColor.A / 2);
			}
		}

		private static Color _fontColor = Color.White;
		/// <summary>Disabled (but selected) font color.</summary>
		public static Color disabledFontColor = new Color(128, 128, 128, 255);

		public Vector2 oPos;
		
		/// <summary>
		/// Setting a target also snapshots the current base position as the start, so it must be
		/// assigned before the transition timer begins.
		/// </summary>
		public Point target { 
			get => _target;
			set
			{
				_target = value;
				_start = new Point(rectangle.X, rectangle.Y);
			}
		}

		public Point targetIn = new Point(-1,-1);

		private Point _target;
		private Point _start;

		/// <summary>
		/// Moves linearly from the snapshot start to the target as transitionTimer goes from 0 to
		/// 1, so start (0, 0), target (100, 40) and 0.5 give (50, 20); with no transition behaviour
		/// only update_base runs.
		/// </summary>
		internal void UpdateTransition(float transitionTimer)
		{
			if (transitionBehav != TransitionBehaviour.none)
			{
				int x = (int)MathHelper.Lerp(_start.X, _target.X, transitionTimer);
				int y = (int)MathHelper.Lerp(_start.Y, _target.Y, transitionTimer);
				setXY(x, y);
			}
			
			update_base();
		}

		/// <summary>
		/// Forces the gradient texture to be disposed and rebuilt.
		/// </summary>
		public static void InvalidateRTs()
		{
			RemakeGradient(true);
		}

		/// <summary>
		/// Transition methods
		/// </summary>
		#region adjustment functions
		public int current_X
		{
			set
			{
				// Each position setter subtracts the old offset from every cached destination and
				// adds the new one, so the arrays keep their relative layout; an unchanged value
				// leaves them untouched.
				if (_current_rectangle.X != value)
				{
					for (int i = 0; i < win_destinations.Length; i++)
						win_destinations[i].X -= _current_rectangle.X;
					for (int i = 0; i < cursor_destinations.Length; i++)
						cursor_destinations[i].X -= _current_rectangle.X;
					_current_rectangle.X = value;
					for (int i = 0; i < win_destinations.Length; i++)
						win_destinations[i].X += _current_rectangle.X;
					for (int i = 0; i < cursor_destinations.Length; i++)
						cursor_destinations[i].X += _current_rectangle.X;
				}
			}
		}

		public int current_Y
		{
			set
			{
				if (_current_rectangle.Y != value)
				{
					for (int i = 0; i < win_destinations.Length; i++)
						win_destinations[i].Y -= _current_rectangle.Y;
					for (int i = 0; i < cursor_destinations.Length; i++)
						cursor_destinations[i].Y -= _current_rectangle.Y;
					_current_rectangle.Y = value;
					for (int i = 0; i < win_destinations.Length; i++)
						win_destinations[i].Y += _current_rectangle.Y;
					for (int i = 0; i < cursor_destinations.Length; i++)
						cursor_destinations[i].Y += _current_rectangle.Y;
				}
			}
		}

		/// <summary>
		/// Moves only the cursor slices, relative to the window position already added into them.
		/// </summary>
		public int cursor_X
		{
			set
			{
				if (_cursor_rect.X != value)
				{
					for (int i = 0; i < cursor_destinations.Length; i++)
						cursor_destinations[i].X -= _cursor_rect.X;
					_cursor_rect.X = value;
					for (int i = 0; i < cursor_destinations.Length; i++)
						cursor_destinations[i].X += _cursor_rect.X;
				}
			}
		}

		public int cursor_Y
		{
			set
			{
				if (_cursor_rect.Y != value)
				{
					for (int i = 0; i < cursor_destinations.Length; i++)
						cursor_destinations[i].Y -= _cursor_rect.Y;
					_cursor_rect.Y = value;
					for (int i = 0; i < cursor_destinations.Length; i++)
						cursor_destinations[i].Y += _cursor_rect.Y;
				}
			}
		}

		/// <summary>
		/// Changes only the slices that span or follow the height: the center and side edges grow,
		/// and the bottom row moves down.
		/// </summary>
		public int current_Height
		{
			set
			{
				if (_current_rectangle.Height != value)
				{
					// Destination adjust
					win_destinations[0].Height -= _current_rectangle.Height;
					win_destinations[4].Height -= _current_rectangle.Height;
					win_destinations[8].Height -= _current_rectangle.Height;
					win_destinations[5].Y -= _current_rectangle.Height;
					win_destinations[6].Y -= _current_rectangle.Height;
					win_destinations[7].Y -= _current_rectangle.Height;
					// Set height
					_current_rectangle.Height = value;
					// Destination adjust
					win_destinations[0].Height += _current_rectangle.Height;
					win_destinations[4].Height += _current_rectangle.Height;
					win_destinations[8].Height += _current_rectangle.Height;
					win_destinations[5].Y += _current_rectangle.Height;
					win_destinations[6].Y += _current_rectangle.Height;
					win_destinations[7].Y += _current_rectangle.Height;
				}
			}
		}

		/// <summary>
		/// Width changes stretch the center and the top and bottom edges, and move the right
		/// column.
		/// </summary>
		public int current_Width
		{
			set
			{
				if (_current_rectangle.Width != value)
				{
					// Destination adjust
					win_destinations[0].Width -= _current_rectangle.Width;
					win_destinations[2].Width -= _current_rectangle.Width;
					win_destinations[6].Width -= _current_rectangle.Width;
					win_destinations[3].X -= _current_rectangle.Width;
					win_destinations[4].X -= _current_rectangle.Width;
					win_destinations[5].X -= _current_rectangle.Width;
					// Set width
					_current_rectangle.Width = value;
					// Destination adjust
					win_destinations[0].Width += _current_rectangle.Width;
					win_destinations[2].Width += _current_rectangle.Width;
					win_destinations[6].Width += _current_rectangle.Width;
					win_destinations[3].X += _current_rectangle.Width;
					win_destinations[4].X += _current_rectangle.Width;
					win_destinations[5].X += _current_rectangle.Width;
				}
			}
		}

		public int cursor_Height
		{
			set
			{
				// Reads the old height through cursor_rect before _cursor_rect is written, so the
				// subtraction uses the previous value.
				if (cursor_rect.Height != value)
				{
					// Destination adjust
					cursor_destinations[0].Height -= cursor_rect.Height;
					cursor_destinations[4].Height -= cursor_rect.Height;
					cursor_destinations[8].Height -= cursor_rect.Height;
					cursor_destinations[5].Y -= cursor_rect.Height;
					cursor_destinations[6].Y -= cursor_rect.Height;
					cursor_destinations[7].Y -= cursor_rect.Height;
					// Set height
					_cursor_rect.Height = value;
					// Destination adjust
					cursor_destinations[0].Height += cursor_rect.Height;
					cursor_destinations[4].Height += cursor_rect.Height;
					cursor_destinations[8].Height += cursor_rect.Height;
					cursor_destinations[5].Y += cursor_rect.Height;
					cursor_destinations[6].Y += cursor_rect.Height;
					cursor_destinations[7].Y += cursor_rect.Height;
				}
			}
		}

		public int cursor_Width
		{
			set
			{
				if (cursor_rect.Width != value)
				{
					// Destination adjust
					cursor_destinations[0].Width -= cursor_rect.Width;
					cursor_destinations[2].Width -= cursor_rect.Width;
					cursor_destinations[6].Width -= cursor_rect.Width;
					cursor_destinations[3].X -= cursor_rect.Width;
					cursor_destinations[4].X -= cursor_rect.Width;
					cursor_destinations[5].X -= cursor_rect.Width;
					// Set width
					_cursor_rect.Width = value;
					// Destination adjust
					cursor_destinations[0].Width += cursor_rect.Width;
					cursor_destinations[2].Width += cursor_rect.Width;
					cursor_destinations[6].Width += cursor_rect.Width;
					cursor_destinations[3].X += cursor_rect.Width;
					cursor_destinations[4].X += cursor_rect.Width;
					cursor_destinations[5].X += cursor_rect.Width;
				}
			}
		}
		#endregion
	}
}
