/*
 * Formation changes act directly on the shared game party, and the window keeps no state of its
 * own beyond the cursor. Each frame, Update reads one key. A side key changes the selected
 * member's position, with the leader bonuses taken off before the change and put back after it.
 * ACCEPT swaps the selected member into party slot 0 and puts the cursor on it. Draw then rereads
 * the party, taking each row's bonuses from whoever is in slot 0 at that row's position.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ProjectOne
{
    /// <summary>
    /// Party formation: one row per member with its place in the line (three slots, the same
    /// position that shifts its battle sprite) and the bonuses the current leader grants at that
    /// place. LEFT/RIGHT move the selected member between slots; ACCEPT makes it the leader. Both
    /// take the leader bonuses off and put them back, so the stats always match the formation.
    /// </summary>
    class Window_Tactics : Window_Selectable
    {
        /// <summary>
        /// The row count is read from the party once, here, and rows follow party order.
        /// </summary>
        public Window_Tactics(int x, int y, int width, int height, Window_Help help_window)
        {
            initialize(new Rectangle(x, y, width, height));
            this.help_window = help_window;
            item_max = Globals.game_party.actors.Count;
            index = 0;
        }

        /// <summary>Names of the leader bonus codes used by Game_Party.add_leader_bonus.</summary>
        static string bonus_name(int code)
        {
            // Codes 1 to 12 have their own name; any other code, such as 0 or 13, shows as res.
            switch (code)
            {
                case 1: return Vocab.hp;
                case 2: return Vocab.mp;
                case 3: return Vocab.spi;
                case 4: return Vocab.eva;
                case 5: return Vocab.atk;
                case 6: return Vocab.def;
                case 7: return Vocab.agi;
                case 8: return Vocab.dmg;
                case 9: return Vocab.cri;
                case 10: return Vocab.mdmg;
                case 11: return Vocab.ini;
                case 12: return Vocab.xp_plus;
                default: return Vocab.res;
            }
        }

        public override void Update()
        {
            base.Update();
            if (!active || index < 0 || index >= item_max)
                return;
            Game_Actor actor = Globals.game_party.actor(index);
            // RIGHT is checked first, so if both sides are clicked in one frame the member moves
            // right.
            int move = Globals.Input.click(Command.RIGHT) ? 1 : Globals.Input.click(Command.LEFT) ? -1 : 0;
            if (move != 0)
            {
                // Positions run from 0 to 2; for example, a member at 2 pressing RIGHT would reach
                // 3, so only the buzzer plays and nothing changes.
                if (actor.position + move < 0 || actor.position + move > 2)
                {
                    Globals.Sound.play_buzzer();
                    return;
                }
                // The bonuses depend on positions, so they must be removed while the old position
                // still holds and added back after it changes, or the stats would keep the old
                // amounts.
                Globals.game_party.remove_leader_bonus();
                actor.position += move;
                Globals.game_party.add_leader_bonus();
                Globals.Sound.play_cursor();
            }
            else if (Globals.Input.click(Command.ACCEPT))
            {
                // Slot 0 is already the leader.
                if (index == 0)
                {
                    Globals.Sound.play_buzzer();
                    return;
                }
                Globals.game_party.switch_order(0, index);
                Globals.Sound.play_decision();
                // The selected member now sits in slot 0, so the cursor follows it there.
                index = 0;
            }
        }

        public override void update_help()
        {
            help_window.set_text(Vocab.help_formation + " " + Vocab.help_formation_bis);
            help_window.time = selected_time;
        }

        public override void Draw()
        {
            base.Draw();
            if (!visible)
                return;
            // Every row shows what this leader grants at that row's position, including the
            // leader's own row.
            Game_Actor leader = Globals.game_party.actor(0);
            for (int i = 0; i < item_max; i++)
            {
                Rectangle rect = item_rect(i);
                if (rect.Bottom - top_row * WLH >= rectangle.Height || rect.Top - top_row * WLH <= 0)
                    continue;
                Game_Actor actor = Globals.game_party.actor(i);
                draw_actor_name(actor, rect.X + 4, rect.Y, 120);
                if (i == 0)
                {
                    fontColor = system_color;
                    draw_text_now(rect.X + 124, rect.Y, 80, WLH, Vocab.leader);
                }
                // Three slots, the filled one is the member's position.
                for (int slot = 0; slot < 3; slot++)
                {
                    // The box is placed in screen coordinates: window origin plus contents offset
                    // plus row, minus the vertical scroll. Slots are 24 pixels apart, so slot 2
                    // starts 256 pixels into the row.
                    Rectangle box = new Rectangle(rectangle.X + contents_x + rect.X + 208 + slot * 24, rectangle.Y + contents_y + rect.Y + 6 - (int)oPos.Y, 16, 12);
                    Globals.GraphicHelper.fill_rect(box, slot == actor.position ? actor_color(i) : new Color(64, 64, 64, 128), layer_gauge1);
                }
                int x = rect.X + 296;
                foreach (int[] bonus in leader.leader_bonuses(actor.position))
                {
                    // Zero bonuses are not listed. A pair such as {5, 3} is drawn as "+3" with the
                    // atk name, and {1, -10} as "-10" with the hp name, because a negative number
                    // already carries its sign.
                    if (bonus[1] == 0)
                        continue;
                    fontColor = bonus[1] > 0 ? power_up_color : power_down_color;
                    string text = (bonus[1] > 0 ? "+" : "") + bonus[1] + " " + bonus_name(bonus[0]);
                    draw_text_now(x, rect.Y, 112, WLH, text);
                    // Entries step 116 pixels for a 112-pixel text box, which leaves a 4-pixel
                    // gap.
                    x += 116;
                }
            }
        }

        Color actor_color(int i)
        {
            return Globals.game_party.player_color(i);
        }
    }
}
