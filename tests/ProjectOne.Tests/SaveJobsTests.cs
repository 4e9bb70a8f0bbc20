/*
 * Tests of saved games that share the game's global state. The constructor starts a new game and
 * Dispose empties the slots and backups after each test. Most tests write state into the Saves
 * store, then start a fresh game and load or inspect it, so an assert can pass only on data read
 * back from the store. MarkState and AssertMarked form the pair that sets and checks the same
 * values.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using RPG;
using Xunit;
using static RPG.FileTools;

namespace ProjectOne.Tests
{
	/// <summary>
	/// Saved games: save and load through LoadSaveUtilities, the older multi-file
	/// layout, zip backups, the developer-mode slot sequence and the error paths they rest on.
	/// Every test leaves the Saves store without slots or backups, as the title expects.
	/// </summary>
	[Collection("Globals")]
	public class SaveJobsTests : IDisposable
	{
		/// <summary>
		/// The trailing separator lets the older layout's files be named by plain concatenation, as
		/// in Slot + "base.bin", while Path.Combine also works with it.
		/// </summary>
		const string Slot = "Save01//";

		public SaveJobsTests()
		{
			GameSetup.NewGame();
			// A provider left by an earlier test is kept; a fake one is made only when none is set
			// yet.
			if (Globals.ServiceProvider == null) Globals.ServiceProvider = new Fake_ServiceProvider(null);
		}

		public void Dispose()
		{
			// xunit calls Dispose after every test, so the store holds no slots or backups even
			// when an assert has failed.
			LoadSaveUtilities.clear_saves();
			LoadSaveUtilities.delete_backups();
		}

		/// <summary>
		/// Each value differs from what a new game starts with, so AssertMarked can tell loaded
		/// state from fresh state.
		/// </summary>
		static void MarkState()
		{
			Globals.game_switches[1] = true;
			Globals.game_variables[1] = 7;
			Globals.game_party.gain_gold(123);
			Globals.game_party.gain_item(Globals.data_items[1], 2);
			Globals.game_player.moveto(5, 6);
		}

		/// <summary>
		/// Gold is passed in because MarkState adds 123 to whatever the new game starts with;
		/// callers read the total right after marking.
		/// </summary>
		static void AssertMarked(int gold)
		{
			Assert.True(Globals.game_switches[1]);
			Assert.Equal(7, Globals.game_variables[1]);
			Assert.Equal(gold, Globals.game_party.gold);
			Assert.Equal(2, Globals.game_party.item_number(Globals.data_items[1]));
			Assert.Equal((5, 6), (Globals.game_player.x, Globals.game_player.y));
			Assert.Equal(Globals.data_system.start_map_id, Globals.game_map.map_id);
		}

		/// <summary>A slot saved from the game loads back the same game.</summary>
		[Fact]
		public void Saved_slot_loads_back_the_party_on_its_map()
		{
			MarkState();
			int gold = Globals.game_party.gold;
			LoadSaveUtilities.save(Slot);
			Assert.True(Saves.FileExists(Path.Combine(Slot, "savegame_mono.bin")));
			var header = Saves.readFromFile<SaveDataBase>(Path.Combine(Slot, "savegame_mono.bin"));
			Assert.Equal(Globals.game_party.members().Select(a => a.level), header.lvls);

			// Starting over wipes the marked values, so the following asserts can pass only
			// through what load reads back.
			GameSetup.NewGame();
			LoadSaveUtilities.load(Slot);
			AssertMarked(gold);
			Assert.True(Globals.game_switches.is_free);
			Assert.Equal(3820, Globals.game_variables.game_version);
		}

		/// <summary>The older layout of one file per object is still read; a missing achieves.bin is skipped.</summary>
		[Fact]
		public void Older_multi_file_slot_loads_and_is_fixed_up()
		{
			MarkState();
			int gold = Globals.game_party.gold;
			// Clearing both flags before writing the old files makes the later asserts show that
			// loading sets them, not that the files carried them.
			Globals.game_switches.is_free = false;
			Globals.game_variables.game_version = 0;
			Saves.writeToFile(Slot + "base.bin", new SaveDataBase { names = new() { "a" }, indxs = new() { 0 }, lvls = new() { 1 }, episode = 1 });
			Saves.writeToFile(Slot + "game.bin", new SaveDataGame { game_variables = Globals.game_variables, game_system = Globals.game_system, game_message = Globals.game_message, game_switches = Globals.game_switches });
			Saves.writeToFile(Slot + "self_switches.bin", Globals.game_self_switches);
			Saves.writeToFile(Slot + "actors.bin", Globals.game_actors);
			Saves.writeToFile(Slot + "party.bin", Globals.game_party);
			Saves.writeToFile(Slot + "map.bin", Globals.game_map);
			Saves.writeToFile(Slot + "player.bin", Globals.game_player);
			Saves.writeToFile(Slot + "autolight.bin", Globals.AutolightSettings);
			Saves.writeToFile(Slot + "options.bin", Globals.game_options);

			GameSetup.NewGame();
			LoadSaveUtilities.load(Slot);
			AssertMarked(gold);
			Assert.True(Globals.game_switches.is_free);
			Assert.Equal(3820, Globals.game_variables.game_version);
			// No achieves.bin was written, yet loading still leaves an achievements object.
			Assert.NotNull(Globals.game_achieves);
		}

		/// <summary>A backup packs the slots and restoring it brings them back.</summary>
		[Fact]
		public void Backup_is_packed_restored_and_cleared()
		{
			LoadSaveUtilities.save(Slot);
			var bytes = Saves.getBytes(Path.Combine(Slot, "savegame_mono.bin"));
			// -1 means no backup exists yet; each call takes the next id, so two calls give
			// backup_0 and then backup_1.
			Assert.Equal(-1, LoadSaveUtilities.get_last_backup_id());
			Assert.Equal("backup_0.zip", LoadSaveUtilities.backup_saves_extra());
			Assert.Equal("backup_1.zip", LoadSaveUtilities.backup_saves_extra());
			Assert.Equal(1, LoadSaveUtilities.get_last_backup_id());

			LoadSaveUtilities.clear_saves();
			Assert.False(Saves.FileExists(Path.Combine(Slot, "savegame_mono.bin")));
			LoadSaveUtilities.restore_backup_file("backup_0.zip");
			Assert.Equal(bytes, Saves.getBytes(Path.Combine(Slot, "savegame_mono.bin")));

			LoadSaveUtilities.delete_backups();
			Assert.Equal(-1, LoadSaveUtilities.get_last_backup_id());
			Assert.Equal(0, LoadSaveUtilities.get_backup_size());
		}

		/// <summary>Saving needs a map on the stack and no event running.</summary>
		[Fact]
		public void Saving_is_refused_without_a_map_or_while_an_event_runs()
		{
			Globals.clear_stack();
			Assert.False(Scene_File.can_save);
			Globals.scene_stack_push(new Scene_Map());
			try
			{
				Assert.True(Scene_File.can_save);
				// A one-command interpreter counts as a running event; the finally block clears it
				// so the map interpreter is idle for later tests.
				Globals.game_map.interpreter.setup(new[] { new EventCommand() });
				Assert.False(Scene_File.can_save);
			}
			finally
			{
				Globals.game_map.interpreter.clear();
				Globals.clear_stack();
			}
		}

		/// <summary>A missing or cut slot throws, which Scene_File shows.</summary>
		[Fact]
		public void Missing_or_truncated_slot_fails_to_load()
		{
			// No save exists yet, so the slot's file is missing.
			Assert.ThrowsAny<IOException>(() => LoadSaveUtilities.load(Slot));
			var blob = LoadSaveUtilities.save_single_blob();
			// Keeping half the bytes makes the reader run out of data partway through.
			Saves.writeToFile(Path.Combine(Slot, "savegame_mono.bin"), blob.Take(blob.Length / 2).ToArray());
			Assert.Throws<EndOfStreamException>(() => LoadSaveUtilities.load(Slot));
		}

		/// <summary>A header written before the episode field reads as episode 1, but not on the fast path.</summary>
		[Fact]
		public void Header_without_episode_reads_as_episode_one()
		{
			var ms = new MemoryStream();
			new SaveDataBase { names = new(), indxs = new(), lvls = new(), episode = 3 }.binary_write(new BinaryWriter(ms));
			// Dropping the last 4 bytes removes the episode Int32 written at the end: binary_read
			// then defaults to episode 1, while binary_read_fast throws.
			var cut = ms.ToArray().Take((int)ms.Length - 4).ToArray();
			var header = new SaveDataBase();
			header.binary_read(new BinaryReader(new MemoryStream(cut)));
			Assert.Equal(1, header.episode);
			Assert.Throws<EndOfStreamException>(() => new SaveDataBase().binary_read_fast(new BinaryReader(new MemoryStream(cut))));
		}

		/// <summary>Visiting slots 4, 2, 3, 1, 4 toggles developer mode, any other order does not.</summary>
		[Fact]
		public void Slot_sequence_toggles_developer_mode()
		{
			// The scene is built without running its constructor; updateCallDebugMode takes
			// 0-based indices, so 3, 1, 2, 0, 3 is slots 4, 2, 3, 1, 4.
			var scene = (Scene_File)RuntimeHelpers.GetUninitializedObject(typeof(Scene_File));
			bool before = Constants.developer_mode_enabled;
			Window.suppress_scene_handling = true;
			try
			{
				foreach (var i in new[] { 3, 1, 2, 0 }) scene.updateCallDebugMode(i);
				// Four steps of the sequence alone do not toggle the mode.
				Assert.Equal(before, Constants.developer_mode_enabled);
				scene.updateCallDebugMode(3);
				Assert.Equal(!before, Constants.developer_mode_enabled);
				scene.updateCallDebugMode(1);
				// A following step does not toggle the mode again.
				Assert.Equal(!before, Constants.developer_mode_enabled);
			}
			finally
			{
				Window.suppress_scene_handling = false;
				// The mode is put back even if an assert failed, so later tests see the value they
				// started with.
				Constants.developer_mode_enabled = before;
			}
		}
	}
}
