using System.Collections.Generic;
using Microsoft.Xna.Framework;
using RPG;

namespace ProjectOne
{
    /// <summary>
    /// Popup previewing a power being equipped or removed: one column per hero it concerns, with
    /// the stats that hero would have afterwards. set_new_parameters must run before Draw.
    /// </summary>
    internal class Window_MultiEquipSkill : Window_Base
    {
        public Skill skill;
        private Game_Actor[] actors = new Game_Actor[0];
        private Game_Actor[] new_actors = new Game_Actor[0];
        private List<int> users = new List<int>();

        public Window_MultiEquipSkill(int x, int y)
        {
            initialize(new Rectangle(x, y, 272, 416));
        }

        /// <summary>
        /// temp_actors is indexed like the party and holds the previewed clones; a null slot is a
        /// hero the power does not concern.
        /// </summary>
        public void set_new_parameters(Game_Actor[] temp_actors, Skill skill)
        {
            this.skill = skill;
            new_actors = temp_actors;
            actors = new Game_Actor[temp_actors.Length];
            users = new List<int>();
            for (int i = 0; i < temp_actors.Length; i++)
            {
                actors[i] = Globals.game_party.actor(i);
                if (temp_actors[i] != null)
                    users.Add(i);
            }
        }

        public override void Draw()
        {
            if (!visible)
                return;
            base.Draw();
            if (skill == null)
                return;
            int x = WLH / 2, y = WLH / 2, width = rectangle.Width - WLH * 2;
            draw_item_name(skill, x, y, true);
            y += WLH * 3 / 2;
            // One column for the labels plus one per hero, as in the equipment popup.
            int dist = width / (users.Count + 1);
            for (int type = 4; type < 12; type++)
            {
                fontColor = system_color;
                draw_text_now(x, y + WLH * (type - 2), dist + WLH, WLH, Vocab.GetCharName(type));
            }
            for (int u = 0; u < users.Count; u++)
            {
                int i = users[u], cx = x + dist * (u + 1) + WLH;
                draw_actor_character(actors[i], cx, y);
                for (int type = 4; type < 12; type++)
                {
                    int old_value = actors[i].GetChar(type), new_value = new_actors[i].GetChar(type);
                    fontColor = new_value > old_value ? power_up_color : new_value < old_value ? power_down_color : normal_color;
                    draw_text_now(cx, y + WLH * (type - 2), 30, WLH, new_value.ToString(), 2);
                }
            }
            fontColor = normal_color;
            draw_text_now(x, rectangle.Height - WLH * 3 / 2, rectangle.Width - WLH, WLH, string.Format(Vocab.to_equip, skill.pp, Vocab.cp_a), 1);
        }
    }
}
