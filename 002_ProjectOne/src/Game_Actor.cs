/*
 * Models one party member for battle and menus. Its stats are built from the database actor and
 * class entries plus equipped items, active states and the flat bonuses of equipped skills, and
 * they are read through the base battler's properties. Levels follow a cumulative experience
 * table, equipment changes move items to and from the party inventory, and skills pass from an
 * acquired inventory into an equipped list whose passive effects are added or removed as they
 * change. A new actor is built with initialize(id); a loaded one uses the default constructor
 * followed by binary_read, which rebuilds the experience table and the cached max HP/MP. Much of
 * the code reads and changes the shared Globals tables, party and troop.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ProjectOne
{
    // Encapsulates all information about actors (player characters)
    public class Game_Actor : Game_Battler, IBinarizable
    {
        /// <summary>
        /// Display name that can be changed at runtime; loc_name reads the database actor's name
        /// instead.
        /// </summary>
        public string _name;
        public string character_name;
        public int character_index;
        public string face_name;
        public int face_index;
        public int _class_id;
        public int weapon_id;
        public int armor1_id;
        public int armor2_id;
        public int armor3_id;
        public int armor4_id;
        /// <summary>
        /// Level indexes exp_list directly, so it must stay within 1..99 for the table lookups and
        /// the next-level lookup at level + 1.
        /// </summary>
        public int level;
        public int exp;
        /// <summary>
        /// Bounds that maxcp clamps to, so maxcp stays between 0 and 20 whatever cp_plus holds.
        /// </summary>
        private static int CP_MAX = 20;
        private static int CP_MIN = 0;
        /// <summary>
        /// change_exp caps experience at exp_list[max_level], so this value sets the highest level
        /// that experience can reach.
        /// </summary>
        public static int max_level = 99;
        public int actor_id;
        /// <summary>
        /// Rises by 3 on every level_up and falls by 3 on every level_down.
        /// </summary>
        public int levelup_points;
        /// <summary>
        /// Skills the actor owns but has not necessarily equipped; the equipped ones live in
        /// skills_id. The list is kept sorted by sortSkills after every change.
        /// </summary>
        public List<int> skillInventory_id
        {
            get { return this._skillInventory; }
            set { this._skillInventory = value; }
        }
        public List<int> _skillInventory = new List<int>();

        /// <summary>
        /// Index is a level and each entry is the total experience needed to reach it; entry 100 is
        /// 0 and marks the end of the table.
        /// </summary>
        public int[] exp_list;
        /// <summary>
        /// Created in initialize and only written or read by the save code when actor_id is below
        /// 5.
        /// </summary>
        public Actor_Stats stats;
        /// <summary>
        /// Used before binary_read: it sets only the unit sides and leaves every actor field to be
        /// filled from the stream.
        /// </summary>
        public Game_Actor()
            : base()
        {
            this.friendly_unit_type = Unit_Type.Party;
            this.enemy_unit_type = Unit_Type.Troop;
            this.isRightUnit = false;
        }
        public Game_Actor(int actor_id)
            : base()
        {
            // initialize runs before the unit sides are set, so setup and recover_all see the
            // defaults from the base constructor.
            initialize(actor_id);
            this.friendly_unit_type = Unit_Type.Party;
            this.enemy_unit_type = Unit_Type.Troop;
            this.isRightUnit = false;
        }

        /// <summary>
        /// The fields are written in a fixed order that binary_read must mirror exactly. The stats
        /// block is present only for actor ids below 5, and the reader uses the same test, so the
        /// two ends stay aligned.
        /// </summary>
        public void binary_write(BinaryWriter bw)
        {
            base.binary_write(bw);
            bw.Write(this._name);
            bw.Write(character_name);
            bw.Write(character_index);
            bw.Write(face_name);
            bw.Write(face_index);
            bw.Write(_class_id);
            bw.Write(weapon_id);
            bw.Write(armor1_id);
            bw.Write(armor2_id);
            bw.Write(armor3_id);
            bw.Write(armor4_id);
            bw.Write(level);
            bw.Write(exp);
            bw.Write(actor_id);
            // Written through a list extension; binary_read reads it back with
            // BinaryExtensions.ReadListInt32 at the same point in the stream.
            this._skillInventory.binary_write(bw);
            bw.Write(this.position);
            if (actor_id < 5)
            {
                stats.binary_write(bw);
            }

        }
        /// <summary>
        /// Reads the fields in the same order as binary_write. exp_list is not saved, so it is
        /// rebuilt here, and the max HP/MP caches are refreshed from the restored equipment and
        /// level.
        /// </summary>
        public void binary_read(BinaryReader br)
        {
            base.binary_read(br);
            this._name = br.ReadString();
            character_name = br.ReadString();
            character_index = br.ReadInt32();
            face_name = br.ReadString();
            face_index = br.ReadInt32();
            _class_id = br.ReadInt32();
            weapon_id = br.ReadInt32();
            armor1_id = br.ReadInt32();
            armor2_id = br.ReadInt32();
            armor3_id = br.ReadInt32();
            armor4_id = br.ReadInt32();
            level = br.ReadInt32();
            exp = br.ReadInt32();
            actor_id = br.ReadInt32();
            this._skillInventory = BinaryExtensions.ReadListInt32(br);
            this.position = br.ReadInt32();

            if (actor_id < 5)
            {
                stats = new Actor_Stats(br);
            }
            // make_exp_list must run before anything reads exp_list, such as the level-up loop or
            // the experience strings.
            make_exp_list();
            this.cached_maxhp = maxhp;
            this.cached_maxmp = maxmp;
            this.isRightUnit = false;
        }

        internal override string name
        {
            get { return _name; }
            set { _name = value; }
        }
        public override string loc_name
        {
            // Always reads the database actor's name, so a rename through the name property does
            // not change what is shown here.
            get { return this.actor.name; }
        }
        public List<int[]> leader_bonuses_skills = new List<int[]>();
        /// <summary>
        /// Builds a fresh base list on every call and appends the bonuses from skills, so repeated
        /// calls do not pile up entries.
        /// </summary>
        public List<int[]> leader_bonuses(int position)
        {
            List<int[]> basic = leader_bonuses_base(position);
            if (leader_bonuses_skills.Count > 0)
                basic.AddRange(leader_bonuses_skills);
            return basic;
        }
        /// <summary>
        /// Returns two arrays, each holding a leading code followed by an amount. The amounts
        /// depend on the actor id, the slot position and the level.
        /// </summary>
        public List<int[]> leader_bonuses_base(int position)
        {
            int[] first;
            int[] second;

            // Level 5 gives tx = 10, ty = 0, tz = -10. Level 15 gives tx = 20 + 5 = 25, ty = 5, tz
            // = -20 + 5 = -15. The first ten levels weigh double, and tz is negative up to level
            // 20.
            int tx = System.Math.Min(10, level) * 2 + System.Math.Max(level - 10, 0);
            int ty = System.Math.Max(level - 10, 0);
            int tz = -System.Math.Min(10, level) * 2 + System.Math.Max(level - 10, 0);

            int[] leader_penalties;
            // Slot 0 gets {tx, tz}, slot 1 gets {ty, ty}, and every other slot gets the mirror
            // {tz, tx}. This decides which of the two bonuses is positive.
            switch (position)
            {
                case 0:
                    leader_penalties = new int[] { tx, tz };
                    break;
                case 1:
                    leader_penalties = new int[] { ty, ty };
                    break;
                default:
                    leader_penalties = new int[] { tz, tx };
                    break;
            }

            switch (this.actor_id)
            {
                case 1:
                    first = new int[] { 2, leader_penalties[0] * spi_to_mp };
                    second = new int[] { 10, leader_penalties[1] * spi_to_matk };
                    break;
                case 2:
                    first = new int[] { 13, leader_penalties[0] * def_to_res, 0 };
                    // Divides the magnitude but keeps the sign and a magnitude of at least 1, so a
                    // nonzero penalty never truncates to 0. A zero penalty stays 0 because Sign(0)
                    // is 0.
                    second = new int[] { 9, System.Math.Sign(leader_penalties[1]) * System.Math.Max(System.Math.Abs(leader_penalties[1]) / cri_to_def, 1) };
                    break;
                case 3:
                    first = new int[] { 1, leader_penalties[0] * atk_to_hp };
                    second = new int[] { 8, leader_penalties[1] * atk_to_dmg };
                    break;
                default:
                    first = new int[] { 4, System.Math.Sign(leader_penalties[0]) * System.Math.Max(System.Math.Abs(leader_penalties[0]) / eva_to_agi, 1) };
                    // Plain integer division here, so small amounts can truncate to 0, unlike the
                    // first entry.
                    second = new int[] { 11, leader_penalties[1] / ini_to_agi };
                    break;
            }
            List<int[]> leader_bonuses_base = new List<int[]>();
            leader_bonuses_base.Add(first);
            leader_bonuses_base.Add(second);
            return leader_bonuses_base;
        }

        /// <summary>
        /// Gives how many points the total from CP_CALC_EXP would rise if the stat at index (0 atk,
        /// 1 spi, 2 def, 3 agi) went up by one. Any other index leaves the stats unchanged and
        /// yields 0.
        /// </summary>
        public double CP_CALC_DELTA_PLUS1(int index)
        {
            int[] chars = new int[] { atk, spi, def, agi };
            if (index >= 0 && index < 4)
                chars[index]++;
            int pp = 0;
            for (int i = 0; i < 4; i++)
                pp += char_to_pp(chars[i]);
            return pp - CP_CALC_EXP;
        }

        /// <summary>
        /// Sums char_to_pp over atk, spi, def and agi. Each stat above 14 contributes points on the
        /// staircase described at char_to_pp.
        /// </summary>
        public double CP_CALC_EXP
        {
            get
            {
                int[] chars = new int[] { atk, spi, def, agi };
                int pp = 0;
                for (int i = 0; i < 4; i++)
                    pp += char_to_pp(chars[i]);
                return pp;
            }
        }

        /// <summary>
        /// Sums the pp cost of every equipped skill.
        /// </summary>
        public double CP_CALC_USED
        {
            get
            {
                int cp_used = 0;
                foreach (RPG.Skill s in skills)
                    cp_used += s.pp;

                return cp_used;
            }
        }
        public int cp
        {
            get
            {
                // Free points, floored at 0 so that spending more than the total does not show as
                // negative.
                return (int)Math.Max(CP_CALC_EXP - CP_CALC_USED, 0);
            }
        }
        public int maxcp
        {
            get
            {
                return (int)Math.Max(Math.Min(CP_CALC_EXP + cp_plus, CP_MAX), CP_MIN);
            }
        }
        /// <summary>
        /// Saved and loaded with the actor. leader_bonuses takes the slot as a parameter and does
        /// not read this field.
        /// </summary>
        public int position = 1;
        public bool all_78
        {
            get
            {
                // True only when all four primary stats are 78 or more.
                return this.atk >= 78 && this.def >= 78 && this.agi >= 78 && this.spi >= 78;
            }
        }
        /// <summary>
        /// Order matters: the base reset comes first, then setup copies database values and fills
        /// HP/MP, then a fresh stats record is tagged with the id.
        /// </summary>
        public void initialize(int actor_id)
        {
            initialize();
            this.setup(actor_id);
            this.last_skill_id = 0;
            this.stats = new Actor_Stats();
            this.stats.actor_id = actor_id;
        }
        /// <summary>
        /// Copies graphics, class, equipment and starting level from the database actor. Experience
        /// starts exactly at the threshold of that level, with no skills equipped. Extra values are
        /// cleared before recover_all so HP and MP fill to the maxima without stale bonuses.
        /// </summary>
        public void setup(int actor_id)
        {
            this.actor_id = actor_id;
            this.name = this.actor.name;
            this.character_name = this.actor.character_name;
            this.character_index = this.actor.character_index;
            this.face_name = this.actor.face_name;
            this.face_index = this.actor.face_index;
            this._class_id = this.actor.class_id;
            this.weapon_id = this.actor.weapon_id;
            this.armor1_id = this.actor.armor1_id;
            this.armor2_id = this.actor.armor2_id;
            this.armor3_id = this.actor.armor3_id;
            this.armor4_id = this.actor.armor4_id;
            this.level = this.actor.initial_level;
            exp_list = new int[101];
            this.make_exp_list();
            this.exp = this.exp_list[this.level];
            this.skills_id = new List<int>();
            clear_extra_values();
            this.recover_all();
            this.cached_maxhp = maxhp;
            this.cached_maxmp = maxmp;
        }
        internal override bool isActor { get { return true; } }
        internal int id { get { return this.actor_id; } }
        internal int party_id
        {
            get
            {
                // Position of this actor's id in the party's id list, or -1 when the actor is not
                // in the party.
                for (int i = 0; i < Globals.game_party.actors.Count; i++)
                {
                    if (Globals.game_party.actors[i] == this.id)
                        return i;
                }
                return -1;
            }
        }
        /// <summary>
        /// Position in the party member list, matched by name; falls back to 0 when no member
        /// matches.
        /// </summary>
        public override int index
        {
            get
            {
                List<Game_Battler> party_members = Globals.game_party.members();
                for (int i = 0; i < party_members.Count; i++)
                {
                    if (((Game_Actor)party_members[i]).name == this.name)
                        return i;
                }
                return 0;
            }
        }
        /// <summary>
        /// The database tables are 0-based while ids are 1-based, hence the -1 here and in the
        /// other lookups below.
        /// </summary>
        internal override RPG.Actor actor { get { return Globals.data_actors[this.actor_id - 1]; } }
        internal RPG.Class data_class { get { return Globals.data_classes[this._class_id - 1]; } }
        internal List<RPG.Skill> skill_inventory
        {
            get
            {
                List<RPG.Skill> temp = new List<RPG.Skill>();
                foreach (int id in this.skillInventory_id)
                    temp.Add(Globals.data_skills[id - 1]);
                return temp;
            }
        }
        /// <summary>
        /// Always exactly one entry, null when unarmed, so weapons[0] is always valid.
        /// </summary>
        internal List<RPG.Weapon> weapons
        {
            get
            {
                List<RPG.Weapon> temp = new List<RPG.Weapon>();
                temp.Add(this.weapon_id > 0 ? Globals.data_weapons[this.weapon_id - 1] : null);
                return temp;
            }
        }
        /// <summary>
        /// Always four entries in slot order, with null for an empty slot.
        /// </summary>
        internal List<RPG.Armor> armors
        {
            get
            {
                List<RPG.Armor> temp = new List<RPG.Armor>();
                temp.Add(this.armor1_id == 0 ? null : Globals.data_armors[this.armor1_id - 1]);
                temp.Add(this.armor2_id == 0 ? null : Globals.data_armors[this.armor2_id - 1]);
                temp.Add(this.armor3_id == 0 ? null : Globals.data_armors[this.armor3_id - 1]);
                temp.Add(this.armor4_id == 0 ? null : Globals.data_armors[this.armor4_id - 1]);
                return temp;
            }
        }
        /// <summary>
        /// Five entries: index 0 is the weapon and 1..4 are armor slots 1..4, the same numbering
        /// that change_equip and the class_id setter use.
        /// </summary>
        internal List<RPG.BaseItem> equips
        {
            get
            {
                List<RPG.BaseItem> temp = new List<RPG.BaseItem>();
                foreach (RPG.BaseItem wep in this.weapons)
                    temp.Add(wep);
                foreach (RPG.BaseItem arm in this.armors)
                    temp.Add(arm);
                return temp;
            }
        }
        /// <summary>
        /// Entry i adds (i - 1) * 100 to the one before it: [2] = 100, [3] = 300, [4] = 600, up to
        /// [99] = 100 * (1 + ... + 98) = 485100. Entry 100 is left at 0 to end the level-up loop.
        /// </summary>
        public void make_exp_list()
        {
            this.exp_list = new int[101];
            this.exp_list[1] = this.exp_list[100] = 0;
            for (int i = 2; i < 100; i++)
            {
                this.exp_list[i] = this.exp_list[i - 1] + (i-1) * 100;
            }
        }
        /// <summary>
        /// The class's element rank selects a base percentage from the table. Each armor or state
        /// that lists the element then halves it with integer division. For example, rank 1 gives
        /// 200, one matching armor gives 100, and one matching state gives 50.
        /// </summary>
        public override int element_rate(int element_id)
        {
            int weak_index = this.data_class.element_ranks[element_id, 0, 0];
            int value = new int[] { 0, 200, 150, 100, 50, 0, -100 }[weak_index];
            foreach (RPG.Armor armor in this.armors)
            {
                if (armor != null && armor.element_set.Contains(element_id))
                    value /= 2;
            }
            foreach (RPG.State state in this.states)
            {
                if (state != null && state.element_set.Contains(element_id))
                    value /= 2;
            }
            return value;
        }
        public override int state_probability(int state_id)
        {
            // States flagged nonresistance always land; the others succeed at 100 minus res
            // percent.
            if (Globals.data_states[state_id - 1].nonresistance)
                return 100;
            return 100 - this.res;
        }
        /// <summary>
        /// Immunity comes only from armor state sets; states and the class play no part.
        /// </summary>
        public override bool state_resist(int state_id)
        {
            foreach (RPG.Armor armor in this.armors)
            {
                if (armor != null && armor.state_set.Contains(state_id))
                    return true;
            }
            return false;
        }
        internal override List<int> element_set
        {
            get
            {
                List<int> temp = new List<int>();
                // weapons always holds one entry, so the result is the element set of the equipped
                // weapon, or empty when unarmed.
                if (weapons.Count == 0)
                    return new List<int>() { 1 };
                foreach (RPG.Weapon weapon in weapons)
                {
                    if (weapon != null)
                        temp.AddRange(weapon.element_set);
                }
                return temp;
            }
        }
        internal override List<int> plus_state_set
        {
            get
            {
                List<int> temp = new List<int>();
                foreach (RPG.Weapon weapon in weapons)
                {
                    if (weapon != null)
                        temp.AddRange(weapon.state_set);
                }
                return temp;
            }
        }
        internal override int maxhp_limit { get { return 9999; } }
        internal override int base_maxhp
        {
            get
            {
                // Base HP is 100 plus atk times atk_to_hp, then each equipped item's maxhp_plus.
                int value = (100 + this.atk * atk_to_hp);
                foreach (RPG.Armor esquip in this.armors)
                {
                    if (esquip != null)
                        value += esquip.maxhp_plus;
                }
                foreach (RPG.Weapon wep in this.weapons)
                {
                    if (wep != null)
                        value += wep.maxhp_plus;
                }
                return value;
            }
        }
        internal override int base_maxmp
        {
            get
            {
                // Base MP is 50 plus spi times spi_to_mp, then each equipped item's maxmp_plus.
                int value = (50 + spi * spi_to_mp);
                foreach (RPG.Armor esquip in this.armors)
                {
                    if (esquip != null)
                        value += esquip.maxmp_plus;
                }
                foreach (RPG.Weapon wep in this.weapons)
                {
                    if (wep != null)
                        value += wep.maxmp_plus;
                }
                return value;
            }
        }
        internal override int base_atk
        {
            get
            {
                // Starts from the database actor's parameter table for this stat and adds every
                // equipped item's matching value. base_def, base_spi and base_agi follow the same
                // pattern with their own table rows.
                int value = this.actor.parameters[2, 1, 0];
                foreach (RPG.Armor esquip in this.armors)
                {
                    if (esquip != null)
                        value += esquip.atk;
                }
                foreach (RPG.Weapon wep in this.weapons)
                {
                    if (wep != null)
                        value += wep.atk;
                }
                return value;
            }
        }
        internal override int base_def
        {
            get
            {
                int value = this.actor.parameters[3, 1, 0];
                foreach (RPG.Armor esquip in this.armors)
                {
                    if (esquip != null)
                        value += esquip.def;
                }
                foreach (RPG.Weapon wep in this.weapons)
                {
                    if (wep != null)
                        value += wep.def;
                }
                return value;
            }
        }
        internal override int base_spi
        {
            get
            {
                int value = this.actor.parameters[4, 1, 0];
                foreach (RPG.Armor esquip in this.armors)
                {
                    if (esquip != null)
                        value += esquip.spi;
                }
                foreach (RPG.Weapon wep in this.weapons)
                {
                    if (wep != null)
                        value += wep.spi;
                }
                return value;
            }
        }
        internal override int base_agi
        {
            get
            {
                int value = this.actor.parameters[5, 1, 0];
                foreach (RPG.Armor East4quip in this.armors)
                {
                    if (East4quip != null)
                        value += East4quip.agi;
                }
                foreach (RPG.Weapon wep in this.weapons)
                {
                    if (wep != null)
                        value += wep.agi;
                }
                return value;
            }
        }
        internal override int eva
        {
            get
            {
                // Derived from agi plus flat bonuses from gear. Each state then scales it by its
                // rate percent, truncating and clamping after every state, and only afterwards are
                // the states' flat bonuses added. For example, 30 with a state at eva_rate 50
                // gives 15, and that state's eva_plus of 5 makes 20.
                double value = (this.agi / eva_to_agi) + this.eva_plus;
                foreach (RPG.Armor esquip in this.armors)
                {
                    value += (esquip == null ? 0 : esquip.eva);
                }
                foreach (RPG.Weapon wep in this.weapons)
                {
                    if (wep != null)
                        value += wep.eva_plus;
                }
                foreach (RPG.State state in this.states)
                {
                    value *= (double)state.eva_rate / 100;
                    value = Math.Min(Math.Max((int)value, -999), 999);
                }
                foreach (RPG.State state in this.states)
                {
                    value += state.eva_plus;
                }


                value = Math.Min(Math.Max((int)value, -999), 999);

                return (int)value;
            }
            // Shifts eva_plus by the gap between the requested and current value, clamped to ±999.
            // Because state rates scale the sum, the getter can afterwards return something other
            // than the requested value.
            set
            {
                this.eva_plus += value - this.eva;
                this.eva_plus = Math.Min(Math.Max(this.eva_plus, -999), 999);
            }
        }
        internal override int res
        {
            get
            {
                // Same pipeline as eva, starting from def times def_to_res; state_probability uses
                // the result.
                double value = this.def * def_to_res + this.res_plus;
                foreach (RPG.Armor esquip in this.armors)
                {
                    value += (esquip == null ? 0 : esquip.res_plus);
                }
                foreach (RPG.Weapon wep in this.weapons)
                {
                    if (wep != null)
                        value += wep.res_plus;
                }
                foreach (RPG.State state in this.states)
                {
                    value *= (double)state.res_rate / 100;
                    value = Math.Min(Math.Max((int)value, -999), 999);
                }
                foreach (RPG.State state in this.states)
                {
                    value += state.res_plus;
                }

                value = Math.Min(Math.Max((int)value, -999), 999);

                return (int)value;
            }
            // Shifts res_plus by the gap to the requested value, clamped to ±999; active state
            // rates can make the result differ from it.
            set
            {
                this.res_plus += value - this.res;
                this.res_plus = Math.Min(Math.Max(this.res_plus, -999), 999);
            }
        }
        internal override int cri
        {
            get
            {
                // Starts from def / cri_to_def. The actor's critical_bonus flag and each weapon
                // with the flag each add a flat 5 before the state scaling.
                double value = this.def / cri_to_def + this.cri_plus;
                if (this.actor.critical_bonus == true)
                    value += 5;
                foreach (RPG.Weapon wep in this.weapons)
                {
                    if (wep != null)
                    {
                        if (wep.critical_bonus)
                            value += 5;
                        value += wep.cri_plus;
                    }
                }
                foreach (RPG.Armor esquip in this.armors)
                {
                    if (esquip != null)
                        value += esquip.cri_plus;
                }
                foreach (RPG.State state in this.states)
                {
                    value *= (double)state.cri_rate / 100;
                    value = Math.Min(Math.Max((int)value, -999), 999);
                }
                foreach (RPG.State state in this.states)
                {
                    value += state.cri_plus;
                }

                value = Math.Min(Math.Max((int)value, -999), 999);

                return (int)value;
            }
            // Shifts cri_plus by the gap to the requested value, clamped to ±999; active state
            // rates can make the result differ from it.
            set
            {
                this.cri_plus += value - this.cri;
                this.cri_plus = Math.Min(Math.Max(this.cri_plus, -999), 999);
            }
        }
        internal override int base_dmg
        {
            get
            {
                // Damage and magic damage scale from atk and spi, and initiative from agi divided
                // by ini_to_agi, each plus every equipped item's matching bonus.
                int value = this.atk * atk_to_dmg;
                foreach (RPG.Armor esquip in this.armors)
                {
                    if (esquip != null)
                        value += esquip.dmg_plus;
                }
                foreach (RPG.Weapon wep in this.weapons)
                {
                    if (wep != null)
                        value += wep.dmg_plus;
                }
                return value;
            }
        }
        internal override int base_mdmg
        {
            get
            {
                int value = this.spi * spi_to_matk;
                foreach (RPG.Armor esquip in this.armors)
                {
                    if (esquip != null)
                        value += esquip.mdmg_plus;
                }
                foreach (RPG.Weapon wep in this.weapons)
                {
                    if (wep != null)
                        value += wep.mdmg_plus;
                }
                return value;
            }
        }
        internal override int base_ini
        {
            get
            {
                int value = this.agi / ini_to_agi;
                foreach (RPG.Armor esquip in this.armors)
                {
                    if (esquip != null)
                        value += esquip.ini_plus;
                }
                foreach (RPG.Weapon wep in this.weapons)
                {
                    if (wep != null)
                        value += wep.ini_plus;
                }
                return value;
            }
        }
        internal int atk_animation_id
        {
            get
            {
                if (weapons[0] != null)
                    return weapons[0].animation_id;
                // Unarmed attacks use animation 1.
                return 1;
            }
        }
        internal int atk_animation_id2
        {
            get
            {
                return 0;
            }
        }
        internal string exp_s
        {
            get
            {
                // At level 99 the next entry, exp_list[100], is 0, so this and the two strings
                // below show dashes instead of numbers.
                return (this.exp_list[this.level + 1] > 0 ? this.exp.ToString() : "-------");
            }
        }
        internal string next_exp_s
        {
            get
            {
                return (this.exp_list[this.level + 1] > 0 ? this.exp_list[this.level + 1].ToString() : "-------");
            }
        }
        internal string next_rest_exp_s
        {
            get
            {
                return (this.exp_list[this.level + 1] > 0 ? (this.exp_list[this.level + 1] - this.exp).ToString() : "-------");
            }
        }
        public void change_equip_by_id(int equip_type, int item_id)
        {
            this.change_equip_by_id(equip_type, item_id, false);
        }
        /// <summary>
        /// equip_type 0 looks the item up in the weapon table; any other type looks it up in the
        /// armor table, both by 1-based id.
        /// </summary>
        public void change_equip_by_id(int equip_type, int item_id, bool test)
        {
            if (equip_type == 0)
                this.change_equip(equip_type, Globals.data_weapons[item_id - 1], test);
            else
                this.change_equip(equip_type, Globals.data_armors[item_id - 1], test);
        }
        /// <summary>
        /// Usable items are ignored. A weapon goes to slot 0 and an armor goes to slot kind + 1.
        /// </summary>
        public void change_equip(RPG.BaseItem item, bool test)
        {
            int equip_type = -1;
            if (item is RPG.UsableItem)
                return;
            else if (item is RPG.Weapon)
                equip_type = 0;
            else if (item is RPG.Armor)
                equip_type = item.kind + 1;
            this.change_equip(equip_type, item, test);
        }
        // test == true indicates the changed equipment is not taken from or returned to the party inventory (used when loading saves)
        public void change_equip(int equip_type, RPG.BaseItem item)
        {
            this.change_equip(equip_type, item, false);
        }
        /// <summary>
        /// Outside test mode the party must own the new item. The old item goes back to the
        /// inventory and the new one is taken out. HP and MP keep their ratio across the change in
        /// maxima: 50/100 HP with a new maxhp of 120 becomes 0.5 * 120 + 0.5 = 60.
        /// </summary>
        public void change_equip(int equip_type, RPG.BaseItem item, bool test)
        {
            RPG.BaseItem old_item = this.equips[equip_type];
            if (!test)
            {
                if (item != null && Globals.game_party.item_number(item) == 0)
                    return;
                if (old_item != null)
                    Globals.game_party.gain_item(old_item, 1);
                if (item != null)
                    Globals.game_party.lose_item(item, 1);
            }
            int id = (item == null ? 0 : item.id);
            float HP_percent = hp / (float)this.maxhp;
            float MP_percent = mp / (float)this.maxmp;

            switch (equip_type)
            {
                case 0: //Weapon1
                    this.weapon_id = id;
                    // A two-handed weapon with armor in slot 1 clears slot 1 through this same
                    // method. The recursion passes test along, so in normal mode the removed armor
                    // returns to the inventory. It ends because the check passes once the slot is
                    // empty.
                    if (!two_hands_legal) //unequip shield
                        this.change_equip(1, null, test);
                    break;
                case 1: //Armor1
                    this.armor1_id = id;
                    // The reverse case: putting armor in slot 1 while a two-handed weapon is held
                    // unequips the weapon.
                    if (!this.two_hands_legal)
                        this.change_equip(0, null, test);
                    break;
                case 2: //Armor2
                    this.armor2_id = id;
                    break;
                case 3: //Armor3
                    this.armor3_id = id;
                    break;
                case 4: //Armor4
                    this.armor4_id = id;
                    break;
                default:
                    break;
            }
            this.hp = (int)(HP_percent * maxhp + 0.5f);
            this.mp = (int)(MP_percent * maxmp + 0.5f);
            this.cached_maxhp = maxhp;
            this.cached_maxmp = maxmp;
        }
        /// <summary>
        /// Clears the slot holding this item id without touching the party inventory; for armor,
        /// only the first matching slot is cleared. Types are compared exactly, so subclasses of
        /// Weapon or Armor match neither branch.
        /// </summary>
        public void discard_equip(RPG.BaseItem item)
        {
            if (item.GetType() == typeof(RPG.Weapon))
            {
                if (this.weapon_id == item.id)
                    this.weapon_id = 0;
            }
            else if (item.GetType() == typeof(RPG.Armor))
            {
                if (this.armor1_id == item.id)
                    this.armor1_id = 0;
                else if (this.armor2_id == item.id)
                    this.armor2_id = 0;
                else if (this.armor3_id == item.id)
                    this.armor3_id = 0;
                else if (this.armor4_id == item.id)
                    this.armor4_id = 0;
            }
            this.cached_maxhp = maxhp;
            this.cached_maxmp = maxmp;
        }
        internal bool two_hands_legal
        {
            get
            {
                // False only when the weapon in slot 0 is two-handed and armor slot 1 is occupied.
                if (weapons[0] != null && weapons[0].two_handed && armor1_id != 0)
                    return false;
                if (weapons.Count > 1 && weapons[1] != null && weapons[1].two_handed && weapon_id != 0)
                    return false;
                return true;
            }
        }
        /// <summary>
        /// Checks the class's weapon or armor id sets; null and any other item type are not
        /// equippable.
        /// </summary>
        public bool equippable(RPG.BaseItem item)
        {
            if (item != null)
            {
                if (item.GetType() == typeof(RPG.Weapon))
                    return this.data_class.weapon_set.Contains(item.id);
                else if (item.GetType() == typeof(RPG.Armor))
                    return this.data_class.armor_set.Contains(item.id);
            }
            return false;
        }
        public override void execute_damage(Game_Battler user)
        {
            // Negative hp_damage from an actor is healing. Hate equals the HP actually restored,
            // capped at maxhp. For example, hp 80 of 100 healed by 50 gives 20, and against 3
            // enemies each gains 20 / 3 = 6. With no enemies the loop body never runs, so no
            // division happens.
            if (hp_damage < 0 && user is Game_Actor)
            {
                int hate_generated = Math.Max((Math.Min(hp - hp_damage, maxhp) - hp), 0);
                int num_targets = Globals.game_troop.existing_members.Count;
                foreach (Game_Enemy target in Globals.game_troop.existing_members)
                {
                    target.add_hate(user.index, hate_generated / num_targets);
                }
            }
            base.execute_damage(user);
        }
        /// <summary>
        /// Experience is clamped to [0, exp_list[max_level]]. The actor then levels up until the
        /// next threshold is above exp, stopping at the zero entry of the table, and levels down
        /// while exp is below the current level's threshold. The message appears only when the
        /// level rose and show is set.
        /// </summary>
        public void change_exp(int exp, bool show)
        {
            int old_level = this.level;
            List<RPG.Skill> old_skills = skills;
            this.exp = Math.Max(Math.Min(exp, exp_list[max_level]), 0);
            while (this.exp >= exp_list[this.level + 1])
            {
                if (exp_list[this.level + 1] <= 0)
                    break; 
                this.level_up();
            }
            while (this.exp < exp_list[this.level])
            {
                this.level_down();
            }
            if (show && this.level > old_level)
            {
                display_level_up(Ext_Generic.Remove(skills, old_skills));
            }
        }
        /// <summary>
        /// The leader bonus depends on level, so it is removed before the level changes and
        /// re-added afterwards.
        /// </summary>
        public void level_up()
        {
            if (isLeader)
                Globals.game_party.remove_leader_bonus();
            this.level += 1;
            this.levelup_points += 3;
            if (isLeader)
                Globals.game_party.add_leader_bonus();
        }
        public void level_down()
        {
            this.level -= 1;
            this.levelup_points -= 3;
        }
        public void display_level_up(List<RPG.Skill> new_skills)
        {
            Globals.game_message.new_page();
            // Ends the line with a literal backslash followed by n rather than a newline
            // character.
            string text =  string.Format(Vocab.LevelUp, this.loc_name, Vocab.level, level) + "\\n";
            Globals.game_message.texts.Add(text);
        }
        public void gain_exp(int exp, bool show)
        {
            this.change_exp(this.exp + exp, show);
        }
        /// <summary>
        /// Clamps the level to 1..99 and sets experience to that level's threshold, so change_exp
        /// lands exactly on it.
        /// </summary>
        public void change_level(int level, bool show)
        {
            level = Math.Max(Math.Min(level, 99), 1);
            this.change_exp(exp_list[level], show);
        }
        /// <summary>
        /// Equips a skill only when it is not already in skills_id. Its flat bonuses are applied
        /// whether or not the skill is passive, and the max HP/MP caches are refreshed afterwards.
        /// </summary>
        public void learn_skill(int skill_id)
        {
            if (!(skill_learn(skill_id)))
            {
                Globals.AchiProvider.check_achi(AchievementContext.SidequestStateChanged);
                skills_id.Add(skill_id);
                add_Skill_Passive_Effects(skill_id);
                sortSkills();
                cached_maxhp = maxhp;
                cached_maxmp = maxmp;
            }
        }
        public bool isLeader
        {
            get
            {
                // Follows index, which returns 0 when no party member matches by name.
                return this.index == 0;
            }
        }
        /// <summary>
        /// Adds every flat bonus of the skill to the matching accumulator. If the actor leads, the
        /// party leader bonus is removed and re-added so it is recomputed from the new stats.
        /// </summary>
        private void add_Skill_Passive_Effects(int skill_id)
        {
            this.maxhp_plus += Globals.data_skills[skill_id - 1].maxhp_plus;
            this.maxmp_plus += Globals.data_skills[skill_id - 1].maxmp_plus;
            this.spi_plus += Globals.data_skills[skill_id - 1].spi_plus;
            this.eva_plus += Globals.data_skills[skill_id - 1].eva_plus;
            this.atk_plus += Globals.data_skills[skill_id - 1].atk_plus;
            this.def_plus += Globals.data_skills[skill_id - 1].def_plus;
            this.agi_plus += Globals.data_skills[skill_id - 1].agi_plus;
            this.dmg_plus += Globals.data_skills[skill_id - 1].dmg_plus;
            this.cri_plus += Globals.data_skills[skill_id - 1].cri_plus;
            this.mdmg_plus += Globals.data_skills[skill_id - 1].mdmg_plus;
            this.ini_plus += Globals.data_skills[skill_id - 1].ini_plus;
            this.res_plus += Globals.data_skills[skill_id - 1].res_plus;
            if (isLeader)
                Globals.game_party.remove_leader_bonus();
            if (isLeader)
                Globals.game_party.add_leader_bonus();
        }
        /// <summary>
        /// Adds to the inventory without checking for duplicates and increments the party-wide
        /// unlock counter for that skill.
        /// </summary>
        public void acquire_skill(int skill_id)
        {
            skillInventory_id.Add(skill_id);
            Globals.AchiProvider.check_achi(AchievementContext.SkillLearnt);
            sortSkills();
            Globals.game_party.unlocks.skills[skill_id - 1]++;
        }

        /// <summary>
        /// Unequips the skill first so its bonuses are reverted, then drops one occurrence from the
        /// inventory. List.Remove simply returns false when the id is not there.
        /// </summary>
        internal void unacquire_skill(int p)
        {
            if (skill_learn(p))
                unequip_skill(p);
            if (skill_acquired(p))
                skillInventory_id.Remove(p);
            sortSkills();
        }
        public void sortSkills()
        {
            skillInventory_id.Sort(Comparers.skillPriorityComparer);
            skills_id.Sort(Comparers.skillPriorityComparer);
        }
        public void unequip_skill(int skill_id)
        {
            skills_id.Remove(skill_id);
            remove_Skill_Passive_Effects(skill_id);
            sortSkills();
            cached_maxhp = maxhp;
            cached_maxmp = maxmp;
        }

        /// <summary>
        /// Exact mirror of add_Skill_Passive_Effects; calling it for a skill whose bonuses were
        /// never added shifts the accumulators off.
        /// </summary>
        private void remove_Skill_Passive_Effects(int skill_id)
        {
            this.maxhp_plus -= Globals.data_skills[skill_id - 1].maxhp_plus;
            this.maxmp_plus -= Globals.data_skills[skill_id - 1].maxmp_plus;
            this.spi_plus -= Globals.data_skills[skill_id - 1].spi_plus;
            this.eva_plus -= Globals.data_skills[skill_id - 1].eva_plus;
            this.atk_plus -= Globals.data_skills[skill_id - 1].atk_plus;
            this.def_plus -= Globals.data_skills[skill_id - 1].def_plus;
            this.agi_plus -= Globals.data_skills[skill_id - 1].agi_plus;
            this.dmg_plus -= Globals.data_skills[skill_id - 1].dmg_plus;
            this.mdmg_plus -= Globals.data_skills[skill_id - 1].mdmg_plus;
            this.ini_plus -= Globals.data_skills[skill_id - 1].ini_plus;
            this.cri_plus -= Globals.data_skills[skill_id - 1].cri_plus;
            this.res_plus -= Globals.data_skills[skill_id - 1].res_plus;

            if (isLeader)
                Globals.game_party.remove_leader_bonus();
            if (isLeader)
                Globals.game_party.add_leader_bonus();
        }
        /// <summary>
        /// True when the skill is equipped, meaning present in skills_id.
        /// </summary>
        public bool skill_learn(int id)
        {
            return skills_id.Contains(id);
        }
        public bool skill_acquired(int id)
        {
            // Acquired means owned in the inventory or already equipped.
            return skillInventory_id.Contains(id) || skill_learn(id);
        }
        /// <summary>
        /// Equipping, acquiring, or either: each requires a class learning entry for this skill at
        /// or below the current level. The first two also require the skill not to be equipped or
        /// acquired yet.
        /// </summary>
        internal bool skill_can_learn(RPG.Skill skill_)
        {
            if (skill_learn(skill_.id))
                return false;
            foreach (RPG.Learning i in this.data_class.learnings)
            {
                if (i.level <= this.level && i.skill_id == skill_.id)
                    return true;
            }
            return false;
        }
        internal bool skill_can_acquire(RPG.Skill skill_)
        {
            if (skill_acquired(skill_.id))
                return false;
            foreach (RPG.Learning i in this.data_class.learnings)
            {
                if (i.level <= this.level && i.skill_id == skill_.id)
                    return true;
            }
            return false;
        }
        internal bool skill_can_acquire_or_acquired(RPG.Skill skill_)
        {
            foreach (RPG.Learning i in this.data_class.learnings)
            {
                if (i.level <= this.level && i.skill_id == skill_.id)
                    return true;
            }
            return false;
        }
        public override bool skill_can_use(RPG.Skill skill)
        {
            if (skill == null)
                return false;
            // In battle only equipped skills count; skill_can_use_menu below skips this check.
            if (!(skill_learn(skill.id)))
                return false;
            return base.skill_can_use(skill);
        }
        public bool skill_can_use_menu(RPG.Skill skill)
        {
            if (skill == null)
                return false;
            return base.skill_can_use(skill);
        }
        public int class_id
        {
            // After a class change, each of the five slots whose item the new class cannot equip
            // is emptied through change_equip, returning the item to the party. Empty slots also
            // pass through it with null, which only rewrites the id and rescales HP and MP.
            set
            {
                this._class_id = value;
                for (int i = 0; i < 5; i++)
                    if (!this.equippable(this.equips[i]))
                        this.change_equip(i, null);
            }
        }
        public void set_graphic(string character_name, int character_index, string face_name, int face_index)
        {
            this.character_name = character_name;
            this.character_index = character_index;
            this.face_name = face_name;
            this.face_index = face_index;
        }

        /// <summary>
        /// Unboxing casts; arguments of any other type throw InvalidCastException.
        /// </summary>
        internal void set_graphic(object p, object p_2, object p_3, object p_4)
        {
            this.character_name = (string)p;
            this.character_index = (int)p_2;
            this.face_name = (string)p_3;
            this.face_index = (int)p_4;
        }
        internal override bool use_sprite
        {
            get
            {
                return false;
            }
        }
        public override void perform_collapse()
        {
            // Collapse is flagged and its sound played only during battle and only when dead.
            if (Globals.game_temp.in_battle && this.dead)
            {
                this.collapse = true;
                Globals.Sound.play_actor_collapse();
            }
        }
        /// <summary>
        /// Auto-selects an action. The plain attack and one action per equipped skill are each
        /// evaluated, and the highest value strictly above 0 wins, with the first one winning a
        /// tie. If none scores above 0 the attack stays selected; an immovable actor keeps only the
        /// cleared action.
        /// </summary>
        public override void make_action()
        {
            this.action.clear();
            if (this.movable == false)
                return;
            List<Game_BattleAction> Candidates = new List<Game_BattleAction>();
            action = new Game_BattleAction(this);
            action.set_attack();
            action.evaluate();
            Candidates.Add(action);
            foreach (RPG.Skill skill in this.skills)
            {
                Game_BattleAction Action_Alpha = new Game_BattleAction(this);
                Action_Alpha.set_skill(skill.id);
                Action_Alpha.evaluate();
                Candidates.Add(Action_Alpha);
            }
            float TopVal = 0;
            foreach (Game_BattleAction A in Candidates)
            {
                if (A.value > TopVal)
                {
                    action = A;
                    TopVal = action.value;
                }
            }
        }
        /// <summary>
        /// MemberwiseClone makes a shallow copy. skills_id is copied so the clone can change
        /// equipped skills on its own, while other lists such as the skill inventory and exp_list
        /// stay shared with the original.
        /// </summary>
        internal Game_Actor clone()
        {
            Game_Actor result = (Game_Actor)this.MemberwiseClone();
            result.is_clone = true;
            result.skills_id = new List<int>(skills_id);
            return result;
        }
        private bool is_clone = false;
        /// <summary>
        /// Indices 0..11 map to the stats named in each case. Index 12 returns cp, the free points,
        /// and any other index returns -1.
        /// </summary>
        internal int GetChar(int i)
        {
            int val = -1;
            switch (i)
            {
                case 0: //atk
                    val = this.atk; break;
                case 1: //spi
                    val = this.spi; break;
                case 2: //def
                    val = this.def; break;
                case 3: //agi
                    val = this.agi; break;
                case 4: //mhp
                    val = this.maxhp; break;
                case 5: //3dmg
                    val = this.dmg; break;
                case 6: //mmp
                    val = this.maxmp; break;
                case 7: //3matk
                    val = this.mdmg; break;
                case 8://4pr
                    val = this.res; break;
                case 9: //4cr
                    val = this.cri; break;
                case 10://4ev
                    val = this.eva; break;
                case 11://4ini
                    val = this.ini; break;
                case 12://maxcp
                    val = cp; break;
                default:
                    val = -1; break;
            }
            return val;
        }
        /// <summary>
        /// Points for a stat value: the first point needs 15, and each next point costs one more
        /// than the step before, so 15 gives 1, 21 gives 2 and 28 gives 3. Anything up to 14 gives
        /// 0.
        /// </summary>
        internal static int char_to_pp(int chara)
        {
            int cp_inc = 5;
            int data = 0;
            while (chara > 14)
            {
                data++;
                cp_inc++;
                chara -= cp_inc;
            }
            return data;
        }
        /// <summary>
        /// Inverse staircase: the smallest stat value worth pp points, so 0 gives 10, 1 gives 15
        /// and 2 gives 21.
        /// </summary>
        internal static int pp_to_char(int pp)
        {
            int chara = 10;
            int cp_inc = 5;
            while (pp > 0)
            {
                chara += cp_inc;
                cp_inc++;
                pp--;
            }
            return chara;
        }

        /// <summary>
        /// Zeroes the flat secondary bonuses. HP and MP are rescaled around the maxhp_plus and
        /// maxmp_plus reset so their ratio holds, and the primary stat bonuses are left untouched.
        /// </summary>
        internal void clear_secondary_bonuses()
        {
            dmg_plus = 0;
            float hp_percent = _hp / (float)this.maxhp;
            float mp_percent = _mp / (float)this.maxmp;
            maxhp_plus = 0;
            maxmp_plus = 0;
            _hp = (int)(hp_percent * maxhp + 0.5f);
            _mp = (int)(mp_percent * maxmp + 0.5f);
            mdmg_plus = 0;
            cri_plus = 0;
            res_plus = 0;
            eva_plus = 0;
            ini_plus = 0;
            xpbon_plus = 0;
        }
        /// <summary>
        /// Re-adds the bonuses of every equipped passive skill while keeping the HP and MP ratios.
        /// Each call adds again, so repeated calls without clear_secondary_bonuses in between
        /// accumulate.
        /// </summary>
        internal void apply_passive_skill_effects()
        {
            float hp_percent = _hp / (float)this.maxhp;
            float mp_percent = _mp / (float)this.maxmp;
            foreach (int skill in skills_id)
            {
                if (Globals.data_skills[skill - 1].isPassive)
                    add_Skill_Passive_Effects(skill);
            }
            _hp = (int)(hp_percent * maxhp + 0.5f);
            _mp = (int)(mp_percent * maxmp + 0.5f);
        }
        /// <summary>
        /// These four factors depend only on which armor id sits in slot armor2; the weapon and
        /// other slots play no part. critical_factor defaults to 2 rather than 0.
        /// </summary>
        public override int retribution_factor
        {
            get
            {
                if (this.armor2_id == 334)
                    return 2;
                return 0;
            }
        }

        public override float syphon_factor
        {
            get
            {
                if (this.armor2_id == 335)
                    return 4;
                return 0;
            }
        }

        public override int critical_factor
        {
            get
            {
                if (armor2_id == 336)
                    return 4;
                return 2;
            }
        }

        public override bool counter_attack
        {
            get
            {
                if (armor2_id == 337)
                    return true;
                return false;
            }
        }
    }
}
