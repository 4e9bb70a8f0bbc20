using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RPG;

namespace ProjectOne
{
    /// <summary>
    /// Base of Game_Actor and Game_Enemy: parameters and their caps, HP and MP, states with their
    /// turns and decay, and the results of attacks, skills and items taken by this battler.
    /// Effects run in two parts so a battle can roll hit and damage before the animation (part1)
    /// and apply them when the animation hits (part2, through dealDamageDelegate).
    /// </summary>
    public abstract class Game_Battler
    {
        // Conversion factors from the four main stats to the derived ones. An actor's max HP is
        // 100 + atk * atk_to_hp, max MP 50 + spi * spi_to_mp, dmg atk * atk_to_dmg, mdmg
        // spi * spi_to_matk, res def * def_to_res; cri, eva and ini divide: def / cri_to_def,
        // agi / eva_to_agi, agi / ini_to_agi.
        public const int atk_to_hp = 5;
        public const int atk_to_dmg = 2;
        public const int spi_to_mp = 3;
        public const int spi_to_matk = 2;
        public const int def_to_res = 1;
        public const int cri_to_def = 4;
        public const int eva_to_agi = 4;
        public const int ini_to_agi = 2;
        /// <summary>
        /// Turn reduction by agility, filled by Globals.CreateTurnReductionVector.
        /// </summary>
        public static int[] tred;
        /// <summary>
        /// State 1 is knockout: it is added when HP reaches 0 and removed when HP rises again.
        /// </summary>
        const int KO = 1;

        public int _hp;
        public int _mp;
        public List<int> _states;
        /// <summary>
        /// Turns each state still holds before it may wear off, by state id.
        /// </summary>
        public SDictionary<int, int> state_turns;
        public int maxhp_plus, maxmp_plus, atk_plus, def_plus, spi_plus, agi_plus;
        public int dmg_plus, mdmg_plus, cri_plus, eva_plus, res_plus, ini_plus, xpbon_plus, cp_plus;
        public List<int> skills_id;
        public int last_skill_id;
        public bool hidden;
        public bool immortal;
        public int cached_maxhp, cached_maxmp;
        /// <summary>
        /// Values the HP and MP gauges show; they follow hp and mp a step per frame in Update.
        /// </summary>
        public int slow_hp, slow_mp;
        /// <summary>
        /// Previewed HP and MP change drawn on the gauges, kept within 0 and the maximum by
        /// fix_changes.
        /// </summary>
        public int hp_change, mp_change;

        public Game_BattleAction action;
        public bool acted;
        public bool extra_turn;
        public Unit_Type friendly_unit_type;
        public Unit_Type enemy_unit_type;
        public bool isRightUnit;
        internal Sprite_BattleCharacter sprite;
        public string battler_name;
        public int battler_hue;
        public int screen_x, screen_y;
        public int animation_id;
        public bool animation_mirror, white_flash, blink, collapse;

        // Results of the last action taken
        public bool skipped, missed, evaded, critical, absorbed;
        public int hp_damage, mp_damage;
        public List<State> added_states, removed_states, remained_states;
        bool physical_hit;

        string base_name = "";
        int index_value;

        public Game_Battler()
        {
            initialize();
        }

        /// <summary>
        /// Resets fields only; nothing here reads the database, so it is safe before an actor id or
        /// enemy id is set.
        /// </summary>
        public void initialize()
        {
            battler_name = "";
            battler_hue = 0;
            _hp = _mp = 0;
            action = new Game_BattleAction(this);
            _states = new List<int>();
            state_turns = new SDictionary<int, int>();
            skills_id = new List<int>();
            hidden = immortal = false;
            animation_id = 0;
            animation_mirror = white_flash = blink = collapse = false;
            clear_extra_values();
            clear_action_results();
        }

        public void clear_extra_values()
        {
            maxhp_plus = maxmp_plus = atk_plus = def_plus = spi_plus = agi_plus = 0;
            dmg_plus = mdmg_plus = cri_plus = eva_plus = res_plus = ini_plus = xpbon_plus = cp_plus = 0;
        }

        public void clear_action_results()
        {
            skipped = missed = evaded = critical = absorbed = physical_hit = false;
            hp_damage = mp_damage = 0;
            added_states = new List<State>();
            removed_states = new List<State>();
            remained_states = new List<State>();
        }

        /// <summary>
        /// Written before the subclass's own fields; binary_read mirrors the order.
        /// </summary>
        public void binary_write(BinaryWriter bw)
        {
            bw.Write(_hp);
            bw.Write(_mp);
            _states.binary_write(bw);
            state_turns.binary_write(bw);
            foreach (int v in new int[] { maxhp_plus, maxmp_plus, atk_plus, def_plus, spi_plus, agi_plus,
                dmg_plus, mdmg_plus, cri_plus, eva_plus, res_plus, ini_plus, xpbon_plus, cp_plus })
                bw.Write(v);
            skills_id.binary_write(bw);
            bw.Write(last_skill_id);
            bw.Write(hidden);
            bw.Write(immortal);
        }

        public void binary_read(BinaryReader br)
        {
            slow_hp = _hp = br.ReadInt32();
            slow_mp = _mp = br.ReadInt32();
            _states = br.ReadListInt32();
            state_turns = br.ReadDictionaryInt32Int32();
            maxhp_plus = br.ReadInt32(); maxmp_plus = br.ReadInt32(); atk_plus = br.ReadInt32();
            def_plus = br.ReadInt32(); spi_plus = br.ReadInt32(); agi_plus = br.ReadInt32();
            dmg_plus = br.ReadInt32(); mdmg_plus = br.ReadInt32(); cri_plus = br.ReadInt32();
            eva_plus = br.ReadInt32(); res_plus = br.ReadInt32(); ini_plus = br.ReadInt32();
            xpbon_plus = br.ReadInt32(); cp_plus = br.ReadInt32();
            skills_id = br.ReadListInt32();
            last_skill_id = br.ReadInt32();
            hidden = br.ReadBoolean();
            immortal = br.ReadBoolean();
        }

        #region Identity and surface fixed by the subclasses
        internal virtual Actor actor { get { return null; } }
        internal abstract bool isActor { get; }
        public abstract string loc_name { get; }
        internal virtual string name { get { return base_name; } set { base_name = value; } }
        public virtual int index { get { return index_value; } set { index_value = value; } }
        internal abstract bool use_sprite { get; }
        internal virtual int screen_z { get { return 0; } }
        public virtual bool hiddenHp { get { return false; } }
        // Game_Actor declares its own fields with these names; these serve receivers typed
        // Game_Battler (save headers).
        internal string character_name { get { return this is Game_Actor a ? a.character_name : battler_name; } }
        internal int character_index { get { return this is Game_Actor a ? a.character_index : 0; } }
        internal int level { get { return this is Game_Actor a ? a.level : 0; } }

        internal Game_Unit friends_unit { get { return unit(friendly_unit_type); } }
        internal Game_Unit opponents_unit { get { return unit(enemy_unit_type); } }
        static Game_Unit unit(Unit_Type t) { return t == Unit_Type.Party ? (Game_Unit)Globals.game_party : Globals.game_troop; }

        /// <summary>
        /// Called when the unit's opponent is set: the side and the opposing unit follow from the
        /// unit this battler stands in.
        /// </summary>
        public void setup_opponentDependantData()
        {
            isRightUnit = friends_unit.side == Side.Right;
            enemy_unit_type = friendly_unit_type == Unit_Type.Party ? Unit_Type.Troop : Unit_Type.Party;
        }

        internal Random rand { get { return Globals.rangen ?? (Globals.rangen = new Random()); } }

        /// <summary>
        /// Weight of this battler when an opponent picks a random target: actors in the front
        /// position (0) are hit three times as often as those in the back (2).
        /// </summary>
        internal virtual int odds { get { return this is Game_Actor a ? Math.Max(3 - a.position, 1) : 1; } }

        /// <summary>
        /// Game_Enemy declares its own make_action without override; receivers typed Game_Battler
        /// reach it through here.
        /// </summary>
        public virtual void make_action()
        {
            action.clear();
            if (this is Game_Enemy enemy)
                enemy.make_action();
        }

        public virtual void escape()
        {
            action.clear();
        }

        public abstract void perform_collapse();
        #endregion

        #region Parameters
        internal abstract int base_maxhp { get; }
        internal abstract int base_maxmp { get; }
        internal abstract int base_atk { get; }
        internal abstract int base_def { get; }
        internal abstract int base_spi { get; }
        internal abstract int base_agi { get; }
        internal virtual int base_dmg { get { return atk * atk_to_dmg; } }
        internal virtual int base_mdmg { get { return spi * spi_to_matk; } }
        internal virtual int base_ini { get { return agi / ini_to_agi; } }
        internal virtual int maxhp_limit { get { return 999999; } }

        static int clamp(double v, int min, int max) { return Math.Max(Math.Min((int)v, max), min); }

        /// <summary>
        /// Base plus bonus, at least 1 and at most 999, then scaled by each state's rate (percent)
        /// with the same bounds after every step.
        /// </summary>
        int param(int base_value, int plus, Func<State, double> rate)
        {
            int n = clamp(base_value + plus, 1, 999);
            foreach (State state in states)
                n = clamp(n * rate(state) / 100, 1, 999);
            return n;
        }

        /// <summary>
        /// Setters shift the bonus by the difference to the wanted value, so the base stays as the
        /// database gives it; the HP and MP caches follow, since the maxima derive from the stats.
        /// </summary>
        int shift(int plus, int wanted, int current, int limit)
        {
            return clamp(plus + wanted - current, -limit, limit);
        }

        void refresh_cache()
        {
            cached_maxhp = maxhp;
            cached_maxmp = maxmp;
        }

        internal int maxhp
        {
            get { return clamp(base_maxhp + maxhp_plus, 1, maxhp_limit); }
            set { maxhp_plus = shift(maxhp_plus, value, maxhp, 9999); _hp = Math.Min(_hp, maxhp); refresh_cache(); }
        }
        internal int maxmp
        {
            get { return clamp(base_maxmp + maxmp_plus, 0, 9999); }
            set { maxmp_plus = shift(maxmp_plus, value, maxmp, 9999); _mp = Math.Min(_mp, maxmp); refresh_cache(); }
        }
        internal int atk
        {
            get { return param(base_atk, atk_plus, s => s.atk_rate); }
            set { atk_plus = shift(atk_plus, value, atk, 999); refresh_cache(); }
        }
        internal int def
        {
            get { return param(base_def, def_plus, s => s.def_rate); }
            set { def_plus = shift(def_plus, value, def, 999); refresh_cache(); }
        }
        internal int spi
        {
            get { return param(base_spi, spi_plus, s => s.spi_rate); }
            set { spi_plus = shift(spi_plus, value, spi, 999); refresh_cache(); }
        }
        internal int agi
        {
            get { return param(base_agi, agi_plus, s => s.agi_rate); }
            set { agi_plus = shift(agi_plus, value, agi, 999); refresh_cache(); }
        }
        internal int dmg { get { return clamp(base_dmg + dmg_plus, 0, 9999); } }
        internal int mdmg { get { return clamp(base_mdmg + mdmg_plus, 0, 9999); } }
        internal int ini { get { return clamp(base_ini + ini_plus, -999, 999); } }
        internal virtual int eva
        {
            get { return clamp(agi / eva_to_agi + eva_plus, -999, 999); }
            set { eva_plus = shift(eva_plus, value, eva, 999); }
        }
        internal virtual int cri
        {
            get { return clamp(def / cri_to_def + cri_plus, -999, 999); }
            set { cri_plus = shift(cri_plus, value, cri, 999); }
        }
        internal virtual int res
        {
            get { return clamp(def * def_to_res + res_plus, -999, 999); }
            set { res_plus = shift(res_plus, value, res, 999); }
        }
        /// <summary>
        /// Percent chance that an attack of this battler is critical.
        /// </summary>
        internal virtual int critical_chance { get { return cri; } }
        /// <summary>
        /// Multiplier of a critical attack's damage.
        /// </summary>
        public virtual int critical_factor { get { return 2; } }
        /// <summary>
        /// Tenths of the damage of a physical hit sent back to the attacker.
        /// </summary>
        public abstract int retribution_factor { get; }
        /// <summary>
        /// Tenths of the damage of this battler's physical hits that it drains as HP.
        /// </summary>
        public abstract float syphon_factor { get; }
        public virtual bool counter_attack { get { return false; } }
        /// <summary>
        /// Steps a skill's speed is reduced by; grows with agility (see Globals.tred_prog).
        /// </summary>
        internal int turn_red { get { return tred == null ? 0 : tred[Math.Max(Math.Min(agi, tred.Length - 1), 0)]; } }
        /// <summary>
        /// Attacks strike twice with a weapon made for it (the actor's, or the enemy's).
        /// </summary>
        internal bool dual_attack
        {
            get
            {
                Weapon weapon = this is Game_Actor a ? a.weapons[0] : (this as Game_Enemy)?.weapon;
                return weapon != null && weapon.dual_attack;
            }
        }
        #endregion

        #region HP and MP
        /// <summary>
        /// Kept within 0 and maxhp. Reaching 0 adds the knockout state unless the battler is
        /// immortal; rising above 0 removes it. Both changes are reported in the action results.
        /// </summary>
        internal int hp
        {
            get { return _hp; }
            set
            {
                _hp = Math.Max(Math.Min(value, maxhp), 0);
                if (_hp == 0 && !state(KO) && !immortal)
                {
                    add_state(KO, null);
                    added_states.Add(Globals.data_states[KO - 1]);
                }
                else if (_hp > 0 && state(KO))
                {
                    remove_state(KO, null);
                    removed_states.Add(Globals.data_states[KO - 1]);
                }
            }
        }
        internal int mp
        {
            get { return _mp; }
            set { _mp = Math.Max(Math.Min(value, maxmp), 0); }
        }

        /// <summary>
        /// Clears every state (knockout included), then fills HP and MP.
        /// </summary>
        public void recover_all()
        {
            foreach (int id in _states.ToList())
                remove_state(id, null);
            hp = maxhp;
            mp = maxmp;
        }

        internal bool dead { get { return !hidden && _hp == 0 && !immortal; } }
        internal bool exist { get { return !hidden && !dead; } }

        public void fix_changes()
        {
            hp_change = Math.Max(Math.Min(hp_change, cached_maxhp - _hp), -_hp);
            mp_change = Math.Max(Math.Min(mp_change, cached_maxmp - _mp), -_mp);
        }

        /// <summary>
        /// Runs every frame: refreshes the cached maxima and moves the gauge values toward HP and
        /// MP, so a full bar changes in one second.
        /// </summary>
        public void Update()
        {
            refresh_cache();
            slow_hp = approach(slow_hp, _hp, cached_maxhp);
            slow_mp = approach(slow_mp, _mp, cached_maxmp);
        }

        static int approach(int from, int to, int max)
        {
            int step = Math.Max(1, max / 60);
            return from < to ? Math.Min(from + step, to) : Math.Max(from - step, to);
        }
        #endregion

        #region States
        internal List<State> states { get { return _states.Select(id => Globals.data_states[id - 1]).ToList(); } }
        public bool state(int state_id) { return _states.Contains(state_id); }

        /// <summary>
        /// Strongest restriction among the states: 0 none, 1 no spells, 2 attacks opponents,
        /// 3 attacks friends, 4 cannot act, 5 cannot act nor evade.
        /// </summary>
        int restriction { get { int r = 0; foreach (State s in states) r = Math.Max(r, s.restriction); return r; } }
        internal bool inputable { get { return exist && restriction <= 1; } }
        internal bool movable { get { return exist && restriction < 4; } }
        internal bool silent { get { return exist && restriction == 1; } }
        internal bool berserker { get { return restriction == 2; } }
        internal bool confusion { get { return restriction == 3; } }
        bool parriable { get { return exist && restriction < 5; } }
        internal bool guarding { get { return action != null && action.guard; } }

        /// <summary>
        /// Percent of max HP lost each turn (or 1 HP per step on the map); negative heals.
        /// </summary>
        internal int slip_damage_ratio { get { int r = 0; foreach (State s in states) r += s.slip_damage; return r; } }

        internal bool states_active { get { return added_states.Count > 0 || removed_states.Count > 0 || remained_states.Count > 0; } }

        internal virtual List<int> element_set { get { return new List<int>(); } }
        internal virtual List<int> plus_state_set { get { return new List<int>(); } }
        public abstract int element_rate(int element_id);
        public abstract int state_probability(int state_id);
        public virtual bool state_resist(int state_id) { return false; }

        /// <summary>
        /// A new state is inserted by priority and holds for its hold_turn turns; adding a state
        /// already present only restarts its turns. Knockout sets HP to 0 and clears every other
        /// state. The source (null for events) is credited in the actor statistics.
        /// </summary>
        public void add_state(int state_id, Game_Battler source)
        {
            State st = Globals.data_states[state_id - 1];
            if (st == null)
                return;
            if (!state(state_id))
            {
                if (state_id == KO)
                {
                    _hp = 0;
                    foreach (int id in _states.ToList())
                        remove_state(id, null);
                }
                _states.Add(state_id);
                _states.Sort(Comparers.stateComparer);
                if (!inputable)
                    action.clear();
                if (state_id != KO)
                {
                    if (source != null && source != this)
                        count(source, s => s.statuses_inflicted++);
                    count(this, s => { s.statuses_gotten++; s.max_statuses_gotten = Math.Max(s.max_statuses_gotten, _states.Count); });
                }
            }
            state_turns[state_id] = st.hold_turn;
        }

        /// <summary>
        /// Removing knockout from a battler at 0 HP revives it with 1 HP.
        /// </summary>
        public void remove_state(int state_id, Game_Battler source)
        {
            if (!state(state_id))
                return;
            if (state_id == KO && _hp == 0)
                _hp = 1;
            _states.Remove(state_id);
            state_turns.Remove(state_id);
            if (source != null && state_id != KO)
                count(source, s => s.statuses_removed++);
        }

        public void remove_states_battle()
        {
            foreach (State s in states)
                if (s.battle_only)
                    remove_state(s.id, null);
        }

        /// <summary>
        /// Turn end: each state first spends its hold turns, then wears off with its release
        /// chance (adjusted by modify_release_chance); a chance of 0 (knockout) never wears off.
        /// Removed states are reported.
        /// </summary>
        public void remove_states_auto()
        {
            clear_action_results();
            foreach (int id in state_turns.Keys.ToList())
            {
                State s = Globals.data_states[id - 1];
                if (state_turns[id] > 0)
                    state_turns[id]--;
                else if (s.auto_release_prob > 0 && rand.Next(100) < modify_release_chance(s.auto_release_prob, positive(s)))
                {
                    remove_state(id, null);
                    removed_states.Add(s);
                }
            }
        }

        /// <summary>
        /// Damage wakes the battler from states released by damage.
        /// </summary>
        void remove_states_shock()
        {
            foreach (State s in states)
                if (s.release_by_damage)
                {
                    remove_state(s.id, null);
                    removed_states.Add(s);
                }
        }

        /// <summary>
        /// A state is positive when it neither restricts, hurts over time nor lowers a parameter.
        /// </summary>
        static bool positive(State s)
        {
            return s.restriction == 0 && s.slip_damage <= 0 && Math.Min(Math.Min(Math.Min(s.atk_rate, s.def_rate), Math.Min(s.spi_rate, s.agi_rate)),
                Math.Min(Math.Min(s.eva_rate, s.cri_rate), s.res_rate)) >= 100;
        }

        /// <summary>
        /// Negative states wear off faster the higher the resistance: a quarter of res is added to
        /// the release chance (percent).
        /// </summary>
        protected virtual int modify_release_chance(int release_ch, bool positive)
        {
            return positive ? release_ch : release_ch + Math.Max(res, 0) / 4;
        }

        /// <summary>
        /// Plus states land with state_probability unless resisted or already present (then they
        /// are reported as remained); minus states present are removed.
        /// </summary>
        void apply_state_changes(Game_Battler user, IEnumerable<int> plus, IEnumerable<int> minus)
        {
            foreach (int i in plus)
            {
                if (state_resist(i) || dead || (i == KO && immortal))
                    continue;
                if (state(i))
                    remained_states.Add(Globals.data_states[i - 1]);
                else if (rand.Next(100) < state_probability(i))
                {
                    add_state(i, user);
                    added_states.Add(Globals.data_states[i - 1]);
                }
            }
            foreach (int i in minus)
                if (state(i))
                {
                    remove_state(i, user);
                    removed_states.Add(Globals.data_states[i - 1]);
                }
        }

        /// <summary>
        /// Turn end damage of the slip states; it never knocks out, leaving at least 1 HP.
        /// </summary>
        public void slip_damage_effect()
        {
            if (slip_damage_ratio == 0 || _hp == 0)
                return;
            hp_damage = apply_variance(maxhp * slip_damage_ratio / 100, 10);
            if (hp_damage >= _hp)
                hp_damage = _hp - 1;
            hp -= hp_damage;
        }
        #endregion

        #region Skills and items
        internal virtual List<Skill> skills { get { return skills_id.Select(id => Globals.data_skills[id - 1]).ToList(); } }

        public int calc_mp_cost(Skill skill) { return skill.mp_cost; }

        /// <summary>
        /// Passive skills are never used; a silenced battler cannot use spirit-based skills.
        /// </summary>
        public virtual bool skill_can_use(Skill skill)
        {
            if (skill == null || skill.isPassive || !movable)
                return false;
            if (silent && skill.spi_f > 0)
                return false;
            if (calc_mp_cost(skill) > mp)
                return false;
            return Globals.game_temp.in_battle ? skill.battle_ok : skill.menu_ok;
        }

        /// <summary>
        /// Flat recovery plus a percent of max HP, as the item window forecasts it.
        /// </summary>
        public int calc_hp_recovery(Game_Battler user, Item item) { return item.hp_recovery + (int)(item.hp_recovery_rate / 100f * maxhp); }
        public int calc_mp_recovery(Game_Battler user, Item item) { return item.mp_recovery + (int)(item.mp_recovery_rate / 100f * maxmp); }
        #endregion

        #region Damage
        /// <summary>
        /// The highest rate among the elements (percent), 100 with none.
        /// </summary>
        int elements_max_rate(IEnumerable<int> elements)
        {
            int rate = int.MinValue;
            foreach (int e in elements)
                rate = Math.Max(rate, element_rate(e));
            return rate == int.MinValue ? 100 : rate;
        }

        /// <summary>
        /// Spreads the damage by up to variance percent either way, centred on the value.
        /// </summary>
        int apply_variance(int damage, int variance)
        {
            if (damage == 0)
                return 0;
            int amp = Math.Max(Math.Abs(damage) * variance / 100, 0);
            return damage + rand.Next(amp + 1) + rand.Next(amp + 1) - amp;
        }

        int apply_guard(int damage)
        {
            return damage > 0 && guarding ? damage / 2 : damage;
        }

        /// <summary>
        /// Attack: the attacker's dmg less half this battler's def, times the element rate. A
        /// result of 0 becomes 0 or 1; otherwise it may be critical (critical_chance percent,
        /// times critical_factor), varies by 20% and is halved by guarding.
        /// </summary>
        public void make_attack_damage_value(Game_Battler attacker)
        {
            int damage = Math.Max(attacker.dmg - def / 2, 0) * elements_max_rate(attacker.element_set) / 100;
            if (damage == 0)
                damage = rand.Next(2);
            else if (damage > 0)
            {
                critical = rand.Next(100) < attacker.critical_chance;
                if (critical)
                    damage *= attacker.critical_factor;
                damage = apply_guard(apply_variance(damage, 20));
            }
            hp_damage = damage;
        }

        /// <summary>
        /// Skill or item: base_damage pushed away from zero by the user's weighted stats (mdmg by
        /// spi_f, dmg by atk_f, def by def_f, agi by agi_f, in percent), as the skill windows
        /// forecast it; then element rate, variance and guard. Items subtract their recovery.
        /// </summary>
        public void make_obj_damage_value(Game_Battler user, UsableItem obj)
        {
            Skill skill = obj as Skill;
            int damage = obj.base_damage + Math.Sign(obj.base_damage) * (int)((user.mdmg * obj.spi_f + user.dmg * obj.atk_f
                + (skill == null ? 0 : user.def * skill.def_f + user.agi * skill.agi_f)) / 100f);
            if (skill != null)
                damage = damage * elements_max_rate(skill.element_set) / 100;
            damage = apply_guard(apply_variance(damage, obj.variance));
            if (obj.damage_to_mp)
                mp_damage = damage;
            else
                hp_damage = damage;
            if (obj is Item item)
            {
                hp_damage -= calc_hp_recovery(user, item);
                mp_damage -= calc_mp_recovery(user, item);
            }
        }

        /// <summary>
        /// Applies hp_damage and mp_damage. Damage releases shock states; absorbing returns it to
        /// the user; physical hits send back retribution and feed the user's syphon (both never
        /// below 1 HP for the user). Actor statistics are updated.
        /// </summary>
        public virtual void execute_damage(Game_Battler user)
        {
            bool was_dead = dead;
            if (hp_damage > 0)
                remove_states_shock();
            hp -= hp_damage;
            mp -= mp_damage;
            if (absorbed)
            {
                user.hp += hp_damage;
                user.mp += mp_damage;
            }
            if (physical_hit && hp_damage > 0 && user != this && user.exist)
            {
                user.hp -= Math.Max(Math.Min(hp_damage * retribution_factor / 10, user.hp - 1), 0);
                user.hp += (int)(hp_damage * user.syphon_factor / 10);
            }
            count(user, s =>
            {
                if (hp_damage > 0) s.damage_dealt += hp_damage;
                if (hp_damage < 0) s.damage_healed -= hp_damage;
                if (mp_damage > 0) s.mp_damage += mp_damage;
                if (mp_damage < 0) s.mp_healed -= mp_damage;
                if (!was_dead && dead && !isActor) s.enemies_killed++;
                if (was_dead && !dead && isActor) s.party_members_resurrected++;
            });
            count(this, s =>
            {
                if (hp_damage > 0) s.damage_taken += hp_damage;
                if (mp_damage > 0) s.mp_damage_taken += mp_damage;
                if (!was_dead && dead) s.deaths++;
            });
        }

        static void count(Game_Battler b, Action<Actor_Stats> f)
        {
            Actor_Stats s = (b as Game_Actor)?.stats;
            if (s != null)
                f(s);
        }

        int calc_eva(UsableItem obj)
        {
            return (obj == null || obj.physical_attack) && parriable ? eva : 0;
        }
        #endregion

        #region Effects of attacks, skills and items
        /// <summary>
        /// Rolls the attack: skipped on a dead target, evaded with this battler's eva, otherwise
        /// the damage is made (not yet applied).
        /// </summary>
        public void attack_effect_part1(Game_Battler attacker)
        {
            clear_action_results();
            if (dead)
            {
                skipped = true;
                return;
            }
            physical_hit = true;
            if (rand.Next(100) < calc_eva(null))
                evaded = true;
            else
                make_attack_damage_value(attacker);
        }

        /// <summary>
        /// Applies what part1 rolled; a hit that deals damage adds the attacker's weapon states.
        /// </summary>
        public void attack_effect_part2(Game_Battler attacker)
        {
            if (skipped || evaded)
                return;
            execute_damage(attacker);
            if (hp_damage != 0)
                apply_state_changes(attacker, attacker.plus_state_set, new int[0]);
        }

        public void skill_effect_part1(Game_Battler user, Skill skill) { obj_effect_part1(user, skill); }
        public void skill_effect_part2(Game_Battler user, Skill skill) { obj_effect_part2(user, skill); }
        public void item_effect_part1(Game_Battler user, Item item) { obj_effect_part1(user, item); }
        public void item_effect_part2(Game_Battler user, Item item) { obj_effect_part2(user, item); }
        public void item_effect(Game_Battler user, Item item) { obj_effect_part1(user, item); obj_effect_part2(user, item); }

        /// <summary>
        /// Skipped when the target's death does not match what the object is for, or, outside
        /// battle, when an object for friends would change nothing (so it is not spent). Physical
        /// objects can be evaded. Damage is made, and absorbing objects take no more than the
        /// target has.
        /// </summary>
        void obj_effect_part1(Game_Battler user, UsableItem obj)
        {
            clear_action_results();
            if (obj.for_dead_friend != dead || (!Globals.game_temp.in_battle && obj.for_friend && !obj_test(user, obj)))
            {
                skipped = true;
                return;
            }
            physical_hit = obj.physical_attack;
            if (rand.Next(100) < calc_eva(obj))
            {
                evaded = true;
                return;
            }
            make_obj_damage_value(user, obj);
            if (obj.absorb_damage)
            {
                hp_damage = Math.Min(_hp, hp_damage);
                mp_damage = Math.Min(_mp, mp_damage);
                absorbed = hp_damage > 0 || mp_damage > 0;
            }
        }

        /// <summary>
        /// Applies damage, then the state changes (a physical object must deal damage for them).
        /// A non-physical object that changed nothing counts as missed (shown as a failure).
        /// </summary>
        void obj_effect_part2(Game_Battler user, UsableItem obj)
        {
            if (skipped || missed || evaded)
                return;
            execute_damage(user);
            if (obj.physical_attack && hp_damage == 0)
                return;
            apply_state_changes(user, obj.plus_state_set, obj.minus_state_set);
            if (!obj.physical_attack && hp_damage == 0 && mp_damage == 0 && !states_active)
                missed = true;
        }

        /// <summary>
        /// True when the object would restore missing HP or MP, add a state that can land, or
        /// remove a state present. Leaves no results behind.
        /// </summary>
        bool obj_test(Game_Battler user, UsableItem obj)
        {
            make_obj_damage_value(user, obj);
            bool effective = (hp_damage < 0 && _hp < maxhp) || (mp_damage < 0 && _mp < maxmp)
                || obj.plus_state_set.Any(i => !state(i) && !state_resist(i) && state_probability(i) > 0)
                || obj.minus_state_set.Any(i => state(i));
            clear_action_results();
            return effective;
        }
        #endregion
    }
}
