/*
 * Shows a shop side panel for the highlighted item. It compares the party as it stands, held in
 * actors, with preview actors passed to set_new_parameters, held in new_actors. For an Item, Draw
 * hands off to DrawItemInfo, which builds a centred block from the top down: count owned, name and
 * icon, occasion and scope, price, damage or recovery figures, specials, then wrapped icon rows
 * for added and removed states. For equipment, Draw puts a column of eight parameter names beside
 * one column per actor with a preview, each showing the actor's value against the previewed one,
 * coloured by the direction of change. For equipment, set_new_parameters must run before Draw so
 * that users and new_actors match.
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
    class Window_ShopStatus : Window_Base
    {
        /// <summary>
        /// Four fixed slots, filled in party order by the constructor. Draw reads these by
        /// actor.index, so an actor's index must equal its slot here.
        /// </summary>
        private Game_Actor[] actors = new Game_Actor[4] { null, null, null, null };
        /// <summary>
        /// Preview actors supplied by set_new_parameters. A null slot means that actor is not
        /// compared and gets no column.
        /// </summary>
        private Game_Actor[] new_actors = new Game_Actor[4] { null, null, null, null };
        public BaseItem item;

        /// <summary>
        /// Current actors whose preview slot is non-null, in slot order. Its count sets the column
        /// spacing in Draw and decides whether draw_parameter shows a before-and-after pair.
        /// </summary>
        private List<Game_Actor> users = new List<Game_Actor>();

        private string[] weapon_bonus_names = new string[] { "Max" + Vocab.hp, "Max" + Vocab.mp, Vocab.eva,  Vocab.dmg, Vocab.cri,
             Vocab.mdmg, Vocab.ini, Vocab.res};

        private string[] state_bonus_names = new string[] { Vocab.atk, Vocab.def, Vocab.spi, Vocab.agi, Vocab.dmg, "Max" + Vocab.hp,
             Vocab.mdmg, "Max" + Vocab.mp, Vocab.ini, Vocab.cri, Vocab.eva, Vocab.res};

        public Window_ShopStatus(int x, int y) : base()
        {
            initialize(new Rectangle(x, y, 240, 304));
            // More than four party members would overrun the four slots of actors, and fewer leave
            // the trailing slots null.
            List<Game_Battler> temp_party_members = Globals.game_party.members();
            for (int i = 0; i < temp_party_members.Count; i++)
                actors[i] = (Game_Actor)temp_party_members[i];
            item = null;
            active = false;
        }

        /// <summary>
        /// Rebuilt by set_new_parameters, with one array of current equipment per preview slot.
        /// </summary>
        private List<BaseItem[]> data = new List<BaseItem[]>();
        public void set_new_parameters(Game_Actor[] temp_actors)
        {
            new_actors = temp_actors;
            data = new List<BaseItem[]>();
            users = new List<Game_Actor>();
            // Walks every slot of temp_actors and reads actors[i] even when the preview slot is
            // null, so actors needs a non-null entry for each of those slots.
            for (int i = 0; i < new_actors.Length; i++)
            {
                if (new_actors[i] != null)
                    users.Add(actors[i]);
                data.Add(actors[i].equips.ToArray());
            }
        }

        public override void Draw()
        {
            if (!visible)
                return;
            base.Draw();
            if (item != null)
            {
                fontColor = normal_color;
                // Equipment layout starts one WLH in from the corner; the Item branch below moves
                // both coordinates to half a WLH.
                int y = WLH, x = WLH, width = rectangle.Width - WLH;
                if (item is Item)
                {
                    x = WLH / 2;
                    y = WLH / 2;
                    DrawItemInfo(ref y, ref x);
                }
                else
                {
                    // The owned count includes copies the party has equipped. It is right-aligned
                    // on the header row, with the weapon or armour kind left-aligned on the same
                    // row.
                    draw_text_now(x - WLH / 2, y - WLH / 2, rectangle.Width - WLH, WLH, string.Format("{0}: {1}", Vocab.Possession, Globals.game_party.equipped_number(item) + Globals.game_party.item_number(item)), 2);
                    draw_text_now(WLH, y - WLH / 2, rectangle.Width - WLH, WLH, item is Weapon ? Vocab.weapon : armorKindToString(item.kind), 0);
                    // Index -1 draws no character but still returns y + 2·WLH. With y = WLH this
                    // makes c = 3.5·WLH, and the label column's parameters are drawn from y + c =
                    // 4.5·WLH, level with the actor columns.
                    int c = draw_actor_equip(-1, x, y) + WLH / 2;

                    draw_actor_parameter_change(-1, x, y + c);

                    int u = 1;
                    // Splits the inner width into users.Count + 1 columns, the first for labels.
                    // With two users each column is (rectangle.Width - 2·WLH)/3 wide, and user u
                    // sits at x + s·u + WLH/2.
                    int s = (rectangle.Width - WLH * 2) / (users.Count + 1);
                    foreach (Game_Actor actor in users)
                    {
                        c = draw_actor_equip(actor.index, x + s * u + WLH / 2, y) + WLH / 2;
                        draw_actor_parameter_change(actor.index, x + s * u + WLH / 2, y + c);
                        u++;
                    }
                }
            }
        }
        /// <summary>
        /// Both coordinates are passed by reference. The method advances y down the panel and
        /// restores x after each icon section.
        /// </summary>
        void DrawItemInfo(ref int y, ref int x)
        {
            Item item = (Item)this.item;
            // Most entries step down by height, one and a half WLH, which leaves a gap between
            // rows.
            int width = rectangle.Width - WLH, height = 3 * WLH / 2;
            draw_text_now(x, y, width, WLH,  string.Format("{0}: {1}", Vocab.Possession, Globals.game_party.equipped_number(item)+Globals.game_party.item_number(item)), 1);
            y += WLH;
            y= DrawItemBasicInfos(item, x, y, width);
            draw_text_now(x, y, width, WLH, string.Format(Vocab.usable_on, item.isRation ? Vocab.AfterBattles : Vocab.OccasionToString(item.occasion), Vocab.ScopeToString(item.scope)), 1);
            y += height;
            draw_text_now(x, y, width, WLH, string.Format(Vocab.PriceIsX, item.price), 0);
            // Drawn on the same row as the price and right-aligned, since y is not advanced
            // between the two.
            if (item.consumable)
                draw_text_now(x, y, width, WLH, Vocab.Consumable, 2);
            y += height;

            // A positive base_damage reads as damage and a negative one as healing, shown by
            // absolute value. Zero skips both rows, including the attack and spirit factors.
            if (item.base_damage != 0)
            {
                draw_text_now(x, y, width, WLH, string.Format(item.base_damage > 0 ? Vocab.BaseDmg : Vocab.BaseHeal, Math.Abs(item.base_damage)), 0);
                draw_text_now(x, y, width, WLH, string.Format(Vocab.ItemVariance, item.variance), 2);
                y += height;


                draw_text_now(x, y, width, WLH, string.Format(Vocab.AttackForce, item.atk_f), 0);
                draw_text_now(x, y, width, WLH, string.Format(Vocab.SpiritForce, item.spi_f), 2);
                y += height;
            }
            // Each recovery row appears if either the flat amount or the rate is positive, and
            // then shows both.
            if (item.hp_recovery > 0 || item.hp_recovery_rate > 0)
            {
                draw_text_now(x, y, width, WLH, string.Format(Vocab.XRecoveredY, Vocab.hp, item.hp_recovery), 0);
                draw_text_now(x, y, width, WLH, "+ " + item.hp_recovery_rate + " %", 2);
                y += height;
            }
            if (item.mp_recovery > 0 || item.mp_recovery_rate > 0)
            {
                draw_text_now(x, y, width, WLH, string.Format(Vocab.XRecoveredY, Vocab.mp, item.mp_recovery), 0);
                draw_text_now(x, y, width, WLH, "+ " + item.mp_recovery_rate + " %", 2);
                y += height;
            }
            string s1 = Vocab.SkillToSpecial(item);
            // Vocab.SkillToSpecial returns Vocab.None when there is nothing to list, and then this
            // row is skipped.
            if (s1 != Vocab.None)
            {
                draw_text_now(x, y, width, WLH, string.Format(Vocab.specials, s1), 1);
                y += height;
            }

            if (item.plus_state_set.Length > 0)
            {
                int lx = x;
                int remainlength = (int)Globals.Fonts[0].MeasureString(Vocab.effect).X;
                // A stun icon, if present, counts toward the icons to wrap.
                int maxspell = item.plus_state_set.Length + (item.stun > 0 ? 1 : 0);
                int s2 = maxspell, c = 1;
                // Finds the fewest rows c whose widest row, ceil(maxspell/c) icons of 26 pixels
                // plus the label, fits the available width. Example: 10 icons with a 60-pixel
                // label against 200 pixels gives 320, so c = 2 and s2 = 5, giving 190 and two rows
                // of five.
                while ((s2 * 26 + remainlength) > rectangle.Width-WLH/2)
                {
                    c++;
                    s2 = maxspell / c + (maxspell % c > 0 ? 1 : 0);
                }
                // The label is centred vertically against the c icon rows.
                draw_text_now(x, y + (c - 1) * WLH / 2, width, WLH, Vocab.effect, 0);
                x += remainlength;
                int i = 1;
                for (int u = 0; u < item.plus_state_set.Length; u++)
                {
                    // State ids are 1-based, hence j - 1 into data_states.
                    int j = item.plus_state_set[u], k = Globals.data_states[j - 1].icon_index;
                    draw_icon(k, x, y);
                    i++;
                    x += 26;
                    // After s2 icons, x returns to the indent past the label and y moves down a
                    // row.
                    if (i > s2)
                    {
                        x = lx + remainlength;
                        y += height;
                        i = 1;
                    }
                }
                // Drawn at the position after the last state icon, which may be the start of a new
                // row.
                if(item.stun>0)
                    draw_icon(item.stun + 975, x,y);
                // Restores x so later sections start at the left margin.
                x = lx;
                y += height;
            }

            if (item.minus_state_set.Length > 0)
            {
                int lx = x;
                int remainlength = (int)Globals.Fonts[0].MeasureString(Vocab.removes).X;
                int maxspell = item.minus_state_set.Length;
                int s2 = maxspell, c = 1;
                // Same row-count search as for the effect icons, but with no stun icon.
                while ((s2 * 26 + remainlength) > rectangle.Width - WLH / 2)
                {
                    c++;
                    s2 = maxspell / c + (maxspell % c > 0 ? 1 : 0);
                }
                draw_text_now(x, y + (c - 1) * WLH / 2, width, WLH, Vocab.removes, 0);
                x += remainlength;
                int i = 1;
                for (int u = 0; u < item.minus_state_set.Length; u++)
                {
                    int j = item.minus_state_set[u], k = Globals.data_states[j - 1].icon_index;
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
                y += height;
            }
        }
        
        /// <summary>
        /// Builds the special-effect text from two flags. It is empty when neither is set, one
        /// phrase when one is set, and the absorb phrase appended after the MP phrase when both
        /// are.
        /// </summary>
        private string SkillToSpecial(UsableItem skill)
        {
            int amount = 0;
            string s1 = "";
            if (skill.damage_to_mp)
            {
                s1 = "MP damage";
                amount++;
            }
            if (skill.absorb_damage)
            {
                if (amount == 0)
                    s1 = "Absorb effect";
                else
                    s1 += "Absorb effect";
            }
            return s1;
        }
        /// <summary>
        /// Maps occasion codes 1 to 3 to text; any other value, including 0, reads as always.
        /// </summary>
        private string OccasionToString(int occasion)
        {
            string s;
            switch (occasion)
            {
                case 1:
                    s = "in battle";
                    break;
                case 2:
                    s = "from menu";
                    break;
                case 3:
                    s = "passive";
                    break;
                default:
                    s = "always";
                    break;
            }
            return s;
        }
        /// <summary>
        /// Maps scope codes 1 to 11 to a target description; any other value reads as no-one.
        /// </summary>
        private string ScopeToString(int scope)
        {
            string s;
            switch (scope)
            {
                case 1:
                    s = "1 opponent";
                    break;
                case 2:
                    s = "all enemies";
                    break;
                case 3:
                    s = "1 opponent dual";
                    break;
                case 4:
                    s = "1 random opponent";
                    break;
                case 5:
                    s = "2 random opponents";
                    break;
                case 6:
                    s = "3 random opponents";
                    break;
                case 7:
                    s = "1 ally";
                    break;
                case 8:
                    s = "all allies";
                    break;
                case 9:
                    s = "1 dead ally";
                    break;
                case 10:
                    s = "all dead allies";
                    break;
                case 11:
                    s = "the caster";
                    break;
                default:
                    s = "no-one";
                    break;
            }
            return s;
        }

        /// <summary>
        /// A non-negative index draws that party actor's sprite one row down. Any index returns y +
        /// 2·WLH, so the label column reserves the same height as the actor columns.
        /// </summary>
        public int draw_actor_equip(int actor_index, int x, int y)
        {
            if (actor_index >= 0)
                draw_actor_character(Globals.game_party.actor(actor_index), x, y + WLH);
            y += WLH * 2;
            return y;
        }

        /// <summary>
        /// Draws the name centred, then an armour kind line for Armor, then the icon 1.5·WLH lower
        /// and 12 pixels left of centre. Returns y a further 1.5·WLH below the icon, ready for the
        /// next row.
        /// </summary>
        private int DrawItemBasicInfos(BaseItem weapon, int x, int y, int width)
        {
            draw_text_now(x, y, width, WLH, weapon.loc_name, 1);
            if (weapon is Armor)
            {
                y += WLH;
                draw_text_now(x, y, width, WLH, "(" + armorKindToString((weapon as Armor).kind) + ")", 1);
            }
            y += WLH / 2 * 3;
            draw_icon(weapon.icon_index, x+ width/2-12, y);
            y += WLH / 2 * 3;
            return y;
        }

        /// <summary>
        /// Armour kinds 0 to 3 map to the four Vocab armour names; anything else shows Not-Set.
        /// </summary>
        private string armorKindToString(int kind)
        {
            switch (kind)
            {
                case 0:
                    return Vocab.armor1;
                case 1:
                    return Vocab.armor2;
                case 2:
                    return Vocab.armor3;
                case 3:
                    return Vocab.armor4;
                default:
                    return "Not-Set";
            }
        }

        /// <summary>
        /// Draws eight parameters, types 4 to 11, starting one row above y because k starts at -1,
        /// so rows fall at y - WLH through y + 6·WLH. Returns y + 6·WLH, the top of the last row.
        /// Index -1 draws the names; an actor with a null preview slot draws nothing and gets y
        /// back unchanged.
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
        /// Returns the actor's first weapon slot, whatever it holds.
        /// </summary>
        public Weapon weaker_weapon(Game_Actor actor)
        {
            return actor.weapons[0];
        }
        
        /// <summary>
        /// Higher new values get power_up_color, equal ones normal_color, lower ones
        /// power_down_color. draw_parameter passes the actors value first and the new_actors value
        /// second.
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

        public void draw_parameter(int x, int y, int type, int actor_index)
        {
            // Stays -1 when the preview slot is null. draw_actor_parameter_change returns early in
            // that case, so this -1 is not drawn from that path.
            int old_value = -1;
            string s;
            if (actor_index == -1)
            {
                fontColor = system_color;
                s = Vocab.GetCharName(type);
                draw_text_now(x, y, 80, WLH, s);
            }
            else
            {
                int now_value = actors[actor_index].GetChar(type);
                if (new_actors[actor_index] != null)
                    old_value = new_actors[actor_index].GetChar(type);
                fontColor = normal_color;
                // With one compared actor there is room for the current value, an arrow and the
                // previewed value, the arrow pair only when they differ. With more columns only
                // the previewed value is shown, coloured by its change.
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
    }
}
