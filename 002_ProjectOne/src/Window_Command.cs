/*
 * A selectable list of string commands with an optional grid layout. The initialize overloads
 * either size the window from the command count or take a given rectangle. init stores the
 * commands, enables every choice and resets the cursor to 0. Draw renders each item with its
 * enabledChoices flag once the window is at least half open, shortening long labels with ".." or
 * scrolling the selected one. It can also add an arrow beside a suggested item. selected_command
 * reads and sets the cursor by label text.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RPG;

namespace ProjectOne
{
    internal class Window_Command : Window_Selectable
    {
        internal string[] commands;

        public bool[] enabledChoices; // custom type for choices not allowing selection
        public int padding;
        public bool force_resize;

        private Texture2D arrow;
        private int suggested_item;
        protected int _item_height = WLH;
        private Vector2 arrowPos = Vector2.Zero;

        public Window_Command() : base() { }

        public Window_Command(int width, string[] commands) : base()
        {
            initialize(width, commands);
        }

        public Window_Command(int width, string[] commands, int column_max, int row_max, int spacing) : base()
        {
            initialize(width, commands, column_max, row_max, spacing);
        }

        public Window_Command(int width, string[] commands, int column_max, int row_max, int spacing, int padding) : base()
        {
            this.padding = padding;
            initialize(width, commands, column_max, row_max, spacing);
        }

        public Window_Command(Rectangle rect, string[] commands, int column_max, int row_max, int spacing) : base()
        {
            initialize(rect, commands, column_max, row_max, spacing);
        }

        public void initialize(int width, string[] commands)
        {
            // Height is one WLH row per command plus 32 pixels of frame, in a single column.
            base.initialize(new Rectangle(0, 0, width, commands.Length * WLH + 32), 32);
            init(commands, 1);
        }

        public virtual void initialize(int width, string[] commands, int column_max, int row_max, int spacing)
        {
            // The row count is the ceiling of commands over columns: 7 commands in 3 columns give
            // (7 + 2) / 3 = 3 rows.
            if (row_max == 0)
                row_max = (commands.Length + column_max - 1) / column_max;
            // Rows here are _item_height tall, which is WLH unless it has been changed.
            base.initialize(new Rectangle(0, 0, width, (row_max == 0 ? (commands.Length + column_max - 1) /
                                                       column_max : row_max) * _item_height + 32), spacing);
            init(commands, column_max);
        }

        public void initialize(Rectangle rect, string[] commands, int column_max, int row_max, int spacing)
        {
            if (row_max == 0)
                row_max = (commands.Length + column_max - 1) / column_max;
            base.initialize(rect, spacing);
            init(commands, column_max);
        }

        private void init(string[] commands, int column_max)
        {
            this.commands = commands;
            enabledChoices = new bool[commands.Length];
            // Every choice starts enabled; callers flip entries in enabledChoices to dim them.
            for (int i = 0; i < enabledChoices.Length; i++)
                enabledChoices[i] = true;
            item_max = commands.Length;
            this.column_max = column_max;
            index = 0;
        }

        public void refresh()
        {
            for (int i = 0; i < item_max; i++)
                draw_item(i);
        }

        public override void Update()
        {
            base.Update();
        }

        public void draw_item(int index)
        {
            draw_item(index, true);
        }

        public virtual void draw_item(int index, bool enabled)
        {
            if (string.IsNullOrWhiteSpace(commands[index]))
                return;

            Rectangle textrect = item_rect(index);
            textrect.X += 4;
            textrect.Width -= 8;
            // dex is the character budget for a label: one character per 10 pixels of width, plus
            // a 2-character allowance. A 152-pixel text area therefore fits up to 17 characters
            // before the label is cut to 15 characters plus "..".
            int dex = textrect.Width / 10;
            int buffer = 2;
            // For the cn language each character gets 22 pixels and there is no allowance, so 152
            // pixels give 6 characters.
            if (global::RPG.Preferences.active_language_string == "cn")
            {
                dex = textrect.Width / 22;
                buffer = 0;
            }

            // If the commands appear above or below the window we don't want to draw h'em.
            if (textrect.Bottom - top_row * WLH >= rectangle.Height ||
                textrect.Top - top_row * WLH <= 0)
                return;

            fontColor = normal_color;
            // Disabled items are drawn at alpha 128 and enabled ones at the full 255.
            fontColor = Ext_Xna.preMultiplied(fontColor, enabled ? (byte)255 : (byte)128);
            // force_resize skips truncation and draws the full label.
            if (commands[index].Length > dex + buffer && !force_resize)
            {
                // Only the highlighted item scrolls its overlong label, timed by selected_time.
                if (index == _index)
                {
                    draw_scrolling_text_now(textrect.X, textrect.Y, textrect.Width, WLH,
                                                 commands[index], padding, selected_time, 60, 15, dex);
                    return;
                }
                draw_text_now(textrect.X, textrect.Y, textrect.Width, WLH,
                              commands[index].Substring(0, dex) + "..", padding);
                return;
            }
            draw_text_now(textrect.X, textrect.Y, textrect.Width, WLH,
                             commands[index], padding);
        }

        public override void Draw()
        {
            base.Draw();
            // Items are drawn only once openness reaches half the window height, which keeps text
            // off a window that is still opening or closing.
            if (openness < rectangle.Height / 2 || !visible)
                return;
            for (int i = 0; i < item_max; i++)
                draw_item(i, enabledChoices[i]);
            // A suggestion at index 0 is never marked, since only values above 0 draw the arrow.
            if (suggested_item > 0)
                draw_suggestion_arrow(suggested_item);
        }

        private void draw_suggestion_arrow(int index)
        {
            // The arrow texture is loaded on first use and kept until Dispose drops the reference.
            if (arrow == null)
                arrow = Cache.System("MenuArrow");
            Rectangle textrect = item_rect(index);
            // Right-aligns the arrow in the item rectangle and centers it vertically. It then adds
            // the window and contents offsets to turn contents coordinates into screen
            // coordinates.
            arrowPos.X = textrect.Right - arrow.Width + rectangle.X + contents_x;
            arrowPos.Y = textrect.Center.Y - arrow.Height / 2 + rectangle.Y + contents_y;
            Globals.SpriteBatch.Draw(arrow, arrowPos, null, Color.White, 0, Vector2.Zero, 1,
                                     SpriteEffects.None, layer_icons);
        }

        public override void Dispose()
        {
            arrow = null;
            base.Dispose();
        }

        internal void set_suggested_item(int item)
        {
            suggested_item = item;
        }

        internal void setup(string[] p)
        {
            // Rebuilds the command list in place, reusing the current rectangle, column count, row
            // count and spacing.
            initialize(rectangle, p, column_max, row_max, spacing);
        }

        public string selected_command
        {
            get
            {
                if (index >= 0 && index < commands.Length)
                    return commands[index];
                return "";
            }
            set
            {
                // in case we change the list of commands from under it
                for (int i = 0; i < commands.Length; i++)
                {
                    // The first matching label wins; with no match the cursor falls back to 0.
                    if (commands[i] == value)
                    {
                        index = i;
                        return;
                    }
                }
                index = 0; // safe during init
            }
        }
    }
}
