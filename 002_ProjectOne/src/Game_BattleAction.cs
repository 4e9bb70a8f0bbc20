/*
 * Represents one battler's chosen battle action (basic attack, guard, skill or item) as a kind
 * code plus ids, and turns it into concrete targets. The set_ methods fill in the kind and id, and
 * prepare can replace that choice with an attack. valid, the decide_ methods and evaluate then
 * read it to settle target and target_index. make_targets expands the action and target_index into
 * the battlers affected, using the friend and opponent units reached through battler. The scoring
 * methods ask each candidate to compute hypothetical damage, which overwrites that candidate's
 * action results.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RPG;
namespace ProjectOne
{
    public class Game_BattleAction
    {
        /// <summary>
        /// The acting battler; every unit lookup goes through it, so an action built with the
        /// parameterless constructor needs one assigned before those members are read.
        /// </summary>
        public Game_Battler battler;
        public Game_Battler target;
        public int speed;
        /// <summary>
        /// Action category: 0 basic, 1 skill, 2 item, as set by the set_ methods and tested by
        /// attack, guard, nothing, isSkill and isItem.
        /// </summary>
        public int kind;
        /// <summary>
        /// Sub-choice for kind 0: -1 means no action, 0 attack, 1 guard.
        /// </summary>
        public int basic;
        public int skill_id;
        public int item_id;
        /// <summary>
        /// Index of the chosen member within the target unit, or -1 when none is chosen;
        /// decide_last_target treats -1 as no target.
        /// </summary>
        public int target_index;
        public bool forcing;
        /// <summary>
        /// Score written by the evaluate methods; higher means a more attractive action.
        /// </summary>
        public float value;

        /// <summary>
        /// Default constructor with no battler; calls <see cref="clear()"/>.
        /// </summary>
        public Game_BattleAction()
        {
            this.battler = null;
            this.clear();
        }

        /// <summary>
        /// Parameterized argument which sets battler as the argument.
        /// </summary>
        public Game_BattleAction(Game_Battler battler)
        {
            this.battler = battler;
            this.clear();
        }

        /// <summary>
        /// Resets all values to their defaults.
        /// </summary>
        public void clear()
        {
            // battler and target are not touched, so after a clear the action reads as nothing
            // (kind 0, basic -1) and valid returns false.
            this.speed = 0;
            this.kind = 0;
            this.basic = -1;
            this.skill_id = 0;
            this.item_id = 0;
            this.target_index = -1;
            this.forcing = false;
            this.value = 0.0f;
        }

        public Game_Unit friends_unit { get { return this.battler.friends_unit; } }
        public Game_Unit opponents_unit { get { return this.battler.opponents_unit; } }
        public void set_attack()
        {
            this.kind = 0;//basic
            this.basic = 0;//attack
        }

        public void set_guard()
        {
            this.kind = 0;//basic
            this.basic = 1;//guard
        }
        public void set_skill(int skill_id)
        {
            // Only kind and skill_id change; basic keeps its old value but is ignored, because
            // attack, guard and nothing all require kind 0.
            this.kind = 1;//skill
            this.skill_id = skill_id;
        }

        public void set_item(int item_id)
        {
            this.kind = 2;//item
            this.item_id = item_id;
        }
        public bool attack
        {
            get { return this.kind == 0 && this.basic == 0; }
        }
        public bool guard
        {
            get { return kind == 0 && basic == 1; }
        }
        public bool nothing
        {
            get { return kind == 0 && basic < 0; }
        }

        public bool isSkill
        {
            get { return kind == 1; }
        }

        public Skill skill
        {
            get
            {
                // Non-skill actions yield null; otherwise ids are 1-based, so skill_id 1 reads
                // entry 0 of data_skills.
                if (!this.isSkill)
                    return null;
                else
                    return Globals.data_skills[this.skill_id - 1];
            }
        }

        public bool isItem
        {
            get { return this.kind == 2; }
        }

        /// <summary>
        /// Return the item of <see cref="item_id"/>.  
        /// </summary>
        public Item item
        {
            get
            {
                // An item action with id 0 or less yields null rather than reading entry -1.
                if (!this.isItem || this.item_id <= 0)//Guard clauses...
                    return null;
                else
                    return Globals.data_items[this.item_id - 1];
            }
        }

        /// <summary>
        /// This property resolves to true if <see cref="item"/> or <see cref="skill"/>
        /// targets a friend.
        /// </summary>
        public bool for_friend
        {
            get
            {
                if (this.isSkill && this.skill.for_friend)
                    return true;
                if (this.isItem && this.item.for_friend)
                    return true;
                return false;
            }
        }

        public bool for_dead_friend
        {
            get
            {
                if (this.isSkill && this.skill.for_dead_friend)
                    return true;
                if (this.isItem && this.item.for_dead_friend)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// This method decides a random target and populates the target
        /// <see cref="Game_Battler"/> via <see cref="Game_Unit"/> member queries.
        /// </summary>
        public void decide_random_target(RPG.Enemy.Action action)
        {
            if (this.for_friend)
                this.target = friends_unit.random_target;
            else if (this.for_dead_friend)
                this.target = friends_unit.random_dead_target;
            else
            {
                // A battler whose friendly_unit_type is 0 picks any opponent at random; any other
                // value lets the opponent unit choose through smart_target with this battler.
                if ((int)this.battler.friendly_unit_type == 0)
                    this.target = opponents_unit.random_target;
                else
                    this.target = opponents_unit.smart_target(this.battler);
            }
            // With no candidate the action is cleared to nothing; otherwise the target's index is
            // kept so decide_last_target can find it again.
            if (this.target == null)
                this.clear();
            else
                this.target_index = this.target.index;
        }
        /// <summary>
        /// Decides the last target based on <see cref="target_index"/> and clears
        /// the action if that target no longer exists.
        /// </summary>
        public void decide_last_target()
        {
            // ElementAtOrDefault returns null for an index past the end of the member list, so an
            // out-of-range index falls through to the clear below, as does a target whose exist is
            // false.
            if (this.target_index == -1)
                this.target = null;
            else if (this.for_friend)
                this.target = friends_unit.members().ElementAtOrDefault(this.target_index);
            else
                this.target = opponents_unit.members().ElementAtOrDefault(this.target_index);
            if (this.target == null || !this.target.exist)
                this.clear();
        }
        public void prepare()
        {
            // Confused or berserk battlers are forced to a basic attack, replacing any skill or
            // item choice; skill_id and item_id keep their values but isSkill and isItem turn
            // false.
            if (this.battler.berserker || this.battler.confusion)
                this.set_attack();
        }
        public bool valid
        {
            get
            {
                // The nothing check comes before forcing, so even a forced action is invalid when
                // empty; forcing skips the movable, skill and item checks.
                if (this.nothing)
                    return false;
                if (this.forcing)
                    return true;
                if (!this.battler.movable)
                    return false;
                if (this.isSkill)
                {
                    if (!this.battler.skill_can_use(this.skill))
                        return false;
                }
                if (this.isItem && !friends_unit.item_can_use(this.item))
                    return false;
                return true;
            }
        }
        public List<Game_Battler> make_targets()
        {
            // Guard and nothing fall through all three tests and produce an empty list.
            if (this.attack)
                return this.make_attack_targets();
            if (this.isSkill)
                return this.make_obj_targets(this.skill);
            if (this.isItem)
                return this.make_obj_targets((UsableItem)this.item);
            return new List<Game_Battler>();
        }
        public List<Game_Battler> make_attack_targets()
        {
            List<Game_Battler> targets = new List<Game_Battler>();
            // A confused attacker strikes a random member of its own side, a berserk one a random
            // opponent; otherwise the opponent at target_index.
            if (this.battler.confusion)
                targets.Add(friends_unit.random_target);
            else if (this.battler.berserker)
                targets.Add(opponents_unit.random_target);
            else
                targets.Add(opponents_unit.member(this.target_index));
            // AddRange of the list onto itself doubles it, so with dual_attack the single target
            // appears twice.
            if (this.battler.dual_attack)
                targets.AddRange(targets);
            return targets;
        }
        public List<Game_Battler> make_obj_targets(UsableItem obj)
        {
            List<Game_Battler> targets = new List<Game_Battler>();
            if (obj.for_opponent)
            {
                if (obj.for_random)
                {
                    // One pick for for_one, two for for_two, otherwise three; each pick is
                    // independent, so the same battler can appear more than once.
                    int num = 0;
                    if (obj.for_one)
                        num = 1;
                    else if (obj.for_two)
                        num = 2;
                    else
                        num = 3;
                    for (int i = 0; i < num; i++)
                        targets.Add(opponents_unit.random_target);
                }
                else if (obj.dual)
                {
                    targets.Add(opponents_unit.smooth_target(this.target_index));
                    // Same self-doubling as dual_attack: one smooth target, listed twice.
                    targets.AddRange(targets);
                }
                else if (obj.for_one)
                    targets.Add(opponents_unit.smooth_target(this.target_index));
                else
                    targets.AddRange(opponents_unit.existing_members);
            }
            else if (obj.for_user)
                targets.Add(this.battler);
            else if (obj.for_dead_friend)
            {
                if (obj.for_one)
                    targets.Add(friends_unit.smooth_dead_target(this.target_index));
                else
                    targets.AddRange(friends_unit.dead_members);
            }
            else if (obj.for_friend)
            {
                if (obj.for_one)
                    targets.Add(friends_unit.smooth_target(this.target_index));
                else
                    targets.AddRange(friends_unit.existing_members);
            }
            // An object matching none of the scopes yields an empty list.
            return targets;
        }
        public void evaluate()
        {
            if (this.attack)
                this.evaluate_attack();
            else if (this.isSkill)
                this.evaluate_skill();
            else
                this.value = 0.0f;
            // A positive score gets a random fraction in [0, 1) added, so equal positive scores
            // usually end up different; zero scores stay zero.
            if (this.value > 0.0f)
                this.value += (float)Globals.rangen.NextDouble();
        }
        public void evaluate_attack()
        {
            // The score becomes the best damage ratio over living opponents, and target_index
            // follows the first opponent reaching it; if every ratio is 0, target_index is left as
            // it was.
            this.value = 0.0f;
            foreach (Game_Battler target in opponents_unit.existing_members)
            {
                float value = this.evaluate_attack_with_target(target);
                if (value > this.value)
                {
                    this.value = value;
                    this.target_index = target.index;
                }
            }
        }
        public float evaluate_attack_with_target(Game_Battler target)
        {
            // Clearing first keeps leftovers of an earlier calculation out of hp_damage; the next
            // call leaves the new hypothetical damage on the target.
            target.clear_action_results();
            target.make_attack_damage_value(this.battler);
            // Damage relative to current HP, with Max avoiding division by 0 at HP 0: 30 damage
            // against 60 HP gives 0.5, and overkill gives more than 1.
            return (float)target.hp_damage / (float)System.Math.Max(target.hp, 1);
        }
        public void evaluate_skill()
        {
            float value = 0;
            // If the skill cannot be used, value is left unchanged and no target is chosen.
            if (!battler.skill_can_use(this.skill))
                return;
            List<Game_Battler> targets;
            // The candidate pool mirrors the skill's scope: living opponents, the user alone,
            // fallen allies, or living allies.
            if (this.skill.for_opponent)
                targets = opponents_unit.existing_members;
            else if (this.skill.for_user)
                targets = new List<Game_Battler>{this.battler};
            else if (this.skill.for_dead_friend)
                targets = friends_unit.dead_members;
            else
                targets = friends_unit.existing_members;
            foreach (Game_Battler t in targets)
            {
                value = this.evaluate_skill_with_target(t);
                // An all-target skill adds every candidate's score onto value and keeps
                // target_index; a single-target one keeps the highest score and its target.
                if (this.skill.for_all)
                    this.value += (float)value;
                else if (value > this.value)
                {
                    this.value = (float)value;
                    this.target_index = t.index;
                }
            }
        }

        public float evaluate_skill_with_target(Game_Battler target)
        {
            target.clear_action_results();
            target.make_obj_damage_value(this.battler, this.skill);
            // Offensive skills are scored like attacks; others treat negative hp_damage as
            // healing, capped at missing HP and divided by max HP: with maxhp 100, hp 70 and
            // hp_damage -50, min(50, 30) / 100 gives 0.3.
            if (this.skill.for_opponent)
                return (float)target.hp_damage / (float)System.Math.Max(target.hp, 1);
            else
                return (float)System.Math.Min(-target.hp_damage, target.maxhp
                        - target.hp) / (float)target.maxhp;
        }
        public bool no_hate
        {
            // Only a skill action can carry no_hate; attacks, guards and items give false.
            get { return skill != null && skill.no_hate; }
        }
    }
}
