/*
 * Plays battle jobs through the game's classes: each test starts a new game, reseeds
 * Globals.rangen so damage, hits and drops repeat from run to run, and usually calls the battlers'
 * effect methods directly through Execute instead of running the scene. Because all tests write to
 * the shared Globals, the named xUnit collection keeps them from running in parallel. Actor(i) and
 * Enemy(i) index the party and troop, not database ids. The database lists are zero-based while
 * ids start at 1, so data_skills[0] is skill 1 and data_states[2] is state 3.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using RPG;
using Xunit;

namespace ProjectOne.Tests
{
	/// <summary>
	/// Battle jobs through the game's own classes on the shipped database: encounters,
	/// the four commands and enemy turns, states, victory rewards, defeat and escape; then the
	/// rules they rest on.
	/// </summary>
	[Collection("Globals")]
	public class BattleJobsTests
	{
		/// <summary>A new game in battle against the troop, with a fixed random sequence.</summary>
		static Game_Troop Battle(int troop_id, int seed = 1)
		{
			GameSetup.NewGame();
			// The seed is set after NewGame, so no random draw NewGame makes can shift the
			// sequence the troop setup and the test then see.
			Globals.rangen = new Random(seed);
			Globals.game_troop.setup(troop_id);
			Globals.game_temp.in_battle = true;
			return Globals.game_troop;
		}

		static Game_Actor Actor(int i) { return Globals.game_party.actor(i); }
		static Game_Enemy Enemy(int i) { return Globals.game_troop.enemies[i]; }

		/// <summary>Runs the action's effects on its targets, as Scene_Battle's sequence does.</summary>
		static Game_Battler Execute(Game_Battler user)
		{
			Game_BattleAction action = user.action;
			action.prepare();
			Assert.True(action.valid);
			// Only the first target is taken, so a multi-target action is checked on one battler.
			Game_Battler target = action.make_targets().First();
			// Part 1 runs before part 2 in each branch. The skill branch deducts MP and the item
			// branch uses up the item before the effect is applied.
			if (action.attack) { target.attack_effect_part1(user); target.attack_effect_part2(user); }
			else if (action.isSkill) { user.mp -= user.calc_mp_cost(action.skill); target.skill_effect_part1(user, action.skill); target.skill_effect_part2(user, action.skill); }
			else { Globals.game_party.consume_item(action.item); target.item_effect(user, action.item); }
			return target;
		}

		/// <summary>
		/// The scene opens on the troop and reaches the party command; when the turn's actions
		/// run, the log (not the help line) shows and the status list starts at the first actor.
		/// </summary>
		[Fact]
		public void Battle_scene_opens_and_its_action_phase_shows_the_log_and_every_actor()
		{
			Battle(1);
			Globals.AchiProvider = new AchievementProvider(null);
			var scene = new Scene_Battle();
			// GetField returns null for a renamed field, so a rename surfaces here as a
			// NullReferenceException rather than a failed assertion.
			T Get<T>(string name) { return (T)typeof(Scene_Battle).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scene); }
			for (int i = 0; i < 60; i++) scene.Update();
			Assert.True(Get<Window_Command>("party_command_window").active);
			// Fight opens the first hero's commands; the Back press that closes the pause menu keeps them.
			GameSetup.Press(scene, Keys.Z, Keys.Escape, Keys.X);
			Assert.False(scene.paused);
			Assert.True(Get<Window_ActorCommand>("actor_command_window").active);
			Assert.Contains(Globals.game_battlelog.GetLines(0, 6), l => l != null && l.Contains(Enemy(0).original_loc_name));
			// Setting actor_index past the last actor stands in for every actor having chosen a
			// command; start_main is then invoked by reflection.
			typeof(Scene_Battle).GetField("actor_index", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(scene, Globals.game_party.actors.Count);
			typeof(Scene_Battle).GetMethod("start_main", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(scene, null);
			Assert.False(Get<Window_BattleHelp>("help_window").visible);
			Assert.Equal(0, Get<Window_BattleStatus>("status_window").top_row);
			// With nobody down, the list of the fallen to revive moves its cursor and stops.
			var fallen = Get<Window_BattleStatus>("status_window");
			fallen.only_dead = fallen.active = true;
			fallen.index = 0;
			fallen.Update();
			// The party has four members, so the cursor must stay within indexes 0 to 3.
			Assert.InRange(fallen.index, 0, 3);
			scene.terminate();
		}

		[Fact]
		public void Attack_skill_guard_and_item_commands_take_effect()
		{
			Battle(1);
			Game_Enemy slime = Enemy(0);
			// A battle event's animation command plays the given animation on the target.
			var interpreter = new Game_Interpreter(0, false);
			interpreter.setup(new[] { new EventCommand { code = 337, parameters = new object[] { 0, 0, 5 } }, new EventCommand { code = 0, parameters = new object[0] } }, 0, 0);
			interpreter.update();
			Assert.Equal(5, slime.animation_id);

			Actor(0).action.set_attack();
			Actor(0).action.target_index = 0;
			Assert.Same(slime, Execute(Actor(0)));
			Assert.True(slime.hp_damage > 0 || slime.evaded);
			// The expected HP is maxhp minus the damage unless the attack was evaded, floored at
			// 0. For example, maxhp 30 with 12 damage gives 18.
			Assert.Equal(Math.Max(slime.maxhp - (slime.evaded ? 0 : slime.hp_damage), 0), slime.hp);

			Game_Actor mage = Actor(1);
			// The skill must be in the mage's list for set_skill to give a valid action. Its cost
			// is read from data_skills[0], so calc_mp_cost is expected to equal the plain cost.
			mage.skills_id.Add(1);
			mage.action.set_skill(1);
			mage.action.target_index = 1;
			int mp = mage.mp;
			Game_Battler burnt = Execute(mage);
			Assert.Equal(mp - Globals.data_skills[0].mp_cost, mage.mp);
			Assert.True(burnt.hp_damage > 0 && burnt.hp < burnt.maxhp);

			Actor(2).action.set_guard();
			Assert.True(Actor(2).guarding && Actor(2).action.valid);
			Assert.Empty(Actor(2).action.make_targets());

			Item herb = Globals.data_items[0];
			Globals.game_party.gain_item(herb, 1);
			// Healing shows as negative hp_damage. For example, maxhp 200 minus 80 plus a recovery
			// of 50 gives 170, which assumes the herb restores no more than 80.
			Actor(3).hp -= 80;
			Actor(3).action.set_item(herb.id);
			Actor(3).action.target_index = 3;
			Execute(Actor(3));
			Assert.Equal(-herb.hp_recovery, Actor(3).hp_damage);
			Assert.Equal(Actor(3).maxhp - 80 + herb.hp_recovery, Actor(3).hp);
			// One herb was gained and one was used, so ending at 0 means the new game starts
			// without herbs.
			Assert.Equal(0, Globals.game_party.item_number(herb));

			// A hero acting on his own scores a healing power by the share of HP it would restore.
			mage.skills_id.Add(2);
			Actor(0).hp -= 50;
			var scored = new Game_BattleAction(mage);
			scored.set_skill(2);
			scored.evaluate_skill();
			// Actor(0) is missing 50 HP, so the heal restores only part of a full bar, and the
			// score must fall strictly between 0 and 1.
			Assert.InRange(scored.value, 0.01f, 0.99f);
			Assert.Equal(0, scored.target_index);
		}

		[Fact]
		public void Enemies_act_from_their_action_lists_on_the_party()
		{
			Battle(3);
			Game_Enemy wolf = Enemy(0);
			wolf.make_action();
			Assert.True(wolf.action.attack && wolf.action.valid);
			Game_Battler target = Execute(wolf);
			Assert.IsType<Game_Actor>(target);
			Assert.True(target.hp_damage > 0 || target.evaded);
		}

		[Fact]
		public void A_knocked_out_actor_falls_and_revives()
		{
			Battle(1);
			Game_Actor ann = Actor(0);
			// Setting HP to 0 adds state 1 (data_states[0]). Attacks on the fallen are then
			// skipped, and gaining 50 HP from 0 lifts the state.
			ann.hp = 0;
			Assert.True(ann.dead && ann.state(1) && !ann.movable);
			Assert.Contains(Globals.data_states[0], ann.added_states);
			ann.attack_effect_part1(Enemy(0));
			Assert.True(ann.skipped);
			ann.hp += 50;
			Assert.True(ann.exist && !ann.state(1));
			Assert.Equal(50, ann.hp);
			ann.hp = 0;
			// Removing the knockout state from a battler at 0 HP leaves it at 1 HP.
			ann.remove_state(1, null);
			Assert.Equal(1, ann.hp);
		}

		[Fact]
		public void States_are_added_tick_and_wear_off_or_break_on_damage()
		{
			Battle(1);
			Game_Enemy slime = Enemy(0);
			Skill sleep = Globals.data_skills[3];
			slime.skill_effect_part1(Actor(1), sleep);
			slime.skill_effect_part2(Actor(1), sleep);
			Assert.True(slime.state(3));
			Assert.False(slime.movable);
			Assert.Contains(Globals.data_states[2], slime.added_states);
			State state = Globals.data_states[2];
			// Calling remove_states_auto hold_turn times is not enough to wake the target; only
			// the hit that follows may break the state.
			for (int turn = 0; turn < state.hold_turn; turn++)
			{
				slime.remove_states_auto();
				Assert.True(slime.state(3));
			}
			slime.attack_effect_part1(Actor(0));
			slime.attack_effect_part2(Actor(0));
			Assert.True(slime.evaded || !slime.state(3));
			// A ring guards against the state; a poisoned battler loses HP at turn end but never
			// falls from it.
			Actor(0).armor4_id = 4;
			Actor(0).skill_effect_part1(Actor(1), sleep);
			Actor(0).skill_effect_part2(Actor(1), sleep);
			Assert.True(Actor(0).state_resist(3) && !Actor(0).state(3));
			Game_Actor bram = Actor(1);
			bram.add_state(2, null);
			bram.hp = 5;
			bram.slip_damage_effect();
			Assert.Equal(1, bram.hp);
		}

		/// <summary>
		/// Window_Victory walks its four phases (benchmark mode presses accept): experience, the
		/// level-up points spent on the four stats, gold and drops, kills and side-quest progress.
		/// </summary>
		[Fact]
		public void Victory_window_pays_exp_level_up_points_gold_drops_and_kills()
		{
			Game_Troop troop = Battle(1);
			// The extra 100 experience for the first actor is what lifts her to level 2.
			foreach (Game_Enemy e in troop.enemies) e.hp = 0;
			Assert.True(troop.all_dead);
			int[] exp = Globals.game_party.make_exp();
			Assert.All(exp, x => Assert.True(x > 0));
			exp[0] += 100;
			Game_Actor ann = Actor(0);
			int stats = ann.atk + ann.spi + ann.def + ann.agi, gold = Globals.game_party.gold;
			var drops = troop.make_drop_items();
			Item herb = Globals.data_items[0];
			int herbs = Globals.game_party.item_number(herb);
			// Windows join the scene being shown, as they do in battle.
			new Scene_Battle();
			var window = new Window_Victory(new Window_VictoryMessage());
			window.Setup(exp, new[] { 100, 100, 100, 100 }, troop.gold_total, drops);
			// The try/finally resets the flag so that later tests do not accept prompts on their
			// own.
			ApplicationUtilities.isBenchmarkRunning = true;
			try
			{
				for (int state = 1; state <= 4; state++)
				{
					window.battle_state = state;
					window.readyForNextMode = false;
					// The 3000-update cap makes a stuck phase fail with its phase number instead
					// of hanging.
					for (int i = 0; i < 3000 && !window.readyForNextMode; i++)
						window.Update();
					Assert.True(window.readyForNextMode, "phase " + state);
				}
			}
			finally { ApplicationUtilities.isBenchmarkRunning = false; }
			Assert.Equal(2, ann.level);
			Assert.Equal(0, ann.levelup_points);
			// Level 2 brings 3 level-up points, the rate the experience test below shows. All 3
			// are spent, so the four stats sum rises by exactly 3.
			Assert.Equal(stats + 3, ann.atk + ann.spi + ann.def + ann.agi);
			// Both slimes dropped a herb (fixed seed), which completes the herb quest: it pays 40.
			Assert.Equal(2, drops.Count);
			Assert.Equal(herbs + drops.Count, Globals.game_party.item_number(herb));
			Assert.True(Globals.game_sidequests.First(q => (q.description + q.description_loc).ToLowerInvariant().Contains("herb")).completed);
			// The gold expected is the starting gold plus the troop's gold plus the 40 from the
			// herb quest.
			Assert.Equal(gold + troop.gold_total + 40, Globals.game_party.gold);
			int slimes = Globals.game_sidequests.ToList().FindIndex(q => (q.description + q.description_loc).ToLowerInvariant().Contains("slime"));
			// The sidequest progress is compared to 3 decimal places.
			Assert.Equal(2f / 3, Globals.game_party.sidequest_state[slimes], 3);
		}

		[Fact]
		public void Defeat_is_all_dead_and_escape_recovery_eats_rations()
		{
			Battle(1);
			foreach (Game_Battler a in Globals.game_party.members()) a.hp = 0;
			Assert.True(Globals.game_party.all_dead);
			Globals.game_party.battle_recovery(Scene_Battle.BattleResult.Lose);
			// A loss leaves every member at 1 HP.
			Assert.All(Globals.game_party.members(), a => Assert.Equal(1, a.hp));

			Item ration = Globals.data_items[2];
			Globals.game_party.gain_item(ration, 1);
			Globals.game_party.battle_recovery(Scene_Battle.BattleResult.Win);
			Assert.Equal(1, Globals.game_party.item_number(ration));
			Globals.game_party.battle_recovery(Scene_Battle.BattleResult.Escape);
			Assert.Equal(0, Globals.game_party.item_number(ration));
			// The actor came back from the loss at 1 HP, so one ration at rate r gives 1 +
			// maxhp*r/100 with integer division. For example, maxhp 120 and rate 25 give 31.
			Assert.Equal(1 + Actor(0).maxhp * ration.hp_recovery_rate / 100, Actor(0).hp);
		}

		[Fact]
		public void Attack_damage_critical_guard_and_evasion_rules()
		{
			Battle(1);
			Game_Actor ann = Actor(0);
			Game_Enemy slime = Enemy(0);
			int plain = Math.Max(ann.dmg - slime.def / 2, 0);
			Globals.rangen = new Random(3);
			slime.make_attack_damage_value(ann);
			int hit = slime.hp_damage, crit = slime.critical ? 2 : 1;
			// The range is 80% to 120% of the plain damage, doubled on a critical, with 1 added
			// either side for rounding. For example, plain 20 gives 15 to 25, or 31 to 49 on a
			// critical.
			Assert.InRange(hit, plain * crit * 80 / 100 - 1, plain * crit * 120 / 100 + 1);
			slime.action.set_guard();
			// Reusing seed 3 repeats the same roll, so guarding must give exactly half of it,
			// using integer division.
			Globals.rangen = new Random(3);
			slime.make_attack_damage_value(ann);
			Assert.Equal(hit / 2, slime.hp_damage);
			ann.cri = 100;
			slime.make_attack_damage_value(ann);
			Assert.True(slime.critical);
			ann.eva = 100;
			ann.attack_effect_part1(slime);
			Assert.True(ann.evaded);
			ann.attack_effect_part2(slime);
			Assert.Equal(ann.maxhp, ann.hp);
		}

		[Fact]
		public void Element_and_state_rates_follow_the_ranks()
		{
			Battle(1);
			Game_Enemy slime = Enemy(0);
			Assert.Equal(100, slime.element_rate(2));
			slime.enemy.element_ranks.data[2] = 1;
			try
			{
				// Rank 3 gives the normal rate of 100 and rank 1 gives 200. The finally block
				// restores rank 3 because the enemy data is shared by later tests.
				Assert.Equal(200, slime.element_rate(2));
				Globals.rangen = new Random(5);
				slime.make_obj_damage_value(Actor(1), Globals.data_skills[0]);
				int doubled = slime.hp_damage;
				slime.enemy.element_ranks.data[2] = 3;
				Globals.rangen = new Random(5);
				slime.make_obj_damage_value(Actor(1), Globals.data_skills[0]);
				Assert.InRange(doubled, slime.hp_damage * 2 - 2, slime.hp_damage * 2 + 2);
			}
			finally { slime.enemy.element_ranks.data[2] = 3; }
			int rank = slime.enemy.state_ranks.data[3];
			// Each difficulty step takes a quarter off the rank's chance. For example, rank 2
			// gives 80, and difficulty 1 lowers it to 80 - 20 = 60.
			int chance = new[] { 0, 100, 80, 60, 40, 20, 0 }[rank];
			Assert.Equal(chance - Globals.game_options.Difficulty * chance / 4, slime.state_probability(3));
			Assert.Equal(100 - Actor(0).res, Actor(0).state_probability(2));
		}

		[Fact]
		public void Enemy_action_conditions_check_turn_and_hp()
		{
			Battle(1);
			Game_Enemy slime = Enemy(0);
			var every_third = new RPG.Enemy.Action { condition_type = 1, condition_param1 = 1, condition_param2 = 3 };
			var low_hp = new RPG.Enemy.Action { condition_type = 2, condition_param1 = 0, condition_param2 = 50 };
			Globals.game_troop.turn_count = 4;
			// Turn condition (1, 3) holds on turns 1, 4, 7 and so on, so turn 4 passes and turn 5
			// fails. The HP condition 0 to 50 fails at full HP and passes at half.
			Assert.True(slime.conditions_met(every_third));
			Globals.game_troop.turn_count = 5;
			Assert.False(slime.conditions_met(every_third));
			Assert.False(slime.conditions_met(low_hp));
			slime.hp = slime.maxhp / 2;
			Assert.True(slime.conditions_met(low_hp));
		}

		[Fact]
		public void Exp_curve_and_levels_go_both_ways()
		{
			GameSetup.NewGame();
			Game_Actor ann = Actor(0);
			// The list is indexed by level. 300 experience reaches level 3 with 6 points, 3 per
			// level.
			Assert.Equal(new[] { 0, 0, 100, 300, 600 }, ann.exp_list.Take(5).ToArray());
			ann.gain_exp(300, false);
			Assert.Equal(3, ann.level);
			Assert.Equal(6, ann.levelup_points);
			ann.change_exp(150, false);
			// Dropping to 150 experience takes the actor back to level 2 and takes back the points
			// for the lost level, leaving 3.
			Assert.Equal(2, ann.level);
			Assert.Equal(3, ann.levelup_points);
		}
	}
}
