using System;
using System.IO;
using System.Linq;
using Android.Content;
using RPG;
using Xunit;

namespace ProjectOne.Tests
{
	/// <summary>
	/// Platform-service jobs: achievements (local counts, the Play Games stand-in through
	/// AchievementProvider), sidequests paid after a won battle, the in-house advert and the crash
	/// report, each through the game's own classes on a new game.
	/// </summary>
	[Collection("Globals")]
	public class PlatformJobsTests
	{
		static AchievementProvider NewGameWithProvider()
		{
			GameSetup.NewGame();
			// As Game1 does on its first initialized frame; the base constructor signs in silently.
			var provider = new AchievementProvider(null);
			Globals.AchiProvider = provider;
			return provider;
		}

		/// <summary>What the Play Games achievements screen lists for the signed-in player.</summary>
		static string PlayGamesList(AchievementProvider provider)
		{
			return ((Intent)provider.AchiClient.GetAchievementsIntent().Result).Data.ToString();
		}

		static void RunScript(params string[] lines)
		{
			var list = lines.Select(l => new EventCommand { code = 355, parameters = new object[] { l } })
				.Append(new EventCommand { code = 0, parameters = new object[0] }).ToArray();
			var interpreter = new Game_Interpreter();
			interpreter.setup(list, 0, 0);
			interpreter.update();
		}

		[Fact]
		public void Event_script_lines_count_achievement_steps_and_forward_them_to_Play_Games()
		{
			var provider = NewGameWithProvider();
			Assert.True(provider.Connected);
			Globals.game_variables[1] = 4;

			RunScript("#XNA achievement_unlock 3", "#XNA achievement_stepsvar 10 1");

			Assert.Equal(1, Globals.game_achieves[3].steps);
			Assert.Equal(4, Globals.game_achieves[10].steps);
			string list = PlayGamesList(provider);
			Assert.Contains("YOUR_ACHIEVEMENT_ID_3", list.Split(';')[0]);
			Assert.Contains("YOUR_ACHIEVEMENT_ID_10:4", list);
		}

		[Fact]
		public void Steps_are_clamped_never_go_back_are_kept_in_the_save_and_reach_Play_Games_only_when_signed_in()
		{
			var provider = NewGameWithProvider();
			provider.set_progress(11, 50);
			provider.set_progress(11, 5);
			Assert.Equal(20, Globals.game_achieves[11].steps);
			Assert.Equal(1, Globals.game_achieves.CompletedCount);
			// Steps copied in from a save are clamped too, and complete the achievement.
			Globals.game_achieves.SetSteps(41, 50);
			Assert.Equal(10, Globals.game_achieves[41].steps);
			Assert.Equal(2, Globals.game_achieves.CompletedCount);

			byte[] blob = LoadSaveUtilities.save_single_blob();
			provider.reset_achievements();
			Assert.Equal(0, Globals.game_achieves[11].steps);
			LoadSaveUtilities.load_single_blob(new MemoryStream(blob));
			Assert.Equal(20, Globals.game_achieves[11].steps);

			provider.loginLogout();
			Assert.False(provider.Connected);
			provider.set_progress(12, 7);
			Assert.Equal(7, Globals.game_achieves[12].steps);
			provider.loginLogout();
			Assert.True(provider.Connected);
			Assert.DoesNotContain("YOUR_ACHIEVEMENT_ID_12:", PlayGamesList(provider));
			// The manual sync republishes every local count.
			provider.syncronize();
			for (int i = 0; i < 400 && provider.syncronizing; i++)
				System.Threading.Thread.Sleep(100);
			Assert.Contains("YOUR_ACHIEVEMENT_ID_12:7", PlayGamesList(provider));
		}

		/// <summary>
		/// The victory window as Scene_Battle.update_victory drives it, in benchmark mode (no
		/// input): kills are counted, sidequest progress shown, rewards paid at full stars.
		/// </summary>
		static Window_Victory WinBattle(int troop_id)
		{
			Globals.game_troop.setup(troop_id);
			var window = new Window_Victory(new Window_VictoryMessage());
			window.Setup(Globals.game_party.make_exp(), new int[Globals.game_party.members().Count], Globals.game_troop.gold_total, Globals.game_troop.make_drop_items());
			for (int frame = 0; frame < 5000; frame++)
			{
				window.Update();
				if (!window.readyForNextMode) continue;
				if (window.battle_state >= 4) return window;
				window.battle_state++;
				window.readyForNextMode = false;
			}
			throw new TimeoutException("victory window did not finish");
		}

		[Fact]
		public void Sidequest_stars_fill_after_battles_and_completion_pays_its_reward_and_feeds_achievements()
		{
			var provider = NewGameWithProvider();
			var hunt = Globals.game_sidequests.Single(q => q.description == "SLIME_HUNT");
			Assert.Equal(Sidequest_Objective.Objective_Type.kill, hunt.goals[0].type);
			Assert.Equal(3, hunt.goals[0].count);
			Assert.Equal(50, hunt.rewards.Single(r => r.type == Sidequest_Reward.RewardType.gold).count);
			ApplicationUtilities.isBenchmarkRunning = true;
			Window.suppress_scene_handling = true;
			try
			{
				// Troop 1 is two slimes: the first victory shows progress, the second completes.
				var first = WinBattle(1);
				Assert.Contains(hunt, first.sidequests_to_show);
				Assert.False(hunt.completed);
				first.Dispose();
				int gold = Globals.game_party.gold + Globals.game_troop.gold_total;
				var second = WinBattle(1);
				Assert.True(hunt.completed);
				Assert.Equal(gold + 50, Globals.game_party.gold);
				Assert.Equal(1, Globals.game_party.unlocks.get_quest_level(hunt));
				Assert.False(hunt.isEnabled);
				second.Dispose();
			}
			finally { ApplicationUtilities.isBenchmarkRunning = Window.suppress_scene_handling = false; }
			Assert.Equal(1, Globals.game_achieves[13].steps);
			Assert.Contains("YOUR_ACHIEVEMENT_ID_13:1", PlayGamesList(provider));
		}

		[Fact]
		public void Sidequest_lines_reuse_the_verb_and_reject_an_unknown_one()
		{
			GameSetup.LoadDatabase();
			var quests = Sidequest_Factory.Create("Q", new[] { "desc", "kill 2 slime and 1 bat to gain: 5 gold and 1 herb", "no goal line" });
			var quest = Assert.Single(quests);
			Assert.Equal(new[] { 2, 1 }, quest.goals.Select(g => g.count));
			Assert.All(quest.goals, g => Assert.Equal(Sidequest_Objective.Objective_Type.kill, g.type));
			Assert.Equal(Sidequest_Reward.RewardType.item, quest.rewards[1].type);
			Assert.Throws<Exception>(() => Sidequest_Factory.Create("Q", new[] { "desc", "find 2 slime to gain: 5 gold" }));
			// "and" inside a name does not split it; a name that matches nothing shows no goal.
			var unknown = Assert.Single(Sidequest_Factory.Create("Q", new[] { "desc", "kill 2 sandworm to gain: 5 gold" }));
			Assert.Equal("", Assert.Single(unknown.goals).ToString());
		}

		[Fact]
		public void The_advert_shows_on_a_map_change_only_after_its_interval()
		{
			NewGameWithProvider();
			// The advert's fonts need the game's content manager (other tests swap in their own).
			Cache.Content = Globals.Content;
			var ads = new AdProvider();
			Globals.AdProvider = ads;
			// The game thread has no synchronization context, so the sale download resumes on the
			// thread pool, not on xunit's threads.
			System.Threading.SynchronizationContext.SetSynchronizationContext(null);
			ads.Check_And_Launch_Scene();
			Assert.IsNotType<Scene_Adv>(Globals.scene);

			for (int frame = 0; frame < 360 * Globals.Graphics.frame_rate; frame++)
				ads.Update();
			ads.Check_And_Launch_Scene();
			var advert = Assert.IsType<Scene_Adv>(Globals.scene);
			try
			{
				// Its sale file cannot be reached here; the advert shows all the same, and a second map
				// change at once shows nothing more.
				Assert.Same(advert, Scene_Adv.instance);
				ads.Check_And_Launch_Scene();
				Assert.Same(advert, Globals.scene);
			}
			finally
			{
				Globals.scene_stack_pop_last();
			}
		}

		[Fact]
		public void A_game_loop_crash_is_not_reported_past_the_cut_off_date()
		{
			GameSetup.LoadDatabase();
			Assert.True(DateTime.Now > Globals.version_released_date + Globals.error_log_expiration_time);
			Insights.LogUnhandledException(new InvalidOperationException("crash"));
			Assert.False(FileTools.Saves.DirectoryExists("Logs"));
		}
	}
}
