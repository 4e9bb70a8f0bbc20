using RPG;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProjectOne
{
    /// <summary>
    /// An enemy in the troop; stats scale with the difficulty option, and per-actor hate steers
    /// which party member it targets.
    /// </summary>
    public class Game_Enemy : Game_Battler
    {
        public int enemy_id;
        public string original_name;
        public string original_loc_name;
        public string letter; // Appended to enemy name
        public bool plural;   // Appended to enemy name

        /// <summary>
        /// Hate towards each party member, indexed by actor index
        /// </summary>
        public float[] hate;

        public override bool hiddenHp { get { return enemy.hiddenHp; } }

        /// <summary>
        /// Weapon this enemy uses; weapon presence is optional
        /// </summary>
        public Weapon weapon
        {
            get
            {
                if (enemy.weapon > 0)
                {
                    // Weapon ids are 1-based here; an id of 0 means no weapon.
                    return Globals.data_weapons[enemy.weapon - 1];
                }
                return null;
            }
        }

        /// <summary>
        /// Holds results for a planned succession of strongest actions; -1 behaves normally, otherwise is current index of action to repeat
        /// </summary>
        public int power_showdown = -1;

        public Game_Enemy(int index, int enemy_id)
        {
            initialize(index, enemy_id);
            this.friendly_unit_type = Unit_Type.Troop;
            this.enemy_unit_type = Unit_Type.Party;
            this.isRightUnit = true;
        }

        public void initialize(int index, int enemy_id)
        {
            // Base initialize runs first so the fields set below are not overwritten by its
            // defaults.
            initialize();
            this.index = index;
            this.enemy_id = enemy_id;
            var en = Globals.data_enemies[enemy_id - 1];
            this.original_name = en.name;
            this.original_loc_name = en.loc_name;
            this.letter = "";
            this.plural = false;
            this.screen_x = 0;
            this.screen_y = 0;

            this.battler_name = en.battler_name;
            this.battler_hue = en.battler_hue;
            // maxhp is read after enemy_id is set, so it already reflects this enemy's
            // difficulty-scaled base_maxhp.
            this.hp = maxhp;
            this.mp = en.nomana ? 0 : maxmp;
            // One hate slot per party actor at creation time; add_hate and targetWithHate index it
            // by actor index, so the party size must not grow past it.
            this.hate = new float[Globals.game_party.actors.Count];
            for (int i = 0; i < this.hate.Length; i++)
            {
                // Every actor starts at the same hate of 100, so the first targeting choice is
                // decided by the random start in targetWithHate.
                hate[i] = 50 + 50f;
            }
            this.isRightUnit = true;
        }

        /// <summary>
        /// False if this is a party member, true if this is a monster
        /// </summary>
        internal override bool isActor { get { return false; } }

        /// <summary>
        /// Data on the enemy
        /// </summary>
        internal Enemy enemy { get { return Globals.data_enemies[this.enemy_id - 1]; } }

        /// <summary>
        /// Respects setting for appending letter
        /// </summary>
        internal override string name { get { return plural ? original_name + letter : original_name; } }

        /// <summary>
        /// Respects setting for appending letter
        /// </summary>
        public override string loc_name { get { return plural ? original_loc_name + letter : original_loc_name; } }

        /// <summary>
        /// List of skills this enemy uses
        /// </summary>
        internal override List<Skill> skills
        {
            get
            {
                List<Skill> skills = new List<Skill>();
                foreach (Enemy.Action action in this.enemy.actions)
                {
                    if (action.kind == 1) // skill
                        skills.Add(Globals.data_skills[action.skill_id - 1]);
                }
                return skills;
            }
        }

        // Base max HP of this enemy, but factoring in game options and scaling
        internal override int base_maxhp { get { return this.enemy.maxhp + ((Globals.game_options.Difficulty - 1) * this.enemy.maxhp / 4); } }
        // Base max MP of this enemy, but factoring in game options and scaling
        internal override int base_maxmp { get { return this.enemy.maxmp + (Globals.game_options.Difficulty * this.enemy.maxmp / 4); } }
        // Base attack of this enemy, but factoring in game options and scaling
        internal override int base_atk { get { return this.enemy.atk + (Globals.game_options.Difficulty * this.enemy.atk / 4); } }
        // Base defense of this enemy, but factoring in game options and scaling
        internal override int base_def { get { return this.enemy.def + (Globals.game_options.Difficulty * this.enemy.def / 4); } }
        // Base spirit of this enemy, but factoring in game options and scaling
        internal override int base_spi { get { return this.enemy.spi + (Globals.game_options.Difficulty * this.enemy.spi / 4); } }
        // Base agility of this enemy, but factoring in game options and scaling
        internal override int base_agi { get { return this.enemy.agi + (Globals.game_options.Difficulty * this.enemy.agi / 4); } }

        /// <summary>
        /// Base evasion of this enemy, but factoring in game options, scaling, and status effects
        /// </summary>
        internal override int eva
        {
            get
            {
                // Integer division happens before the float add; eva 10 at Difficulty 3 gives 10 +
                // 30/4 = 17, not 17.5.
                var final = (float)this.enemy.eva + Globals.game_options.Difficulty * this.enemy.eva / 4;
                foreach (State state in this.states)
                {
                    // Each state's rate multiplies in turn and the value is clamped to [-999, 999]
                    // after every step; flat bonuses are added only after all rates.
                    final *= (float)state.eva_rate / 100;
                    final = (int)Math.Min(Math.Max(final, -999), 999);
                }
                foreach (State state in this.states)
                {
                    final += (float)state.eva_plus;
                }
                final = (int)Math.Min(Math.Max((int)final, -999), 999);
                return (int)final;
            }
            set { }
        }

        /// <summary>
        /// Base crit chance of this enemy, but factoring in game options, scaling, and status effects
        /// </summary>
        internal override int cri
        {
            get
            {
                // Same order as eva: scaled base, then each state's rate with clamping, then flat
                // bonuses, then a final clamp.
                var final = (float)this.enemy.cri + Globals.game_options.Difficulty * this.enemy.cri / 4;
                foreach (State state in this.states)
                {
                    final *= (float)state.cri_rate / 100;
                    final = (int)Math.Min(Math.Max(final, -999), 999);
                }
                foreach (State state in this.states)
                {
                    final += (float)state.cri_plus;
                }
                final = (int)Math.Min(Math.Max((int)final, -999), 999);
                return (int)final;
            }
        }

        /// <summary>
        /// Crit rate of this enemy
        /// </summary>
        internal override int critical_chance { get { if (!this.enemy.has_critical) return 0; return this.cri; } }

        internal override int odds
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// The rate of damage this enemy receives when hit with the given element
        /// </summary>
        public override int element_rate(int element_id)
        {
            var rank = this.enemy.element_ranks.data[element_id];
            // Rank indexes this table directly; rank 1 doubles damage, 3 is neutral, 6 heals, and
            // a rank outside 0..6 throws.
            var factor = (new int[] { 0, 200, 150, 100, 50, 0, -100 })[rank];
            foreach (State state in this.states)
            {
                if (Ext_Enumerable.Contains(state.element_set, element_id))
                    factor /= 2;
            }
            return factor;
        }

        /// <summary>
        /// Chance state has of taking effect for this enemy
        /// </summary>
        public override int state_probability(int state_id)
        {
            if (Globals.data_states[state_id - 1].nonresistance)
                return 100;

            var pi = this.enemy.state_ranks.data[state_id];
            // Rank 1 is always hit at 100, rank 6 never; difficulty then subtracts quarters, so 80
            // at Difficulty 2 becomes 80 - 40 = 40.
            var factor = (new int[] { 0, 100, 80, 60, 40, 20, 0 })[pi];

            return factor - (Globals.game_options.Difficulty * factor / 4);
        }

        /// <summary>
        /// Experience points granted to player when they are defeated
        /// </summary>
        internal int exp { get { return this.enemy.exp; } }

        /// <summary>
        /// Gold granted to player when they are defeated
        /// </summary>
        internal int gold { get { return this.enemy.gold; } }

        /// <summary>
        /// Applies damage, raising hate towards the attacking actor in this and the other enemies
        /// </summary>
        public override void execute_damage(Game_Battler user)
        {
            // Hate grows only for positive HP damage dealt by an actor through an action not
            // flagged no_hate.
            if(user.isActor && this.hp_damage > 0 && !user.action.no_hate)
            {
                int user_index = ((Game_Actor)user).index;
                this.add_hate(user_index, this.hp_damage);
                foreach (Game_Enemy gu in Globals.game_troop.existing_members)
                {
                    if (gu != this)
                        gu.add_hate(user_index, this.hp_damage / Globals.game_troop.existing_members.Count);
                }
            }

            base.execute_damage(user);
        }

        public void add_hate(int actor_index, int hate_value)
        {
            // Negative values lower hate but are not counted in the actor's hate_generated stat.
            hate[actor_index] += hate_value;
            if(hate_value > 0)
                Globals.game_party.actor(actor_index).stats.hate_generated += hate_value;
        }

        /// <summary>
        /// Elements of this enemy's attack
        /// </summary>
        internal override List<int> element_set
        {
            get
            {
                var arr = new List< int>();
                if (this.weapon != null)
                {
                    arr.AddRange(this.weapon.element_set);
                }
                else
                {
                    // Without a weapon the attack always carries element 1 alone.
                    var some = new List<int>();
                    some.Add(1);
                    return (some);
                }
                return arr;
            }
        }
        /// <summary>
        /// The primary drop for the enemy
        /// </summary>
        internal Enemy.DropItem drop_item1 { get { return this.enemy.drop_item1; } }

        /// <summary>
        /// The secondary drop for the enemy
        /// </summary>
        internal Enemy.DropItem drop_item2 { get { return this.enemy.drop_item2; } }

        /// <summary>
        /// Whether this enemy draws as a physical sprite
        /// </summary>
        internal override bool use_sprite { get { return true; } }

        /// <summary>
        /// The depth to draw at
        /// </summary>
        internal override int screen_z { get { return 100; } }

        /// <summary>
        /// Collapse effect caused by this enemy when they are defeated
        /// </summary>
        public override void perform_collapse()
        {
            // Only a dead enemy in battle collapses; outside battle or while alive this does
            // nothing.
            if (!Globals.game_temp.in_battle || !this.dead)
                return;

            this.collapse = true;

            Globals.Sound.play_enemy_collapse();
            this.sprite.Collapse();
        }

        /// <summary>
        /// Escape this enemy sprite from the party
        /// </summary>
        public override void escape()
        {
            this.hidden = true;
            this.action.clear();
        }

        /// <summary>
        /// Transforms this enemy into another enemy type
        /// </summary>
        /// <param name="enemy_id"></param>
        public void transform(int enemy_id)
        {
            this.enemy_id = enemy_id;
            // Name, letter and plural reset only when the new type has a different name, so
            // same-named transforms keep their letter suffix.
            if (this.enemy.name != this.original_name)
            {
                this.original_name = this.enemy.name;
                this.original_loc_name = this.enemy.loc_name;
                this.letter = "";
                this.plural = false;
            }
            this.battler_name = this.enemy.battler_name;
            this.battler_hue = this.enemy.battler_hue;
            // The action is rechosen because the old one may be missing from the new type's action
            // list.
            this.make_action();
        }

        /// <summary>
        /// Evaluate whether a given action is executable on this enemy
        /// </summary>
        /// <param name="action">The current action in the sequence being chosen</param>
        public bool conditions_met(Enemy.Action action)
        {
            switch (action.condition_type)
            {
                case 1: // turn
                    {
                        int n = Globals.game_troop.turn_count;
                        int a = action.condition_param1;
                        int b = action.condition_param2;
                        // With no interval (b == 0) the action fits only on turn a exactly;
                        // otherwise on turns a, a+b, a+2b... from turn 1 on, e.g. a=2, b=3 fits
                        // turns 2, 5, 8.
                        if (b == 0 && n != a)
                            return false;
                        if (b > 0 && (n < 1 || n < a || n % b != a % b))
                            return false;
                    }
                    break;
                case 2: // hp
                    {
                        // HP as a percentage of max, inclusive of both bounds; param1 is the
                        // lowest and param2 the highest allowed.
                        double n = this.hp * 100.0 / this.maxhp;
                        if (n < action.condition_param1)
                            return false;
                        if (n > action.condition_param2)
                            return false;
                    }
                    break;
                case 3: // mp
                    {
                        // A maxmp of 0 gives NaN for 0 MP, which fails neither comparison, so the
                        // condition passes.
                        double n = this.mp * 100.0 / this.maxmp;
                        if (n < action.condition_param1)
                            return false;
                        if (n > action.condition_param2)
                            return false;
                    }
                    break;
                case 4: // state
                    if (!this.state(action.condition_param1))
                        return false;
                    break;
                case 5: // party level
                    if (Globals.game_party.max_level < action.condition_param1)
                        return false;
                    break;
                case 6: // switch
                    {
                        var local_switch = action.condition_param1;
                        if (!Globals.game_switches[local_switch])
                            return false;
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Decide what action to take next
        /// </summary>
        public void make_action()
        {
            this.action.clear();

            List<Enemy.Action> actions;
            int max_rating, full_weight, n;

            // During a power showdown the enemy steps backwards through its action list from
            // power_showdown, one action per extra turn, and dies when the count reaches 0.
            if (this.power_showdown >= 0)
            {
                if (this.power_showdown == 0 || this.enemy.actions.Length == 0)
                {
                    this.immortal = false;
                    this.hp = 0;
                    return;
                }
                Enemy.Action action1 = this.enemy.actions[this.power_showdown - 1];

                if (action1.skill())
                {
                    Skill skill = Globals.data_skills[action1.skill_id - 1];
                    // MP is topped up to the skill cost so the scripted skill cannot fail for lack
                    // of MP.
                    this.mp = Math.Max(this.mp, skill.mp_cost);
                }
                this.action.kind = action1.kind;
                this.action.basic = action1.basic;
                this.action.skill_id = action1.skill_id;
                this.action.decide_random_target(action1);

                this.extra_turn = true;
                this.power_showdown -= 1;
                return;
            }

            // An enemy that cannot move keeps the cleared action and so does nothing this turn.
            if (!this.movable)
            {
                return;
            }

            actions = new List<Enemy.Action>();
            max_rating = 0;
            foreach (Enemy.Action action in this.enemy.actions)
            {
                if (this.conditions_met(action))
                {
                    if (action.kind == 1) // skill
                    {
                        Skill skill = Globals.data_skills[action.skill_id - 1];
                        if (this.skill_can_use(skill))
                        {
                            actions.Add(action);
                            max_rating = Math.Max(max_rating, action.rating);
                        }
                    }
                    else
                    {
                        actions.Add(action);
                        max_rating = Math.Max(max_rating, action.rating);
                    }
                }
            }

            // Only actions rated within 2 of the best are eligible; weight is rating - (max - 3),
            // so ratings 5, 4 and 3 with max 5 weigh 3, 2 and 1.
            full_weight = 0;
            foreach (Enemy.Action action in actions)
                if (action.rating > max_rating - 3) // Weight of the action being picked
                    full_weight += action.rating - (max_rating - 3);
            // No usable actions leaves the cleared action in place.
            if (full_weight == 0)
                return;

            // n in [0, full_weight) walks the same eligible set in the same order, so exactly one
            // action is picked.
            n = this.rand.Next(full_weight);
            foreach (Enemy.Action action in actions)
            {
                if (action.rating > max_rating - 3)
                {
                    if (n < action.rating - (max_rating - 3))
                    {
                        this.action.kind = action.kind;
                        this.action.basic = action.basic;
                        this.action.skill_id = action.skill_id;
                        this.action.decide_random_target(action);
                        return;
                    }

                    n -= action.rating - (max_rating - 3);
                }
            }
        }

        /// <summary>
        /// A factor, received from the species, which determines how much damage inflicting attacks on the user will receive back
        /// </summary>
        public override int retribution_factor{get { return this.enemy.retribution_factor; }}
        /// <summary>
        /// A factor, received from the species, which determines how much HP was drained from attacks this enemy is hit by
        /// </summary>
        public override float syphon_factor { get { return this.enemy.syphon_factor; } }

        /// <summary>
        /// Used to calculate whether this enemy releases an action
        /// </summary>
        protected override int modify_release_chance(int release_ch, bool positive)
        {
            return release_ch;
        }

        /// <summary>
        /// Picks the living party member with the highest hate; the scan starts at a random index
        /// so ties go to a random actor, as only strictly greater hate replaces the pick.
        /// </summary>
        internal Game_Battler targetWithHate(List<Game_Battler> membs) {
            if(this.hate == null)
            {
                return null;
            }
            float t_hate = float.MinValue;
            int i_of_br = -1;
            if (this.hate.Length > 0)
            {
                int start = this.rand.Next(this.hate.Length);
                for (int idx = 0;idx < this.hate.Length; idx++)
                {
                    int idx_frmstart = (idx + start) % this.hate.Length;
                    if (membs[idx_frmstart].dead) continue;
                    if (this.hate[idx_frmstart] > t_hate)
                    {
                        t_hate = this.hate[idx_frmstart];
                        i_of_br = idx_frmstart;
                    }
                }
            }
            // If every member is dead, i_of_br stays -1 and this indexing throws; callers must
            // supply at least one living member, and membs must be at least as long as hate.
            return membs[i_of_br];
        }
    }
}
