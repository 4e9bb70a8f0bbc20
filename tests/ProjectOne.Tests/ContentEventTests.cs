using System.Collections.Generic;
using System.Linq;
using RPG;
using Xunit;

namespace ProjectOne.Tests
{
	/// <summary>
	/// The shipped events run through the game's own interpreter on a new game: messages are
	/// closed and choices answered as the player would, and scene calls (battle, shop, save) are
	/// recorded and answered as Scene_Map and Scene_Battle would.
	/// </summary>
	[Collection("Globals")]
	public class ContentEventTests
	{
		/// <summary>
		/// Runs the page list of a village event; answers feed choices and battle results in order.
		/// Returns the message lines and scene calls ("scene:shop", ...) seen.
		/// </summary>
		static List<string> Run(EventCommand[] list, int event_id, params int[] answers)
		{
			var seen = new List<string>();
			var queue = new Queue<int>(answers);
			var interpreter = new Game_Interpreter(0, false);
			interpreter.setup(list, event_id, 0);
			for (int frame = 0; frame < 5000 && interpreter.running(); frame++)
			{
				interpreter.update();
				Game_Message message = Globals.game_message;
				if (message.texts.Count > 0)
				{
					seen.AddRange(message.texts);
					if (message.choice_max > 0)
						message.fireChoiceProc(queue.Dequeue());
					message.fireMainProc();
					message.Clear();
				}
				string scene = Globals.game_temp.next_scene;
				if (scene != null)
				{
					seen.Add("scene:" + scene);
					Globals.game_temp.next_scene = null;
					if (scene == "battle")
					{
						var proc = Globals.game_temp.battle_proc;
						Globals.game_temp.battle_proc = null;
						proc(queue.Dequeue());
					}
				}
			}
			Assert.False(interpreter.running());
			return seen;
		}

		static EventCommand[] Page(int event_id, int page = 0)
		{
			return Globals.data_map.events[event_id].pages[page].list;
		}

		[Fact]
		public void Village_events_reach_their_jobs()
		{
			GameSetup.NewGame();
			Globals.AchiProvider ??= new AchievementProvider(null);
			Assert.Equal(1, Globals.game_map.map_id);
			// Vocab_eng sets every field: set_dictionary stops at the first key it lacks.
			Assert.True(Vocab.isLoaded);
			Assert.Equal("Guard turns", Vocab.guard_duration);

			// Intro (autorun) and its done page.
			Assert.NotEmpty(Run(Page(1), 1));
			Assert.True(Globals.game_self_switches.getData(new SelfSwitchKey { mapId = 1, eventId = 1, character = 'A' }));

			// Guide: choice, switch, variable, condition; the second visit calls common event 1.
			Run(Page(2), 2, 0);
			Assert.True(Globals.game_switches[1]);
			Assert.Equal(1, Globals.game_variables[1]);
			Assert.Contains("Maybe later.", Run(Page(2), 2, 1));
			Globals.game_party.members().First().hp = 1;
			var rest = Run(Page(2), 2, 0);
			Assert.Equal(2, Globals.game_variables[1]);
			Assert.Contains(rest, line => line.Contains("bell rings"));
			Assert.Equal(Globals.game_party.members().First().maxhp, Globals.game_party.members().First().hp);
			Assert.Equal("Theme", Globals.game_system.battle_bgm.name);

			// Chest: gold, a herb (shown through Item_Dictionary), then the empty page.
			int gold = Globals.game_party.gold, herbs = Globals.game_party.item_number(Globals.data_items[0]);
			Run(Page(3), 3);
			Assert.Equal(gold + 50, Globals.game_party.gold);
			Assert.Equal(herbs + 1, Globals.game_party.item_number(Globals.data_items[0]));
			Assert.True(Globals.game_self_switches.getData(new SelfSwitchKey { mapId = 1, eventId = 3, character = 'A' }));
			// A code alone on its line is shown as found too; a code without a name stays as written.
			Globals.game_message.add_texts("IT_HERB");
			Globals.game_message.add_texts("IT_GEM x1");
			Assert.Equal(new[] { Vocab.item_found, "\t0064Herb\t0064", "IT_GEM x1" }, Globals.game_message.texts);
			Globals.game_message.Clear();

			// Merchant and trainer open the shops with their goods.
			Assert.Contains("scene:shop", Run(Page(4), 4));
			Assert.Equal(8, Globals.game_temp.shop_goods.Count);
			Assert.Contains("scene:skillshop", Run(Page(5), 5));
			Assert.Equal(new[] { 1, 2, 3, 4 }, Globals.game_temp.shop_goods.Select(g => g[1]).ToArray());
			Assert.All(Globals.game_temp.shop_goods, g => Assert.Equal(3, g[0]));

			// Save crystal.
			Assert.Contains("scene:save", Run(Page(6), 6, 0));

			// Guard: win (bell and variable 2), escape, lose (recovered).
			Assert.Contains("scene:battle", Run(Page(7), 7, 0, 0));
			Assert.Equal(1, Globals.game_variables[2]);
			Assert.Equal(1, Globals.game_party.item_number(Globals.data_items[3]));
			Assert.Contains("Running away already?", Run(Page(7), 7, 0, 1));
			Assert.Contains("Ouch. I patched you up.", Run(Page(7), 7, 0, 2));

			// Painter: tone, weather, picture, flash and shake commands run to the end; the picture
			// it showed is erased again.
			Assert.Contains("The sky clears again.", Run(Page(8), 8));
			Assert.Equal("", Globals.game_map.screen.pictures[1].name);

			// Sign: switch 1 (set by the guide) selects its second page.
			Globals.game_map.refresh();
			Assert.Same(Page(9, 1), Globals.game_map.events[9].list);

			// Lamp: the lighting scripts.
			Run(Page(13), 13, 0);
			Assert.True(Globals.AutolightSettings.waiting_to_enable);
			Run(Page(13), 13, 1);
			Assert.True(Globals.AutolightSettings.waiting_to_disable);

			// East gate: a transfer to the overworld.
			Run(Page(10), 10);
			Assert.True(Globals.game_player.transfer);
			Assert.Equal(444, Globals.game_player.new_map_id);
		}

		[Fact]
		public void Overworld_encounters_come_from_its_areas_and_battles_use_map_428()
		{
			GameSetup.NewGame();
			Globals.game_map.setup(444);
			Assert.True(Globals.game_map.isOverworldMap);
			foreach (var (x, troops) in new[] { (5, new[] { 1, 2 }), (30, new[] { 3, 4 }) })
			{
				Globals.game_player.moveto(x, 10);
				Globals.game_player.encounter_count = 1;
				Globals.game_player.update_encounter();
				Assert.Equal(0, Globals.game_player.encounter_count);
				Assert.Equal(troops, Globals.game_map.encounter_list);
				int troop_id = Globals.game_player.make_encounter_troop_id();
				Assert.Contains(troop_id, troops);
				Globals.game_troop.setup(troop_id);
				Assert.Equal(Globals.data_troops[troop_id - 1].members.Length, Globals.game_troop.enemies.Count);
				Assert.All(Globals.game_troop.enemies, e => Assert.True(e.exist && e.hp == e.maxhp));
			}
			Globals.game_battle.setup(428);
			Assert.NotNull(Globals.data_battle);
		}
	}
}
