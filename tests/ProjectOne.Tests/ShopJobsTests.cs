using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using RPG;
using Xunit;

namespace ProjectOne.Tests
{
	/// <summary>
	/// Shops: the village merchant (event 302 with its goods) and the trainer's skill
	/// shop script, run by the interpreter and then played with keys through their scenes.
	/// </summary>
	[Collection("Globals")]
	public class ShopJobsTests
	{
		public ShopJobsTests()
		{
			GameSetup.NewGame();
			// As Game1 does on its first initialized frame (learning a power reports to it).
			Globals.AchiProvider = new AchievementProvider(null);
		}

		/// <summary>Runs the script of a start-map event, without its messages, up to the scene call.</summary>
		static void RunEvent(string name)
		{
			var ev = Globals.game_map.events.Values.First(e => e.eve.name == name);
			var interpreter = new Game_Interpreter(0, false);
			interpreter.setup(ev.list.Where(c => c.code != 101 && c.code != 401).ToArray(), ev.id, 0);
			interpreter.update();
		}

		static Game_Actor Actor(string name) => Globals.game_party.members().Cast<Game_Actor>().First(a => a.name == name);

		/// <summary>The merchant sells a Herb at its price and buys it back at half.</summary>
		[Fact]
		public void Merchant_buys_and_sells_at_the_shop_prices()
		{
			RunEvent("Merchant");
			Assert.Equal("shop", Globals.game_temp.next_scene);
			Assert.Equal(8, Globals.game_temp.shop_goods.Count);
			var herb = Globals.data_items[0];
			Globals.game_party.gain_gold(100);
			var shop = new Scene_Shop();
			GameSetup.Press(shop, Keys.Z, Keys.Z, Keys.Z);
			Assert.Equal(90, Globals.game_party.gold);
			Assert.Equal(1, Globals.game_party.item_number(herb));

			GameSetup.Press(shop, Keys.X, Keys.Right, Keys.Z, Keys.Z, Keys.Z);
			Assert.Equal(90 + herb.price / 2, Globals.game_party.gold);
			Assert.Equal(0, Globals.game_party.item_number(herb));
		}

		/// <summary>Buying without the gold or past the 999 the party may hold is refused.</summary>
		[Fact]
		public void Merchant_refuses_a_purchase_without_the_gold_or_at_the_item_limit()
		{
			RunEvent("Merchant");
			var herb = Globals.data_items[0];
			Globals.game_party.gain_gold(herb.price - 1);
			var shop = new Scene_Shop();
			GameSetup.Press(shop, Keys.Z, Keys.Z, Keys.Z);
			Assert.Equal(herb.price - 1, Globals.game_party.gold);
			Assert.Equal(0, Globals.game_party.item_number(herb));

			Globals.game_party.gain_gold(herb.price);
			Globals.game_party.gain_item(herb, 999);
			GameSetup.Press(shop, Keys.Z, Keys.Z);
			Assert.Equal(herb.price * 2 - 1, Globals.game_party.gold);
			Assert.Equal(999, Globals.game_party.item_number(herb));
		}

		/// <summary>
		/// The trainer's powers are paid in gold (Bash) and every hero whose class teaches
		/// it acquires it; the list opens with its learner preview.
		/// </summary>
		[Fact]
		public void Trainer_teaches_a_power_for_gold_to_every_hero_who_can_learn_it()
		{
			RunEvent("Trainer");
			Assert.Equal("skillshop", Globals.game_temp.next_scene);
			Assert.Equal(new[] { "Fire", "Heal", "Bash", "Sleep" }, Globals.game_temp.shop_goods.Select(g => Globals.data_skills[g[1] - 1].name));
			var bash = Globals.data_skills.First(s => s.name == "Bash");
			Globals.game_party.gain_gold(bash.price);
			var shop = new Scene_ShopSkill();
			GameSetup.Press(shop, Keys.Z);
			shop.post_draw();
			GameSetup.Press(shop, Keys.Down, Keys.Down, Keys.Z, Keys.Z);
			Assert.Equal(0, Globals.game_party.gold);
			Assert.Equal(new[] { "Ann", "Cora" }, Globals.game_party.members().Cast<Game_Actor>().Where(a => a.skill_acquired(bash.id)).Select(a => a.name));
		}

		/// <summary>
		/// A power with a token cost is paid in tokens and refused without them, and a gold power
		/// is refused without the gold.
		/// </summary>
		[Fact]
		public void Trainer_takes_tokens_for_token_powers_and_refuses_what_the_party_cannot_pay()
		{
			RunEvent("Trainer");
			var fire = Globals.data_skills.First(s => s.name == "Fire");
			Globals.game_party.gain_gold(1000);
			var shop = new Scene_ShopSkill();
			GameSetup.Press(shop, Keys.Z, Keys.Z, Keys.Z);
			Assert.False(Actor("Bram").skill_acquired(fire.id));
			Assert.Equal(1000, Globals.game_party.gold);

			Globals.game_party.tokens = fire.tokens;
			GameSetup.Press(shop, Keys.Z, Keys.Z);
			Assert.True(Actor("Bram").skill_acquired(fire.id));
			Assert.Equal((1000, 0), (Globals.game_party.gold, Globals.game_party.tokens));

			Globals.game_party.lose_gold(1000);
			GameSetup.Press(shop, Keys.Down, Keys.Z, Keys.Z);
			Assert.False(Actor("Dov").skill_acquired(Globals.data_skills.First(s => s.name == "Heal").id));
		}
	}
}
