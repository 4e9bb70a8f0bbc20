/*
 * Shows an actor's parameters and, when a preview actor is set through set_new_parameters, the
 * previewed value next to each one. Each preview value is colored by whether it rises, falls or
 * stays the same. Without a preview, Draw lists parameter types 0 to 3 under the name. With one,
 * it lists only the types among 0 to 13 whose values differ, and falls back to types 0 to 3 when
 * none do.
 */
using Microsoft.Xna.Framework;
using RPG;

namespace ProjectOne
{
    //----------------------------------------------------------------------------
    // * Window_EquipStatus
    //----------------------------------------------------------------------------

    internal class Window_EquipStatus : Window_Base
    {
        private Game_Actor actor;
        private Game_Actor new_actor;

        public Window_EquipStatus(int x, int y, Game_Actor actor)
        {
            base.initialize(new Rectangle(x, y, 208, WLH * 5 + 32));
            this.actor = actor;
            refresh();
        }

        public void refresh()
        {
        }

        public void set_new_parameters(Game_Actor temp_actor)
        {
            // Passing null turns the preview columns off again.
            new_actor = temp_actor;
        }

        public Color new_parameter_color(int old_value, int new_value)
        {
            // A rise from 10 to 12 gives power_up_color, equal values give normal_color, and a
            // drop gives power_down_color.
            if (new_value > old_value)
                return power_up_color;
            else if (new_value == old_value)
                return normal_color;
            else
                return power_down_color;
        }

        public void draw_parameter(int x, int y, int type)
        {
            string param_name = Vocab.GetCharName(type);  // parameter names
            int param = actor.GetChar(type);
            int new_param;
            if (new_actor != null)
                new_param = new_actor.GetChar(type);
            else
                new_param = -1;
            fontColor = system_color;
            // Layout: the name takes 80 pixels at x + 4 and the current value is right-aligned at
            // x + 90. ">" is centered at x + 122, and the preview value is right-aligned at x +
            // 142.
            draw_text_now(x + 4, y, 80, WLH, param_name);
            fontColor = normal_color;
            draw_text_now(x + 90, y, 30, WLH, param.ToString(), 2);
            if (new_param != -1)
            {
                fontColor = system_color;
                draw_text_now(x + 122, y, 20, WLH, ">", 1);
                fontColor = new_parameter_color(param, new_param);
                draw_text_now(x + 142, y, 30, WLH, new_param.ToString(), 2);
            }
        }

        public override void Draw()
        {
            base.Draw();
            draw_actor_name(actor, 4 + WLH / 2, WLH / 2);
            // HP, SP, Atk etc.
            if (new_actor == null)
            {
                draw_parameter(WLH / 2, WLH + WLH / 2, 0);
                draw_parameter(WLH / 2, WLH * 2 + WLH / 2, 1);
                draw_parameter(WLH / 2, WLH * 3 + WLH / 2, 2);
                draw_parameter(WLH / 2, WLH * 4 + WLH / 2, 3);
            }
            else
            {
                // ind starts at 1, so the first changed parameter lands on the row below the actor
                // name.
                int ind = 1;
                for (int i = 0; i < 14; i++)
                {
                    if (actor.GetChar(i) == new_actor.GetChar(i))
                        continue;
                    draw_parameter(WLH / 2, WLH * ind + WLH / 2, i);
                    ind++;
                }
                // If ind is still 1, no parameter changed, so the default four rows are shown,
                // each with an unchanged preview value.
                if (ind == 1)
                {
                    draw_parameter(WLH / 2, WLH + WLH / 2, 0);
                    draw_parameter(WLH / 2, WLH * 2 + WLH / 2, 1);
                    draw_parameter(WLH / 2, WLH * 3 + WLH / 2, 2);
                    draw_parameter(WLH / 2, WLH * 4 + WLH / 2, 3);
                }
            }
        }
    }
}
