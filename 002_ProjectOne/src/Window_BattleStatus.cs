/*
 * A four-slot battle status list for one Game_Unit, either a troop or a party. Each Update resizes
 * item_max from the unit's member count and lets the base selectable move the cursor. While
 * active, it then pushes the cursor off dead members in normal mode, or off living ones when
 * only_dead is set. It infers the direction of travel from the index before and after the base
 * update. cursor_up and cursor_down apply the same only_dead skipping to direct moves, and Draw
 * renders every member row that lies inside the scrolled view.
 */
using Microsoft.Xna.Framework;
using RPG;
using System.Collections.Generic;

namespace ProjectOne
{
    internal class Window_BattleStatus : Window_Selectable
    {
        public bool only_summons;
        public bool only_dead;
        private Game_Unit left_unit;
        public bool targeting;
        private List<Game_Battler> members;
        private Rectangle utilityRect;

        public Window_BattleStatus(Game_Unit left_unit) : base()
        {
            this.left_unit = left_unit;
            initialize();
        }

        public Window_BattleStatus(bool only_dead, Game_Unit left_unit) : base()
        {
            this.left_unit = left_unit;
            this.only_dead = only_dead;
            initialize();
        }

        /// <summary>
        /// Only setup fills members; the constructors store the unit but leave members unset.
        /// </summary>
        public void setup(Game_Unit left_unit)
        {
            this.left_unit = left_unit;
            members = left_unit.members();
            item_max = members.Count;
        }

        public void initialize()
        {
            base.initialize(new Rectangle(0, 0, 416, 128));
            refresh();
            active = false;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public void refresh()
        {
            Update();
        }

        public override void Update()
        {
            int max = 0;
            // Any unit that is not a Game_Troop is treated as a Game_Party for the count.
            if (left_unit is Game_Troop)
                max = (left_unit as Game_Troop).enemies.Count;
            else
                max = (left_unit as Game_Party).actors.Count;
            item_max = max;

            // The pre-update index lets the loops below tell whether the cursor just moved up or
            // down.
            int last_ind = index;
            base.Update();

            // Slot count used by the skipping loops, which only test indices 0 to 3.
            int max_item = 4;
            // If we can't switch just stop here.
            if (!active)
                return;

            // Skip over dead members.
            if (!only_dead && !only_summons)
            {
                // With everyone dead there is no member to land on, so skipping stops before it
                // starts.
                if (left_unit.all_dead)
                    return;
                while (index >= 0 && index < max_item && left_unit.member(index).dead)
                {
                    // If at the end of the list go back up.
                    if ((last_ind > index && index != 0) || index == (max_item - 1))
                    {
                        // The cursor moves up when it came from below or sits in the last slot
                        // (index 3); otherwise it moves down, so a dead member at index 0 sends
                        // the cursor toward 1.
                        last_ind = index;
                        cursor_up(true);
                    }
                    else // If at the beginning go back down.
                    {
                        last_ind = index;
                        cursor_down(true);
                    }
                }
            }

            if (only_dead) // this is the target list, only want dead in this list
            {
                // Caps the only_dead search at nine moves, so the loop ends even when no member is
                // dead.
                int antiloop = 10;
                while (index >= 0 && index < max_item && !left_unit.member(index).dead)
                {
                    antiloop--;
                    if (antiloop == 0)
                        break;
                    if ((last_ind > index && index != 0) || (index == (max_item - 1) &&
                        last_ind == 0))
                    {
                        last_ind = index;
                        cursor_up(true);
                    }
                    else
                    {
                        last_ind = index;
                        cursor_down(true);
                    }
                }
            }
        }

        public override void cursor_up(bool wrap)
        {
            base.cursor_up(wrap);
            // Limits the extra moves to item_max, which ends the search when no dead member turns
            // up.
            int tries = item_max;
            // Go up while the character is alive and the math is right
            while (only_dead && tries-- > 0 && (index >= 0 && index < 4 && !left_unit.member(index).dead))
            {
                base.cursor_up(true);
            }
        }

        public override void cursor_down(bool wrap)
        {
            base.cursor_down(wrap);
            int tries = item_max;
            // Go down while the character is alive and the math is right
            while (only_dead && tries-- > 0 && (index >= 0 && index < 4 && !left_unit.member(index).dead))
            {
                base.cursor_down(true);
            }
        }

        public void draw_item(int cindex)
        {
            Rectangle rect = item_rect(cindex);
            // If the chara would be drawn outside of the window, just don't draw him.
            if (rect.Bottom - top_row * WLH >= rectangle.Height ||
                  rect.Top - top_row * WLH <= 0)
                return;

            fontColor = normal_color;
            Game_Battler member = left_unit.member(cindex);
            draw_actor_name(member, rect.X + 4, rect.Y);
            draw_actor_state(member, rect.X + 74, rect.Y, 96);
            draw_actor_hp(member, rect.X + 174, rect.Y, 120);
            draw_actor_mp(member, rect.X + 310, rect.Y, 70);
        }

        public override void Draw()
        {
            if (visible)
            {
                if (cursorFix)
                    cursorAlpha = 200; // make cursor alpha less annoying
                base.Draw();
                // Each row is drawn after base.Draw; draw_item itself drops rows that are scrolled
                // out of view.
                for (int i = 0; i < item_max; i++)
                    draw_item(i);
            }
        }
    }
}
