/*
 * Shows a skill shop side panel for one skill, comparing the party's first four actors with
 * previews. set_new_parameters supplies the previews and the skill, and builds the users list; it
 * must run before Draw. A passive skill gets a column of eight parameter names and one column per
 * user, showing current and previewed values. Any other skill gets a bottom-aligned description
 * for the first user only: name, icon, occasion and scope, learning cost, speed and MP cost, and a
 * damage or heal range scaled by that user's stats. Specials follow, then wrapped icon rows for
 * elements, added effects and removed states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using RPG;

namespace ProjectOne
{
    class Window_SkillShopStatus : Window_Base
    {
        /// <summary>
        /// Filled from party slots 0 to 3 whatever the party size; Draw reads them by actor.index.
        /// </summary>
        private Game_Actor[] actors = new Game_Actor[4] { null, null, null, null };
        private Game_Actor[] new_actors = new Game_Actor[4] { null, null, null, null };
        public Skill skill;

        /// <summary>
        /// Current actors whose preview slot is non-null; stays null until set_new_parameters runs.
        /// </summary>
        public List<Game_Actor> users;

        public Window_SkillShopStatus(int x, int y) : base()
        {
            initialize(new Rectangle(x, y, 240, 304));
            skill = null;

            for (int i = 0; i < 4; i++)
                actors[i] = Globals.game_party.actor(i);
        }


        public void set_new_parameters(Game_Actor[] temp_actors, Skill skill)
        {
            new_actors = temp_actors;
            this.skill = skill;
            users = new List<Game_Actor>();
            for (int i = 0; i < new_actors.Length; i++)
                if (new_actors[i] != null)
                    users.Add(actors[i]);
        }

        public int draw_actor_equip(int actor_index, int x, int y)
        {
            // Centres on the first user's name width, not on the drawn actor's, so this needs
            // users to be non-empty. A passive skill with several users centres it on x instead.
            int s = (rectangle.Width - (int)Globals.Fonts[0].MeasureString(users[0].loc_name).X) / 2;
            // For a passive skill with several users, the header shifts by x - rectangle.Width/2
            // so each column's header sits around its own x; otherwise the name is centred in the
            // panel.
            int o = skill.isPassive && users.Count > 1 ? x - rectangle.Width / 2 : 0;
            // Draws the actor's sprite on both sides of the name: 48 pixels before it, and at the
            // mirrored position measured from the right edge.
            draw_actor_character(Globals.game_party.actor(actor_index), o + s - 48, y);
            draw_actor_character(Globals.game_party.actor(actor_index), o + rectangle.Width - s + 14, y);
            draw_actor_name(Globals.game_party.actor(actor_index), o + s, y);
            fontColor = Window.normalFontColor;
            // Returns y 1.5·WLH lower for the next row.
            y += WLH * 3 / 2;
            return y;
        }

        public override void Draw()
        {
            if (!visible)
                return;
            base.Draw();
            if (skill != null)
            {
                if (skill.isPassive)
                {
                    fontColor = normal_color;
                    int y = WLH / 2, x = WLH, width = rectangle.Width - WLH * 2;
                    // Parameter rows start four rows below the top, and
                    // draw_actor_parameter_change draws its first row one WLH above this.
                    y += WLH * 4;
                    draw_actor_parameter_change(-1, x, y);
                    // Columns split into users.Count + 1 slots, the first holding the labels.
                    int s = (rectangle.Width - WLH * 2) / (users.Count + 1);
                    int i = 1;
                    y = WLH / 2;
                    foreach (var actor in users)
                    {
                        draw_actor_equip(actor.index, x + s * i + WLH, y);
                        draw_actor_parameter_change(actor.index, x + s * i, y + WLH * 4);
                        i++;
                    }
                }
                else
                {
                    // The non-passive layout reads users[0] throughout, so it needs at least one
                    // user.
                    if (users.Count == 0)
                        return;
                    int y = WLH / 2, x = WLH / 2, width = rectangle.Width - WLH, height = WLH;
                    int s = (rectangle.Width - WLH * 2) / (users.Count + 1);
                    draw_actor_equip(users[0].index, x + WLH * 3, y);
                    string s1 = Vocab.SkillToSpecial(skill);
                    int l = skill.plus_state_set.Length + skill.effect_icons.Length;
                    int height_req = height;
                    // Counts rows so the block can be bottom-aligned. That is six fixed rows, plus
                    // one each for damage, specials, elements and removed states when present, one
                    // extra per five elements or removed states, and ceil(l/5) rows of effect
                    // icons. Example: 7 elements add 1 + 7/5 = 2 rows.
                    height_req *= 6 + (skill.base_damage != 0 ? 1 : 0) + (s1 != "" ? 1 : 0) + (skill.element_set.Length != 0 ? 1 : 0)
                        + skill.element_set.Length / 5 + (l + 4) / 5 + (skill.minus_state_set.Length != 0 ? 1 : 0)
                       + skill.minus_state_set.Length / 5;
                    // Starting height_req above the bottom makes a longer description grow upward.
                    y = rectangle.Height - height_req;
                    draw_text_now(x, y, width, height, skill.loc_name, 1);
                    y += height;
                    draw_icon(skill.icon_index, x + width / 2 - 12, y);
                    y += height;
                    draw_text_now(x, y, width, height, string.Format(Vocab.usable_on, Vocab.OccasionToString(skill.occasion), Vocab.ScopeToString(skill.scope)), 1);
                    y += height;
                    // The cost turns red when the first user has not learned the skill and has
                    // fewer cp than it costs.
                    if (!users[0].skill_learn(skill.id) && skill.pp > users[0].cp)
                        fontColor = Color.Red;
                    draw_text_now(x, y, width, height, string.Format(Vocab.to_equip, skill.pp, Vocab.cp_a), 1);
                    fontColor = normal_color;
                    y += height;
                    // Speed is reduced by the user's turn_red but is never shown below 1.
                    draw_text_now(x, y, width, height, string.Format(Vocab.nondefault_costs, Math.Max(skill.speed - users[0].turn_red, 1), skill.mp_cost, Vocab.mp), 1);
                    y += height;
                    if (skill.base_damage != 0)
                    {
                        // Adds the user's stat contribution in the direction of base_damage's
                        // sign, then shows the absolute value. Example: base 50 with mdmg 40 and
                        // spi_f 100, other factors 0, gives 50 + 40 = 90; base -50 gives |-50 -
                        // 40| = 90 healing.
                        int skill_dmg = Math.Abs(skill.base_damage
                            + Math.Sign(skill.base_damage) * (int)((users[0].mdmg * skill.spi_f + users[0].dmg * skill.atk_f + users[0].def * skill.def_f + users[0].agi * skill.agi_f) / 100f));
                        string s3 = skill_dmg.ToString();
                        if (skill.variance != 0)
                        {
                            // Variance is a percentage of the shown amount, truncated; 90 with
                            // variance 10 gives 81 ~ 99.
                            int minn = skill_dmg - (int)(skill_dmg * skill.variance / 100f), maxx = skill_dmg + (int)(skill_dmg * skill.variance / 100f);
                            draw_text_now(x, y, width, height, string.Format(skill.base_damage > 0 ? Vocab.damages : Vocab.heals, minn + " ~ " + maxx, skill.damage_to_mp ? Vocab.mp : Vocab.hp), 1);
                        }
                        else
                            draw_text_now(x, y, width, height, string.Format(skill.base_damage > 0 ? Vocab.damages : Vocab.heals, skill_dmg, skill.damage_to_mp ? Vocab.mp : Vocab.hp), 1);
                        y += height;
                    }
                    if (s1 != "")
                    {
                        draw_text_now(x, y, width, height, string.Format(Vocab.specials, s1), 1);
                        y += height;
                    }
                    if (skill.element_set.Length != 0)
                    {

                        int lx = x;
                        // All three icon sections indent by the width of the Vocab.removes label
                        // and test the fit against the full window width.
                        int remainlength = (int)Globals.Fonts[0].MeasureString(Vocab.removes).X;
                        int maxspell = skill.element_set.Length;
                        int s2 = maxspell, c = 1;
                        // Searches for the fewest rows c whose widest row of ceil(maxspell/c)
                        // icons fits the width.
                        while ((s2 * 26 + remainlength) > rectangle.Width)
                        {
                            c++;
                            s2 = maxspell / c + (maxspell % c > 0 ? 1 : 0);
                        }
                        draw_text_now(x, y + (c - 1) * height / 2, width, height, Vocab.element, 0);
                        x += (int)remainlength;
                        int i = 1;
                        for (int u = 0; u < skill.element_set.Length; u++)
                        {
                            int ele = skill.element_set[u];
                            // Element icons come from a fixed offset added to the element id.
                            draw_icon(ele + 991, x, y);
                            i++;
                            x += 26;
                            if (i > s2)
                            {
                                x = lx + remainlength;
                                y += height;
                                i = 1;
                            }
                        }
                        x = lx;
                    }

                    if (skill.plus_state_set.Length + skill.effect_icons.Length > 0)
                    {
                        int lx = x;
                        int remainlength = (int)Globals.Fonts[0].MeasureString(Vocab.removes).X;
                        int maxspell = skill.plus_state_set.Length + skill.effect_icons.Length;
                        int s2 = maxspell, c = 1;
                        while ((s2 * 26 + remainlength) > rectangle.Width)
                        {
                            c++;
                            s2 = maxspell / c + (maxspell % c > 0 ? 1 : 0);
                        }
                        draw_text_now(x, y + (c - 1) * height / 2, width, height, Vocab.effect, 0);
                        x += (int)remainlength;
                        int i = 1;
                        // Effect icons are drawn before the icons of added states, whose ids are
                        // 1-based.
                        List<int> l1 = new List<int>(skill.effect_icons);
                        foreach (int j in skill.plus_state_set)
                            l1.Add(Globals.data_states[j - 1].icon_index);
                        for (int u = 0; u < l1.Count; u++)
                        {
                            int k = l1[u];
                            draw_icon(k, x, y);
                            i++;
                            x += 26;
                            if (i > s2)
                            {
                                x = lx + remainlength;
                                y += height;
                                i = 1;
                            }
                        }
                        x = lx;
                    }

                    if (skill.minus_state_set.Length != 0)
                    {
                        int lx = x;
                        int remainlength = (int)Globals.Fonts[0].MeasureString(Vocab.removes).X;
                        int maxspell = skill.minus_state_set.Length;
                        int s2 = maxspell, c = 1;
                        while ((s2 * 26 + remainlength) > rectangle.Width)
                        {
                            c++;
                            s2 = maxspell / c + (maxspell % c > 0 ? 1 : 0);
                        }
                        draw_text_now(x, y + (c - 1) * height / 2, width, height, Vocab.removes, 0);
                        x += (int)remainlength;
                        int i = 1;
                        for (int u = 0; u < skill.minus_state_set.Length; u++)
                        {
                            int j = skill.minus_state_set[u], k = Globals.data_states[j - 1].icon_index;
                            draw_icon(k, x, y);
                            i++;
                            x += 26;
                            if (i > s2)
                            {
                                x = lx + remainlength;
                                y += WLH;
                                i = 1;
                            }
                        }
                        x = lx;
                    }
                }
            }
        }

        /// <summary>
        /// With one user this shows the current value, an arrow and the previewed value; with
        /// several users only the previewed value, coloured by its change.
        /// </summary>
        public void draw_parameter(int x, int y, int type, int actor_index)
        {
            int old_value = -1;
            string s;
            if (actor_index == -1)
            {
                fontColor = system_color;
                {
                    s = Vocab.GetCharName(type);
                    draw_text_now(x, y, 80, WLH, s);
                }
            }
            else
            {
                int now_value = actors[actor_index].GetChar(type);
                if (new_actors[actor_index] != null)
                    old_value = new_actors[actor_index].GetChar(type);
                fontColor = normal_color;
                if (users.Count == 1)
                {
                    draw_text_now(x, y, 30, WLH, now_value.ToString(), 2);
                    if (old_value != now_value)
                    {
                        fontColor = system_color;
                        draw_text_now(x + 32, y, 20, WLH, ">", 1);
                        fontColor = new_parameter_color(now_value, old_value);
                        draw_text_now(x + 52, y, 30, WLH, old_value.ToString(), 2);
                    }
                }
                else
                {
                    fontColor = new_parameter_color(now_value, old_value);
                    draw_text_now(x, y, 30, WLH, old_value.ToString(), 2);
                }
            }
        }

        /// <summary>
        /// Draws parameter types 4 to 11, starting one row above y, and returns the top of the last
        /// row, y + 6·WLH. A null preview slot draws nothing and returns y.
        /// </summary>
        public int draw_actor_parameter_change(int index, int x, int y)
        {
            int k = -1;
            if (index == -1)
            {
                fontColor = normal_color;
                for (int i = 4; i < 12; i++)
                {
                    draw_parameter(x, y + WLH * k, i, -1);
                    k++;
                }
            }
            else
            {
                fontColor = normal_color;
                if (new_actors[index] == null)
                    return y;
                for (int i = 4; i < 12; i++)
                {
                    draw_parameter(x, y + WLH * k, i, index);
                    k++;
                }
            }
            return WLH * (k - 1) + y;
        }

        /// <summary>
        /// Compares the second argument with the first: higher gives power_up_color, equal gives
        /// normal_color, lower gives power_down_color.
        /// </summary>
        public Color new_parameter_color(int old_value, int new_value)
        {
            if (new_value > old_value)
                return power_up_color;
            else if (new_value == old_value)
                return normal_color;
            else
                return power_down_color;
        }

    }
}
