/*
 * Shows event dialogue one character per frame, in a window docked at the top, middle or bottom of
 * the screen or sized as a speech bubble over the player. Update runs a per-frame state machine in
 * a fixed priority: count down wait_count, then handle the pause prompt, a choice, number entry,
 * the next character of `text`, and finally open or close the window. start_message flattens
 * Globals.game_message.texts into `text` with '\0' line ends. update_message turns characters and
 * control codes into positioned items in textToDraw, finish_message picks the end state, and
 * terminate_message clears the shared message once input ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;


namespace ProjectOne
{
	class Window_Message : Window_Selectable
	{
		private Regex getChar = new Regex(@"[\S\s]");
		/// <summary>
		/// Source rectangle of the pause arrow in the windowskin; input_pause moves it between four
		/// frames.
		/// </summary>
		Rectangle small_arrow_rectangle = new Rectangle(97, 64 + 1, 14, 14);

		private const int MAX_LINE = 4;
		// Standard message window: full 544-pixel width, four 24-pixel lines plus borders (288 + 128 = 416).
		private const int WIDTH = Globals.mapStdWidth, WINDOW_SIZE = 128;
		private static class GAME_RESOLUTION { public const int WIDTH = Globals.mapStdWidth, HEIGHT = Globals.mapStdHeight; }

		/// <summary>
		/// Layout code read by reset_window: 0 top, 1 middle, 2 bottom, 4 speech bubble.
		/// </summary>
		private int position = 2;  //Position for the window
		public static Texture2D dimBackground;
		protected string text;
		/// <summary>
		/// Lines finished on the current page; reaching MAX_LINE with text left forces a page
		/// pause.
		/// </summary>
		private int line_count = 0;
		/// <summary>
		/// Updates to skip before input or text is handled; set by the '\x03' and '\x04' codes and
		/// by finish_message.
		/// </summary>
		public int wait_count;
		/// <summary>
		/// 0 draws the framed window, 1 the frame plus a dim overlay, any other value text only.
		/// </summary>
		private int background = 0;
		//Flags
		private bool show_fast = false;  
		/// <summary>
		/// Set by '\x06' and cleared by '\x07'; while set, update_message stops after one character
		/// even when fast display is on.
		/// </summary>
		private bool line_show_fast = false;  
		/// <summary>
		/// Set by '\x08': the message closes by itself when the text runs out instead of waiting
		/// for a key.
		/// </summary>
		private bool pause_skip = false; 

		private Window_Gold gold_window;
		/// <summary>
		/// True after a '\0' line end, so the next glyph or icon starts again at x 0.
		/// </summary>
		private bool nextLine;

		//For translation zoom
		public bool big_choices = false;

		public Window_Message()
		{
			// Default window has a gold window and normal-size text.
			this.initialize(true, false);
		}
		public Window_Message(bool has_gold_window, bool large_text)
		{
			this.initialize(has_gold_window, large_text);
		}

		public void initialize(bool has_gold_window, bool large_text)
		{
			big_choices = large_text;
			// Large text adds 2 * WLH of height (WLH / 2 * 4).
			int window_height = WINDOW_SIZE + (big_choices ? WLH / 2 * 4 : 0);
			base.initialize(new Rectangle(0, 288, 544, window_height));
			this.z = 190;
			active = false;
			index = -1;
			// The window starts fully closed; Update opens it once a message is queued.
			this.openness = 0;
			this.opening = false;
			this.closing = false;
			this.text = null;
			this.contents_x = 0;
			this.contents_y = 0;
			this.line_count = 0;
			wait_count = 0;
			background = 0;
			position = 2;
			show_fast = false;
			line_show_fast = false;
			pause_skip = false;
			if (has_gold_window == true)
			{
				this.create_gold_window();
			}
			
			create_back_sprite();
		}

		public override void Dispose()
		{
			base.Dispose();
			if (gold_window != null)
			{
				this.dispose_gold_window();
			}
			this.dispose_back_sprite();
		}

		public override void Update()
		{
			base.Update();
			this.update_gold_window();
			this.update_back_sprite();
			this.update_show_fast();
			update_translation();

			// Nothing advances while the open or close animation runs.
			if (!this.opening && !this.closing)
			{
				if (wait_count > 0)
				{
					wait_count--;
				}
				else if (pause)
				{
					this.input_pause();
				}
				else if (active)
				{
					this.input_choice();
				}
				else if (Globals.game_message.num_input_variable_id > 0 && number_text != null)
				{
					this.start_number_input();
				}
				else if (this.text != null)
				{
					this.update_message();
				}
				else if (this.@continue)
				{
					this.start_message();
					this.open();
					Globals.game_message.visible = true;
				}
				else if (!(this is Window_BattleMessage) || ((Window_BattleMessage)this).lines.Count == 0)
				{
					this.close();
					// visible stays true only if close() actually started closing.
					Globals.game_message.visible = closing;
				}
			}
			// Battle message windows manage their own visibility.
			if (!(this is Window_BattleMessage))
				this.visible = Globals.game_message.visible;
		}

		private void update_translation()
		{
		}

		//create_gold_window
		public void create_gold_window()
		{
			gold_window = new Window_Gold(WIDTH - 160, 0);
			gold_window.visible = false;
		}

		//------------------------------------------------------------------------
		//- create_back_sprite.
		//------------------------------------------------------------------------
		public void create_back_sprite()
		{

		}

		//------------------------------------------------------------------------
		//- dispose_gold_window.
		//------------------------------------------------------------------------
		public void dispose_gold_window()
		{
			if (gold_window != null)
			{
				gold_window.Dispose();
			}
		}

		//------------------------------------------------------------------------
		//- dispose_back_sprite.
		//------------------------------------------------------------------------
		public void dispose_back_sprite()
		{
		}

		//------------------------------------------------------------------------
		//- update_gold_window.
		//------------------------------------------------------------------------
		public void update_gold_window()
		{
			if (gold_window != null)
			{
				gold_window.Update();
			}
		}
		public void update_back_sprite()
		{
		}
		public void update_show_fast()
		{
			// Fast display turns off while a pause prompt shows or the window is not fully open.
			if (pause || (openness < 255))
			{
				this.show_fast = false;
			} else if (Globals.Input.click(Command.ACCEPT) && (wait_count < 2))
			{
				if (Globals.scene is Scene_Adv)
				{
					show_fast = false;
					return;
				}
				this.show_fast = true;
			}
			else if (!Globals.Input.press(Command.ACCEPT))
			{
				this.show_fast = false;
			}
			// Together with the decrement in Update, waits run at double speed: a 60-frame '\x04'
			// pause lasts about 30 Updates while ACCEPT is held.
			if (show_fast && (wait_count > 0))
			{
				wait_count--;
			}
		}
		/// <summary>
		/// True when text is queued and the window can show it as is. An open window (outside
		/// battle) whose background or position differs returns false, so Update closes it first;
		/// once openness reaches 0 the layout checks are skipped and the new message opens.
		/// </summary>
		public bool @continue {
			get
			{
				if ((Globals.game_message.texts == null) || (Globals.game_message.texts.Count == 0))
				{
					return false;
				}
				if (openness > 0)
				{
					if ((Globals.game_temp == null) || !Globals.game_temp.in_battle)
					{
						if (background != Globals.game_message.background)
						{
							return false;
						}
						if (position != Globals.game_message.position)
						{
							return false;
						}
					}
				}
				return true;
			}
		}

		//The big method that does it all.
		public void start_message()
		{
			this.text = "";
			int num = 0;
			// Counts '\0' characters already inside a text entry, so num tracks how many lines
			// precede entry i.
			Regex r = new Regex("\0");
			List<string> list = Globals.game_message.texts;
			for (int i = 0; i < list.Count; i++)
			{
				// Lines from choice_start on get a four-space indent, except in bubble mode.
				// Example: choice_start 2 and texts A, B, Yes, No build "A\0B\0    Yes\0    No\0".
				if ((num >= Globals.game_message.choice_start) && (Globals.game_message.position != 4))
				{
					this.text = this.text + "    ";
				}
				if (!String.IsNullOrWhiteSpace(list[i]))
				{
					//Extra count for choice padding.
					MatchCollection chars = r.Matches(list[i]);
					num += chars.Count;
				}
				//Extra count for the padding of the " " added before and after.
				num += 1;
				this.text = this.text + list[i] + "\0";
			}
			// One selectable item per choice.
			this.item_max = Globals.game_message.choice_max;
			this.reset_window();
			// new_page calls reset_window again and starts an empty textToDraw.
			this.new_page();
			Globals.game_message.update();
		}

		public void new_page()
		{
			reset_window();
			this.textToDraw = new List<MessageItem>();
			// In the bubble layout (position 4), the contents offsets set by
			// place_window_small_over are kept.
			if (position < 4)
			{
				if (Globals.game_message.face_name == "")
				{
					this.contents_x = (0);
				}
				else
				{
					// With a face the text starts 112 pixels right of the face.
					index = Globals.game_message.face_index;
					this.contents_x = (0 + 112);
				}
				this.contents_y = 0;
			}
			this.line_count = 0;
			nextLine = false;
			this.show_fast = false;
			this.line_show_fast = false;
			this.pause_skip = false;
			fontColor = this.text_color(0);
		}
		public void new_line()
		{
			this.line_count++;
			this.line_show_fast = false;
		}
		public void convert_special_characters()
		{
			//Not used
		}
		public void reset_window()
		{
			// Called from start_message and new_page; without a current message the layout is left
			// unchanged.
			if (Globals.game_message == null)
				return;

			this.background = Globals.game_message.background;
			this.position = Globals.game_message.position;
			if (this.background == 0)
			{
				this.opacity = 255;
			}
			else
			{
				this.opacity = 0;
			}
			if (!(Globals.scene is Scene_Battle)) {
				// In battle only the Y moves: 0, 144 or 288 for positions 0 to 2.
				int window_height = WINDOW_SIZE + (big_choices ? WLH / 2 * 4 : 0);
				switch (position) {
					//MSGPOS_UP
					case 0:
						setXY(0, 0);
						rectangle.Width = WIDTH;
						rectangle.Height = window_height;
						break;
					//MSGPOS_MIDDLE
					case 1:
						setXY(0, GAME_RESOLUTION.HEIGHT / 2 - window_height / 2);
						rectangle.Width = WIDTH;
						rectangle.Height = window_height;
						break;
					//MSGPOS_DOWN
					case 2:
						// Bottom position: the window's bottom edge meets the screen bottom.
						setXY(0, GAME_RESOLUTION.HEIGHT / 1 - window_height);
						rectangle.Width = WIDTH;
						rectangle.Height = window_height;
						break;
					case 4:
						// Bubble mode resizes the window to the text and rewrites `text` with
						// padding.
						this.reset_window_small_over();
						break;
				}
			}
			else {
				switch (this.position) {
					case 0:
						this.rectangle.Y = 0;
						break;
					case 1:
						this.rectangle.Y = 144;
						break;
					case 2:
						this.rectangle.Y = 288;
						break;
				}
			}
		}

		/// <summary>
		/// Sizes the bubble to its text: it splits the text into lines, measures the widest,
		/// centers every line with spaces, then places the window and stores the padded text in
		/// `text`. Any exception is logged with the original, current and partial text plus the
		/// font, then rethrown with its original stack trace.
		/// </summary>
		private void reset_window_small_over()
		{
			string o_text = text;
			string ttext = text;
			try
			{
				SpriteFont font = Globals.Fonts?.ElementAtOrDefault(0);
				if (font == null)
					throw new NullReferenceException("Font");

				if (ttext == null)
				{
					// A null text is replaced with a fixed marker so that it can be measured and
					// logged.
					ttext = "Null text : WM-001";
				}

				string[] lines = split_text_small_over(ttext);
				if (lines == null)
					return;

				float space_size;
				float textsizex;
				measure_text_small_over(ttext, out space_size, out textsizex);

				ttext = add_padding_left_right_small_over(textsizex, space_size, lines);
				if (ttext == null)
					return;

				place_window_small_over(ttext);
				text = ttext;
			}
			catch (Exception e)
			{
				var dispatchInfo = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e);
				if (Globals.Log != null)
					Globals.Log.log(String.Format("reset_window_small_over error: {0},{1},{2},{3}", o_text, text, ttext, Globals.Fonts?[0]));
					
				if (dispatchInfo != null)
					dispatchInfo.Throw();

				throw;
			}
		}

		private string[] split_text_small_over(string processing_text)
		{
			// Blank lines are dropped, so they add no height to the bubble.
			return processing_text.Split(new char[]
			{
				'\x00',
				'\n'
			}, StringSplitOptions.RemoveEmptyEntries);;
		}

		private void measure_text_small_over(string processing_text, out float space_size, out float textsizex)
		{
			// MeasureText keeps the largest right edge, so this is the width of the widest line.
			textsizex = MeasureText(processing_text).X;
			space_size = 12;
			// One space is at least 2 pixels wide, which keeps the padding loop finite.
			space_size = Math.Max(2, Globals.Fonts[0].MeasureString(" ").X);
		}

		private string add_padding_left_right_small_over(float sizex, float space_size, string[] lines)
		{
			for (int i = 0; i < lines.Length; i++)
			{
				string text = lines[i];
				if (text != null)
				{
					for (float sizex2 = sizex - MeasureText(text).X; sizex2 > 2f * space_size; sizex2 -= 2f * space_size)
					{
						text = " " + text + " ";
					}
					lines[i] = text;
				}
			}
			// Rejoined with '\0', so update_message still sees one line per entry.
			return String.Join("\0", lines);
		}
		
		private void place_window_small_over(string processing_text)
		{
			Vector2 vector = this.MeasureText(processing_text);
			// Adds WLH for the margins, with a minimum height of 64.
			int width = (int)vector.X + WLH;
			int height = Math.Max(64, (int)vector.Y + WLH / 2);
			Rectangle rect = rectangle;
			rectangle.Width = width;
			rectangle.Height = height;
			
			if (Globals.scene is Scene_Map)
			{
				if (Globals.game_player == null)
					throw new NullReferenceException("Player");

				//Fix speech so they don't go out of screen
				this.setXY(Math.Min(Math.Max(Globals.game_player.screen_x - width / 2, 0), Globals.getMapSize().X - width) - (Globals.getMapSize().X - GAME_RESOLUTION.WIDTH) / 2, Math.Min(Math.Max(Globals.game_player.screen_y - height - 4 * 10, 0), Globals.getMapSize().Y - height));
			}
			else
				center();

			// Text starts half a line in from the bubble's corner.
			contents_x = WLH / 2;
			contents_y = WLH / 2 - 4;
		}

		/// <summary>
		/// Lays out the text as update_message would, without drawing, and returns the largest
		/// right edge and bottom edge of the placed items. Control codes and their argument
		/// characters are skipped, and layout stops at the fourth '\0'.
		/// </summary>
		private Vector2 MeasureText(string text)
		{
			List<MessageItem> list = new List<MessageItem>();
			int num = 0;
			int maxHeight = 0;
			int linen = 0;
			bool isLinebreak = false;

			while (true)
			{
				if (text == "")
				{
					break;
				}
				char c = text[0];
				text = text.Substring(1);
				switch (c)
				{
				case '\0':
					linen++;
					if (linen >= 4)
					{
						text = "";
						continue;
					}
					isLinebreak = true;
					break;
				case '\u0001':
					text = text.Remove(0, 2);
					continue;
				case '\u0002':
					text = text.Remove(0, 5);
					continue;
				case '\u0003':
				case '\u0004':
				case '\u0005':
				case '\u0006':
				case '\u0007':
				case '\u0008':
					if (text.Length > 0)
					{
						text = text.Remove(0, 1);
						break;
					}
					break;
				case '\t':
				case '\u0010':
					text = text.Remove(0, 4);
					if (c == '\u0010')
					{
						text = text.Remove(0, 16);
					}
					IconToDraw icon = new IconToDraw();
					if (isLinebreak)
					{
						icon.pos.X = 0f;
						isLinebreak = false;
					}
					else if (list.Count == 0)
					{
						icon.pos.X = (float)this.contents_x;
					}
					else
					{
						icon.pos.X = list[list.Count - 1].right + 4f;
					}
					// '\t' takes a 4-character index; '\x10' takes a further 16-character iconset
					// name. An icon sits 4 pixels after the previous item.
					icon.pos.Y = (float)this.get_line_y(linen);
					list.Add(icon);
					break;

				default:
					if (list.Count == 0)
					{
						list.Add(this.make_ttd((int)0, (int)0, WLH, c.ToString(), 0));
					}
					else
					{
						float x;
						if (isLinebreak)
						{
							x = 0f;
							isLinebreak = false;
						}
						else
						{
							x = list[list.Count - 1].right;
						}
						float y = (float)this.get_line_y(linen);
						list.Add(this.make_ttd((int)x, (int)y, WLH, c.ToString(), 0));
					}
					break;
				}
				if (list.Count > 0)
				{
					num = (int)Math.Max((float)num, list[list.Count - 1].right);
					maxHeight = (int)Math.Max((float)maxHeight, list[list.Count - 1].bottom);
				}
			}
			if (list.Count > 0)
			{
				num = (int)Math.Max(num, list[list.Count - 1].right);
				// Large text adds a quarter line below the last row.
				maxHeight = (int)Math.Max(maxHeight, list[list.Count - 1].bottom) + (big_choices ? WLH / 4 : 0);
			}
			return new Vector2((float)num, (float)maxHeight);
		}

		private int get_line_y(int linen)
		{
			return linen * (int)(WLH * (big_choices ? 1.5f : 1)) + (big_choices ? WLH / 4 : 0);
		}

		//------------------------------------------------------------------------
		//- terminate_message.
		//------------------------------------------------------------------------
		public void terminate_message()
		{
			this.active = false;
			this.pause = false;
			this.index = -1;
			if (this.gold_window != null)
			{
				this.gold_window.close();
			}

			// Runs before Clear, while the message's texts and settings are still set.
			Globals.game_message.fireMainProc();

			textToDraw = new List<MessageItem>();
			Globals.game_message.Clear();
		}
		//------------------------------------------------------------------------
		//- update_message.
		//------------------------------------------------------------------------
		public void update_message()
		{
			// Takes characters from the front of `text` and turns them into textToDraw items.
			// Normally one character is placed per Update. In fast display it keeps going until a
			// wait, a line-fast flag or a page end stops it.
			while (true)
			{
				//Check for no text
				if (string.IsNullOrEmpty(text))
				{
					this.finish_message();
					return;
				}
				char c = this.text[0];
				//Strip character from string and save
				this.text = this.text.Substring(1);
				switch (c)
				{
				//New line
				case '\x00':
					this.new_line();
					// The page pause comes only if text remains; otherwise the next call reaches
					// finish_message.
					if (line_count >= MAX_LINE && this.text != "")
					{
						this.pause = true;
					}
					nextLine = true;
					break;
				//Set color
				case '\x01':
					// The two digits after '\x01' give the color number, e.g. "\x0112" selects
					// text_color(12); `continue` skips the per-frame stop, so color changes cost
					// no frame.
					int color = Int32.Parse(this.text[0].ToString() + this.text[1].ToString());
					this.text = this.text.Remove(0, 2);
					this.fontColor = this.text_color(color);
					continue;
				case '\x02':

					////The gold_window is a duplicate of map_gold
					if (this.gold_window != null)
					{
						this.gold_window.Update();
						this.gold_window.open();
						this.gold_window.visible = true;
					}
					// Drops the four argument characters that follow the code.
					this.text = this.text.Remove(0, 4);
					break;
				//Pause
				case '\x03':
					this.wait_count = 15;
					break;
				//Pause 4x longer
				case '\x04':
					this.wait_count = 60;
					break;
				//Wait for input
				case '\x05':
					this.pause = true;
					// Returns at once, so the next character waits until input_pause clears the
					// pause.
					return;
				//Set wait to false
				case '\x06':
					this.line_show_fast = true;
					break;
				//Set wait to true
				case '\x07':
					this.line_show_fast = false;
					break;
				//Skippable
				case '\x08':
					pause_skip = true;
					break;
				//Draw icon
				case '\t':
                case '\x10':
					// These locals hide the fields; this.text is still the message.
					string text;
					int index;
					IconToDraw icon;

					try
					{
						// 0000 ( Big4 )
						text = this.text;
						if (text.Length > 4)
							text = text.Remove(Math.Min(this.text.Length, 4));
						this.text = this.text.Substring(text.Length);
						index = Int32.Parse(text);
						icon = new IconToDraw();
						// Default (1)
						if (c == '\x10')
						{
							//Iconset name Big16
							icon.iconsetName = this.text.Remove(Math.Min(this.text.Length, 16)).Trim();
							this.text = this.text.Substring(16);
						}
						icon.index = index;
						if (nextLine)
						{
							icon.pos.X = 0;
							nextLine = false;
						}
						else if (textToDraw.Count == 0)
						{
							icon.pos.X = 0;
						}
						else
						{
							icon.pos.X = textToDraw[textToDraw.Count - 1].right + 4;
						}
						icon.pos.Y = this.get_line_y(this.line_count);
						textToDraw.Add(icon);
					}
					catch {

					}
					break;
				default:
					if (textToDraw == null)
						throw new NullReferenceException("textToDraw");
					
					if (textToDraw.Count == 0)
					{
                            textToDraw.Add(this.make_ttd((int)0, this.get_line_y(line_count), WLH, c.ToString()));

					}
					else
					{
						float x;
						if (nextLine)
						{
							x = 0f;
							nextLine = false;
						}
						else
						{
							x = textToDraw[textToDraw.Count - 1].right;
						}
						float y = this.get_line_y(line_count);
						textToDraw.Add(this.make_ttd((int)x, (int)y, WLH, c.ToString()));
					}
					break;
				}
				// At a page end with four lines, fast display also stops so the page pause shows.
				if (!this.show_fast || this.line_show_fast || this.wait_count > 0 ||
                        (this.nextLine && line_count > 3))
				{
					break;
				}
			}
            
		}
		//------------------------------------------------------------------------
		//- finish_message.
		//------------------------------------------------------------------------
		public void finish_message()
		{
			if (Globals.game_message.choice_max > 0)
			{
				this.start_choice();
			}
			else if (Globals.game_message.num_input_variable_id > 0)
			{
				this.start_number_input();
			}
			else if (this.pause_skip)
			{
				this.terminate_message();
			}
			else
			{
				this.pause = true;
			}
			this.wait_count = 10;
			this.text = null;
		}

		TextToDraw number_text;
		/// <summary>
		/// Called when the text is out, then every frame: the number shows on the line after the
		/// text; numpad digits shift in, UP/DOWN add or take one, ACCEPT enters it.
		/// </summary>
		void start_number_input()
		{
			// max is 10^digits, so values wrap within the field. With 3 digits: "042", then key 7
			// gives 427, then key 5 gives 4275 % 1000 = 275; UP on 999 gives 0, and DOWN on 0
			// gives 999.
			int digits = Globals.game_message.num_input_digits_max, n, max = (int)Math.Pow(10, digits);
			if (number_text == null)
			{
				// The first call only creates the field on the line after the message's last line.
				textToDraw.Add(number_text = this.make_ttd(0, this.get_line_y(Globals.game_message.texts.Count), WLH, new string('0', digits)));
				return;
			}
			Int32.TryParse(number_text.text, out n);
			int key = Globals.Input.keyNumClick();
			if (key >= 0) n = (n * 10 + key) % max;
			else if (Globals.Input.multiclick(Command.UP)) n = (n + 1) % max;
			else if (Globals.Input.multiclick(Command.DOWN)) n = (n + max - 1) % max;
			else if (Globals.Input.click(Command.ACCEPT))
			{
				Globals.Sound.play_decision();
				number_input_done(number_text.text);
				number_text = null;
				this.terminate_message();
				return;
			}
			number_text.text = n.ToString().PadLeft(digits, '0');
		}

		void number_input_done(string s)
		{
			int num = 0;
			Int32.TryParse(s, out num);
			// A text that fails to parse stores 0; clearing the variable id stops Update and
			// finish_message from choosing number input again.
			Globals.game_variables[Globals.game_message.num_input_variable_id] = num;
			Globals.game_message.num_input_variable_id = 0;
			Globals.game_message.fireMainProc();
			this.pause = false;
			Globals.game_message.codeControlled = false;
		}

		//------------------------------------------------------------------------
		//- start_choice.
		//------------------------------------------------------------------------
		public void start_choice()
		{
			// Setting active makes Update route input to input_choice; index 0 highlights the
			// first choice.
			this.active = true;
			this.index = 0;
		}
		public override void update_cursor()
		{
			if (this.index >= 0)
			{
				this.cursor_rect = this.item_rect(this.index);
			}
			else
			{
				// An index of -1, as set by terminate_message, hides the cursor.
				this.cursor_rect = new Rectangle();
			}
		}
		public override Rectangle item_rect(int index)
		{
			Rectangle rect = new Rectangle(0, 0, 0, 0);
			rect.X = (WLH / 2 + ((Globals.game_message.face_name.Length == 0 || Globals.game_message.reverse_face) ? 0 : 112));
            // The cursor row is the choice's line: choice_start plus the choice index.
            rect.Y = (WLH / 2 + get_line_y(Globals.game_message.choice_start + index));
			rect.Height = (WLH);
			// Bubble windows keep equal margins left and right; other windows run to the contents'
			// right edge.
			if (position == 4)
				rect.Width = (rectangle.Width - 2 * rect.X);
			else
				rect.Width = (contents.Width - rect.X);

			if (big_choices)
			{
				rect.X += 2;
				rect.Width = Math.Max(rect.Width - (WLH / 4), contents.Width);
				// Grows the cursor by WLH/4 above and below, WLH/2 taller in all.
				rect.Inflate(0, WLH / 4);
			}


			return rect;
		}

		//------------------------------------------------------------------------
		//- input_pause.
		//------------------------------------------------------------------------
		public void input_pause()
		{
			// While code controls the message, keys neither close it nor animate the arrow.
			if (Globals.game_message.codeControlled)
				return;

			if (Globals.Input.click(Command.BACK) || Globals.Input.click(Command.ACCEPT)) {
				closeMessageEvt();
			}
			// The arrow changes frame every 10 ticks of t. At t 0, 10, 20, 30 the source is
			// (97,65), (113,65), (97,81), (113,81), and then the cycle repeats.
			small_arrow_rectangle.X = 96 + t / 10 % 2 * 16 + 1;
			small_arrow_rectangle.Y = 64 + t / 10 % 4 / 2 * 16 + 1;
		}
		public void closeMessageEvt() {
			pause = false;
			if (text != null && text != "") {
				// A mid-page '\x05' wait resumes on the same page; a full page starts a new one.
				if (line_count >= MAX_LINE){
					new_page();
				}
			}
			else
			{
				this.terminate_message();
			}
		}

		//--------------------------------------------------
		//- input_choice.
		//--------------------------------------------------
		public void input_choice()
		{
			if (Globals.Input.click(Command.BACK))
			{
				//CANCEL
				if (Globals.game_message.choice_cancel_type > 0)
				{
					Globals.Sound.play_cancel();
					Globals.game_message.fireChoiceProc(Globals.game_message.choice_cancel_type - 1);
					
					this.terminate_message();
				}
			}
			else if (Globals.Input.click(Command.ACCEPT))
			{
				//DECISION
				Globals.Sound.play_decision();
				Globals.game_message.fireChoiceProc(this.index);
				
				this.terminate_message();
			}
		}

		//--------------------------------------------------
		//- page_row_max.
		//--------------------------------------------------
		public override int page_row_max {
			get {
				if (this.position == 4)
				{
					// Visible rows: the window height less a 24-pixel border for bubbles or 32
					// otherwise, divided by WLH.
					return (this.rectangle.Height - 24) / WLH;
				}
				return (this.rectangle.Height - 32) / WLH;
			}
		}

		//--------------------------------------------------
		//- draw.
		//--------------------------------------------------
		public override void Draw()
		{
			if (!visible)
			{
				return;
			}
			if (this.background == 0)
			{
				base.Draw();
			}
			else if (this.background == 1)
			{
				base.Draw();
				// The dim texture is drawn over the window's current rectangle before the text.
				Globals.SpriteBatch.Draw(dimBackground, current_rectangle, null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, layer_gradient);
				this.DrawText();
			}
			else
			{
				this.DrawText();
			}
			// For docked windows the contents offsets are recomputed every frame from the face
			// settings.
			if (this.position != 4)
			{
				this.contents_y = WLH / 2;
				if (Globals.game_message.face_name == "")
				{
					this.contents_x = WLH;
				}
				else
				{
					this.contents_x = 112 + WLH / 2;
					// The face is hidden while the window opens or closes; a reversed face sits at
					// the right and the text starts at WLH.
					if (!this.opening && !this.closing)
					{
						string name = Globals.game_message.face_name;
						int face_index = Globals.game_message.face_index;
						if (Globals.game_message.reverse_face)
						{
							this.contents_x = WLH;
							this.draw_face(name, face_index, this.rectangle.Width - WLH / 2 - 96, WLH / 2 + 4, true);
						}
						else
						{
							this.draw_face(name, face_index, WLH / 2, WLH / 2 + 4);
						}
					}
				}
				if (this.pause && !Globals.game_message.codeControlled)
				{
					Globals.SpriteBatch.Draw(Window.windowskin, new Vector2(rectangle.Center.X - 16 / 2, rectangle.Bottom - 24), small_arrow_rectangle, Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, layer_cursor);
				}
			}
		}
    }
}
