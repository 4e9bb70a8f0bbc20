/*
 * Provides a base for menu windows that lay out item_max entries in a grid of column_max columns,
 * each WLH pixels high, and move a selection cursor over them. Each Update advances selected_time
 * and lets Window_Base update. When cursor_movable allows, it reads arrow and page commands from
 * Globals.Input, then plays the cursor sound and sets changed if the index moved. It always
 * repositions the cursor and refreshes help afterwards. Scrolling is stored in oPos.Y as pixels
 * and read back as top_row, and subclasses supply update_help.
 */
using System;
using Microsoft.Xna.Framework;

namespace ProjectOne {
	abstract class Window_Selectable : Window_Base {
		/// <summary>
		/// item_max is set to -1 by initialize until a subclass fills it. Writing _index directly
		/// skips the cursor and help updates that the index setter performs.
		/// </summary>
		public int item_max, _index;
		public int column_max = 1;
		public Window_Help help_window;
		public int spacing;
		public bool cursorFix;
		public bool changed;
        internal bool multiclick_allowed = true;
		/// <summary>
		/// Counts Update calls since the last selection and wraps at 6000. A non-negative index
		/// assignment resets it to 0.
		/// </summary>
		internal int selected_time;
		public bool remapped_page_controls;

    public Window_Selectable() {}

		public Window_Selectable(Rectangle rect) {
			initialize(rect, 32);
		}

		public Window_Selectable(Rectangle rect, int spacing) {
			initialize(rect, spacing);
		}

		public override void initialize(Rectangle rect) {
			initialize(rect, 32);
		}

		public virtual void initialize(Rectangle rect, int spacing) {
			base.initialize(rect);
			item_max = -1;
			column_max = 1;
			// Goes through the setter, but the negative value skips update_cursor, so the cursor
			// stays hidden until an item is chosen.
			index = -1;
			this.spacing = spacing;
		}

		public int index {
			get { return _index; }
			set {
				_index = value;
				if (_index >= 0) {
					update_cursor();
					call_update_help();
					selected_time = 0;
				}
			}
		}

		public int row_max {
			// Rounds up, so a partial last row still counts: item_max 7 and column_max 3 give
			// (7+2)/3 = 3 rows.
			get { return (item_max + column_max - 1) / column_max;}
		}

		public int top_row {
			// The setter clamps the requested row to at most row_max - 1 before converting it back
			// to pixels.
			get { return (int)oPos.Y / WLH;}
			set {
				int new_top_row = value;
				if (new_top_row < 0) {
					new_top_row = 0;
				}
				if (new_top_row > row_max - 1) {
					new_top_row = row_max - 1;
				}
				oPos.Y = new_top_row * WLH;
			}
		}

		public virtual int page_row_max {
			// Subtracts 32 from the window height and truncates, so only whole rows count as
			// visible.
			get { return (rectangle.Height - 32)/WLH;}
		}

		public int page_item_max {
			get {return page_row_max * column_max;}
		}

		public int bottom_row {
			get { return top_row + page_row_max - 1;}
			set {top_row = value - (page_row_max - 1);}
		}

		public virtual Rectangle item_rect(int index) {
	        Rectangle rect = new Rectangle(0, 0, 0, 0);
	        // Columns split the contents width with spacing between them. For example, width 400,
	        // spacing 32 and column_max 2 give 432/2 - 32 = 184, and index 3 lands in column 1 at
	        // X = 216 + WLH/2.
	        rect.Width = (contents.Width + spacing) / column_max - spacing;
	        rect.Height = WLH;
	        rect.X = index % column_max * (rect.Width + spacing) + WLH / 2;
	        rect.Y = index / column_max * WLH + WLH / 2;
            return rect;
		}

		public void set_help_window(Window_Help help_window) {
			this.help_window = help_window;
			call_update_help();
		}

		public bool cursor_movable() {
			if (!visible || !active) {
				return false;
			}

			// The check rejects only an index above item_max, so index equal to item_max still
			// passes.
			if (index < 0 || index > item_max || item_max == 0) {
				return false;
			}

			if (opening || closing) {
				return false;
			}

			if (cursorFix) {
				return false;
			}

			return true;
		}

		public virtual void cursor_down() {
			cursor_down(false);
		}

		public virtual void cursor_down(bool wrap) {
			// Wrapping applies only to single-column lists. With item_max 5 and index 4, (4 + 1) %
			// 5 gives 0.
			if (this.index < item_max - column_max || (wrap && column_max == 1)) {
				this.index = (this.index + column_max) % item_max;
			}
		}

		public virtual void cursor_up() {
			cursor_up(false);
		}

		public virtual void cursor_up(bool wrap) {
			if (this.index >= column_max || (wrap && column_max == 1)) {
				// Adding item_max keeps the modulo non-negative: index 0 with item_max 5 becomes
				// 4.
				this.index = (this.index - column_max + item_max) % item_max;
			}
		}

		public void cursor_right() {
			cursor_right(false);
		}

		public virtual void cursor_right(bool wrap) {
			if (column_max >= 2) {
				// Horizontal moves apply only with two or more columns. Wrapping is allowed only
				// when one row fits on a page.
				if (this.index < item_max-1 || (wrap && page_row_max == 1)) {
					this.index = (this.index + 1) % item_max;
				}
			}
		}

		public void cursor_left() {
			cursor_left(false);
		}

		public virtual void cursor_left(bool wrap) {
			if (column_max >= 2) {
				if (this.index > 0  || (wrap && page_row_max == 1)) {
					this.index = (this.index - 1 + item_max) % item_max;
				}
			}
		}

	    public virtual void cursor_pagedown() {
	        if (top_row + page_row_max < row_max) {
	            // Clamps the index to the last item. The top_row setter clamps the shifted page.
	            this.index = Math.Min(this.index + page_item_max, this.item_max - 1);
	            top_row += page_row_max;
	        }
	    }

	    public virtual void cursor_pageup() {
	        if (top_row > 0) {
	            this.index = Math.Max(this.index - page_item_max, 0);
	            top_row -= page_row_max;
	        }
	    }

	    public override void Update() {
			selected_time = (selected_time + 1) % 6000;
	        int last_index = index;
			base.Update();
			if (cursor_movable()) {
                if (multiclick_allowed) {
                    // The matching click result becomes the wrap flag for the move.
                    if (Globals.Input.multiclick(Command.DOWN)) {
                        cursor_down(Globals.Input.click(Command.DOWN));
                    }
                    else if (Globals.Input.multiclick(Command.UP)) {
                        cursor_up(Globals.Input.click(Command.UP));
                    }
                    else if (Globals.Input.multiclick(Command.RIGHT)) {
                        cursor_right(Globals.Input.click(Command.RIGHT));
                    }
                    else if (Globals.Input.multiclick(Command.LEFT)) {
                        cursor_left(Globals.Input.click(Command.LEFT));
                    }
                }
                else {
                    // When multiclick is off, only clicks move the cursor, and moves always wrap.
                    if (Globals.Input.click(Command.DOWN)) {
                        cursor_down(true);
                    }
                    else if (Globals.Input.click(Command.UP)) {
                        cursor_up(true);
                    }
                    else if (Globals.Input.click(Command.RIGHT)) {
                        cursor_right(true);
                    }
                    else if (Globals.Input.click(Command.LEFT)) {
                        cursor_left(true);
                    }
                }
                // When set, PAGERIGHT and PAGELEFT are left unhandled here.
                if (!remapped_page_controls) {
                    if (Globals.Input.click(Command.PAGERIGHT)) {
                        cursor_pagedown();
                    }
                    else if (Globals.Input.click(Command.PAGELEFT)) {
                        cursor_pageup();
                    }
                }
				// Compares against the index captured before base.Update and the moves.
				if (index != last_index) {
					Globals.Sound.play_cursor();
					changed = true;
				}
			}
			// Runs every frame, even when the cursor cannot move.
			update_cursor();
			call_update_help();
		}

		public virtual void update_cursor() {
			if (index < 0) {
				cursor_Width = 0;
				cursor_Height = 0;
			}
			else {
				int row = index / column_max;
                // Scrolls just enough to bring the selected row into view before the rectangle is
                // shifted into window coordinates by oPos.Y.
                if (row < top_row) {
                    top_row = row;
                }
                if (row > bottom_row) {
                    bottom_row = row;
                }
                Rectangle rect = item_rect(index);
				rect.Y -= (int)oPos.Y;
				cursor_rect = rect;
			}
		}

		public void call_update_help() {
            // Help refreshes only while this window is active and has a help window.
            if (active && help_window != null) {
                update_help();
            }
		}

		/// <summary>
		/// Empty hook for subclasses.
		/// </summary>
		public virtual void update_help() {}

		public override void Draw() {
			base.Draw();
		}
	}
}
