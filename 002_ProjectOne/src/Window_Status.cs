using Microsoft.Xna.Framework;
using RPG;

namespace ProjectOne
{
    /// <summary>
    /// Full status page of one actor: face, name, class, level and states; HP, MP, CP and
    /// experience; the four base stats each followed by the two values derived from it; and the
    /// five equipment slots.
    /// </summary>
    class Window_Status : Window_Base
    {
        Game_Actor actor;

        public Window_Status(Game_Actor actor)
        {
            this.actor = actor;
            initialize(new Rectangle(0, 0, 544, 416));
        }

        public override void Draw()
        {
            base.Draw();
            if (!visible)
                return;
            int x = WLH / 2, y = WLH / 2;
            draw_actor_face(actor.actor, x, y);
            draw_actor_name(actor, x + 108, y);
            draw_actor_class(actor, x + 108, y + WLH);
            draw_actor_level(actor, x + 108, y + WLH * 2);
            draw_actor_state(actor, x + 108, y + WLH * 3, 168);
            draw_actor_hp(actor, 296, y, 224);
            draw_actor_mp(actor, 296, y + WLH, 224);
            draw_actor_cp(actor, 296, y + WLH * 2, 224);
            draw_exp_line(y + WLH * 3, Vocab.ExpTotal, actor.exp_s);
            draw_exp_line(y + WLH * 4, string.Format(Vocab.ExpNext ?? "{0}", Vocab.level), actor.next_rest_exp_s);

            // Each row holds a base stat (0 atk, 1 spi, 2 def, 3 agi) and the two stats derived
            // from it, in the same order as the level-up page.
            y = 144;
            for (int i = 0; i < 4; i++)
            {
                draw_actor_parameter(actor, x, y + i * WLH, i, 0, statColor[i]);
                draw_actor_parameter(actor, x + 176, y + i * WLH, 4 + i * 2, 0, statColor[i]);
                draw_actor_parameter(actor, x + 352, y + i * WLH, 5 + i * 2, 0, statColor[i]);
            }

            y = 256;
            fontColor = system_color;
            draw_text_now(x, y, 200, WLH, Vocab.equip);
            string[] slots = { Vocab.weapon, Vocab.armor1, Vocab.armor2, Vocab.armor3, Vocab.armor4 };
            for (int i = 0; i < slots.Length && i < actor.equips.Count; i++)
            {
                fontColor = system_color;
                draw_text_now(x + 16, y + (i + 1) * WLH, 92, WLH, slots[i]);
                if (actor.equips[i] != null)
                    draw_item_name(actor.equips[i], x + 112, y + (i + 1) * WLH);
            }
        }

        void draw_exp_line(int y, string label, string value)
        {
            fontColor = system_color;
            draw_text_now(296, y, 224, WLH, label);
            fontColor = normal_color;
            draw_text_now(296, y, 224, WLH, value, 2);
        }
    }
}
