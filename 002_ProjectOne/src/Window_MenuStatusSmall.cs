/*
 * Shows a 270-pixel-wide party list with face, name, HP and MP in each 96-pixel row, using the
 * same row and cursor rectangles as the full status window. Its own update_cursor hides the cursor
 * for negative indexes and applies scrolling only to in-range rows.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RPG;
using System.Linq.Expressions;

namespace ProjectOne
{
    class Window_MenuStatusSmall : Window_Selectable
    {
        public Window_MenuStatusSmall(int x, int y)
        {
            initialize(x, y);
        }

        public void initialize(int x, int y)
        {
            base.initialize(new Rectangle(x, y, 270, 416));
            refresh();
            active = false;
            index = -1;
        }

        public void refresh()
        {
            item_max = Globals.game_party.members().Count;
        }

        public override Rectangle item_rect(int index)
        {
            if (index < 0) return new Rectangle();
            if (index < item_max)
                return new Rectangle(WLH / 2, index * 96 + WLH / 2, contents.Width, 96);
            else if (index < 100) // any number over 100 is a force to draw cursor on top of a row.
                return new Rectangle(WLH / 2, WLH / 2, contents.Width, item_max * 96);
            else
                return new Rectangle(WLH / 2, (index - 100) * 96 + WLH / 2, contents.Width, 96);
        }

        public override void update_cursor()
        {
            if (index < 0)
            {
                // A negative index gives a zero-sized cursor.
                cursor_Width = 0;
                cursor_Height = 0;
            }
            else if (index < item_max)
            {
                int row = index / column_max;
                // The visible row range is widened to include the selected row, and the cursor is
                // then moved up by the scroll offset oPos.Y.
                if (row < top_row) top_row = row;
                if (row > bottom_row) bottom_row = row;
                Rectangle rect = item_rect(index);
                rect.Y -= (int)oPos.Y;

                cursor_rect = rect;
            }
            else
            {
                // Indexes past the party size, meaning whole-party values and forced rows of 100
                // and up, use item_rect directly with no scroll offset.
                int row = index / column_max;
                Rectangle rect = item_rect(index);
                cursor_rect = rect;
            }
        }

        public override void Draw()
        {
            base.Draw();
            if (visible)
            {
                foreach (Game_Actor actor in Globals.game_party.members())
                {
                    int x = 104 + WLH / 2;
                    int y = actor.index * 96 + WLH / 2;

                    draw_actor_face(actor.actor, 2 + WLH / 2, actor.index * 96 + 2 + WLH / 2, 92);
                    draw_actor_name(actor, x, y);

                    draw_actor_hp(actor, x, y + WLH);
                    draw_actor_mp(actor, x, y + WLH * 2);
                }
            }
        }
    }
}
