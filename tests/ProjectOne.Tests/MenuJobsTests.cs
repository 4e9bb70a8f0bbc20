using System.Linq;
using Microsoft.Xna.Framework.Input;
using RPG;
using Xunit;

namespace ProjectOne.Tests
{
	/// <summary>
	/// The in-map menu: items, equipment, powers, statistics and tactics played with
	/// keys through their scenes on a new game of the shipped database; then the rules they rest on.
	/// </summary>
	[Collection("Globals")]
	public class MenuJobsTests
	{
		public MenuJobsTests()
		{
			GameSetup.NewGame();
			// As Game1 does on its first initialized frame (learning a power reports to it).
			Globals.AchiProvider = new AchievementProvider(null);
		}

		static Game_Actor Actor(string name) => Globals.game_party.members().Cast<Game_Actor>().First(a => a.name == name);
		static T Data<T>(T[] table, string name) where T : BaseItem => table.First(i => i.name == name);

		/// <summary>A Herb heals one hero, a Ration every hero, and each use takes one.</summary>
		[Fact]
		public void Healing_items_heal_one_or_all_heroes_and_are_consumed()
		{
			var herb = Data(Globals.data_items, "Herb");
			var ration = Data(Globals.data_items, "Ration");
			Globals.game_party.gain_item(herb, 2);
			Globals.game_party.gain_item(ration, 1);
			var heroes = Globals.game_party.members().Cast<Game_Actor>().ToList();
			heroes.ForEach(a => a.hp -= 100);
			var scene = new Scene_Item();
			GameSetup.Press(scene, Keys.Z, Keys.Z, Keys.Z);
			Assert.Equal(heroes[0].maxhp - 50, heroes[0].hp);
			Assert.Equal(1, Globals.game_party.item_number(herb));

			GameSetup.Press(scene, Keys.X, Keys.Right, Keys.Z, Keys.Z);
			Assert.Equal(heroes[0].maxhp - 50 + heroes[0].maxhp / 5, heroes[0].hp);
			Assert.All(heroes.Skip(1), a => Assert.Equal(a.maxhp - 100 + a.maxhp / 5, a.hp));
			Assert.Equal(0, Globals.game_party.item_number(ration));
		}

		/// <summary>The Bell (common event 1) closes the menu scenes so the event runs on the map.</summary>
		[Fact]
		public void An_item_with_a_common_event_returns_to_the_map_to_run_it()
		{
			var bell = Data(Globals.data_items, "Bell");
			Globals.game_party.gain_item(bell, 1);
			Globals.clear_stack();
			try
			{
				Globals.scene_stack_push(new Scene_Map());
				var scene = new Scene_Item();
				Globals.scene_stack_push(scene);
				GameSetup.Press(scene, Keys.Z, Keys.Z);
				Assert.IsType<Scene_Map>(Globals.scene);
				Assert.Equal(bell.common_event_id, Globals.game_temp.common_event_id);
				Assert.Equal(1, Globals.game_party.item_number(bell));
			}
			finally { Globals.clear_stack(); }
		}

		/// <summary>An item used while the whole party is down ends the game instead of running its event.</summary>
		[Fact]
		public void An_item_used_with_every_hero_down_shows_the_game_over()
		{
			Globals.game_party.gain_item(Data(Globals.data_items, "Bell"), 1);
			Globals.game_party.members().ForEach(a => a.hp = 0);
			Globals.clear_stack();
			try
			{
				Globals.scene_stack_push(new Scene_Map());
				var scene = new Scene_Item();
				Globals.scene_stack_push(scene);
				GameSetup.Press(scene, Keys.Z, Keys.Z);
				Assert.IsType<Scene_Gameover>(Globals.scene);
				Assert.Equal(0, Globals.game_temp.common_event_id);
			}
			finally { Globals.clear_stack(); }
		}

		/// <summary>
		/// Ann's Sword moves to Cora, whose Dagger goes to the inventory, then Cora takes
		/// the Sword off; each change shows in her parameters.
		/// </summary>
		[Fact]
		public void Equipment_moves_between_heroes_and_the_inventory()
		{
			var sword = Data(Globals.data_weapons, "Sword");
			var dagger = Data(Globals.data_weapons, "Dagger");
			var ann = Actor("Ann");
			var cora = Actor("Cora");
			int atk = cora.atk;
			var scene = new Scene_Item();
			GameSetup.Press(scene, Keys.Right, Keys.Z, Keys.Z, Keys.Right, Keys.Z);
			Assert.Equal((0, sword.id), (ann.weapon_id, cora.weapon_id));
			Assert.Equal(1, Globals.game_party.item_number(dagger));
			Assert.Equal(atk - dagger.atk + sword.atk, cora.atk);

			// The list is now Dagger (carried), then the Sword Cora wears.
			GameSetup.Press(scene, Keys.Down, Keys.Z, Keys.Right, Keys.Z);
			Assert.Equal(0, cora.weapon_id);
			Assert.Equal(1, Globals.game_party.item_number(sword));
			Assert.Equal(atk - dagger.atk, cora.atk);
		}

		/// <summary>
		/// Dov equips the Heal he bought from his stored powers (paying its cp), casts it
		/// on Ann for its MP, and puts it back.
		/// </summary>
		[Fact]
		public void Powers_move_between_store_and_hero_and_heal_when_cast()
		{
			var heal = Data(Globals.data_skills, "Heal");
			var dov = Actor("Dov");
			var ann = Actor("Ann");
			dov.acquire_skill(heal.id);
			int cp = dov.cp;
			var scene = new Scene_Skill();
			GameSetup.Press(scene, Keys.Right, Keys.Right, Keys.Right, Keys.Right, Keys.Z, Keys.Z, Keys.Z);
			Assert.True(dov.skill_learn(heal.id));
			Assert.Empty(dov.skillInventory_id);
			Assert.Equal(cp - heal.pp, dov.cp);

			ann.hp -= 100;
			GameSetup.Press(scene, Keys.X, Keys.Left, Keys.Left, Keys.Left, Keys.Left, Keys.Z, Keys.Z, Keys.Z);
			Assert.InRange(ann.hp, ann.maxhp - 100 + 1, ann.maxhp);
			Assert.Equal(dov.maxmp - dov.calc_mp_cost(heal), dov.mp);

			GameSetup.Press(scene, Keys.X, Keys.X, Keys.Right, Keys.Right, Keys.Right, Keys.Right, Keys.Z, Keys.Z, Keys.Z);
			Assert.False(dov.skill_learn(heal.id));
			Assert.Equal(new[] { heal.id }, dov.skillInventory_id);
			Assert.Equal(cp, dov.cp);
		}

		/// <summary>
		/// A hit in battle is recorded for the hero, the party and the current episode, as
		/// the statistics screen reads them.
		/// </summary>
		[Fact]
		public void Battle_damage_is_recorded_in_the_hero_and_party_statistics()
		{
			Globals.game_troop.setup(1);
			Globals.game_temp.in_battle = true;
			var ann = Actor("Ann");
			var slime = Globals.game_troop.enemies[0];
			Globals.rangen = new System.Random(1);
			while (slime.hp == slime.maxhp) { slime.attack_effect_part1(ann); slime.attack_effect_part2(ann); }
			int dealt = slime.hp_damage;
			Assert.True(dealt > 0);
			Assert.Equal(dealt, ann.stats.damage_dealt);
			Assert.Equal(dealt, Globals.game_party.stats.damage_dealt);
			Globals.game_party.stats.req_index = Globals.game_temp.episode;
			Assert.Equal(dealt, ann.stats.damage_dealt);
			new Scene_Stats(Globals.game_party.members().Count).terminate();
			Assert.Equal(0, ann.stats.req_index);
		}

		/// <summary>LEFT/RIGHT move a hero between the three places; ACCEPT makes another the leader.</summary>
		[Fact]
		public void Tactics_move_a_hero_in_the_line_and_change_the_leader()
		{
			var ann = Actor("Ann");
			var bram = Actor("Bram");
			var scene = new Scene_Tactics();
			GameSetup.Press(scene, Keys.Right);
			Assert.Equal(2, ann.position);
			GameSetup.Press(scene, Keys.Right, Keys.Left, Keys.Left, Keys.Left);
			Assert.Equal(0, ann.position);
			GameSetup.Press(scene, Keys.Down, Keys.Z);
			Assert.Same(bram, Globals.game_party.actor(0));
		}

		/// <summary>Which items can be used in the menu and in battle.</summary>
		[Fact]
		public void Items_are_usable_where_their_occasion_allows_and_while_carried()
		{
			var party = Globals.game_party;
			var herb = Data(Globals.data_items, "Herb");
			var ration = Data(Globals.data_items, "Ration");
			Assert.False(party.item_can_use(herb));
			party.gain_item(herb, 1);
			party.gain_item(ration, 1);
			Assert.True(party.item_can_use(herb) && party.item_can_use(ration));
			Assert.False(party.item_can_use(Data(Globals.data_weapons, "Sword")));
			Globals.game_temp.in_battle = true;
			try { Assert.True(party.item_can_use(herb) && !party.item_can_use(ration)); }
			finally { Globals.game_temp.in_battle = false; }
		}

		/// <summary>Which powers can be cast from the menu: those of its occasion, with the MP for them.</summary>
		[Fact]
		public void Only_menu_powers_with_the_mp_can_be_cast_from_the_menu()
		{
			var dov = Actor("Dov");
			var bram = Actor("Bram");
			var heal = Data(Globals.data_skills, "Heal");
			var fire = Data(Globals.data_skills, "Fire");
			dov.learn_skill(heal.id);
			bram.learn_skill(fire.id);
			Assert.True(dov.skill_can_use_menu(heal));
			Assert.False(bram.skill_can_use_menu(fire));
			dov.mp = heal.mp_cost - 1;
			Assert.False(dov.skill_can_use_menu(heal));
		}

		/// <summary>Equipment follows the class: the Mage takes the Staff but not the Sword; armour fits all.</summary>
		[Fact]
		public void Heroes_equip_only_what_their_class_allows()
		{
			var bram = Actor("Bram");
			Assert.False(bram.equippable(Data(Globals.data_weapons, "Sword")));
			Assert.True(bram.equippable(Data(Globals.data_weapons, "Staff")));
			Assert.All(Globals.game_party.members().Cast<Game_Actor>(), a => Assert.True(a.equippable(Data(Globals.data_armors, "Buckler"))));
			Assert.False(bram.skill_can_learn(Data(Globals.data_skills, "Bash")));
		}
	}
}
