using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RPG;
using Xunit;
using static RPG.FileTools;

namespace ProjectOne.Tests
{
	/// <summary>
	/// Title, pause and settings screens: options kept in the save, the language choice
	/// and its texts, key rebinding stored in the preferences, and the rules of the preferences
	/// file they rest on. Every test leaves English, the default bindings and no slots behind.
	/// </summary>
	[Collection("Globals")]
	public class SettingsJobsTests
	{
		const string OptionsFile = "Options.rvdata";

		public SettingsJobsTests()
		{
			GameSetup.LoadDatabase();
		}

		static void Restore()
		{
			Preferences.instance.setToDefault();
			Preferences.instance.favored_language = 1;
			Preferences.Save();
			Command.Setup();
			Vocab.lang = Preferences.active_language_string;
			Vocab.Load(true);
			Globals.LoadFont();
		}

		/// <summary>Options changes apply at once and come back with the saved game.</summary>
		[Fact]
		public void Option_changed_is_applied_and_found_again_after_save_and_load()
		{
			GameSetup.NewGame();
			if (Globals.ServiceProvider == null) Globals.ServiceProvider = new Fake_ServiceProvider(null);
			var o = Globals.game_options;
			o.Difficulty = 1;
			o.fontName = Game_Options.fontNames[0];
			o.bgm_volume = 70;
			o.se_volume = 40;
			o.apply();
			Assert.Equal(0.7f, Globals.Sound.music_volume, 3);
			Assert.Equal(0.4f, SoundEffect.MasterVolume, 3);
			Assert.Same(Cache.Font(Game_Options.fontNames[0] + Vocab.Font_Suffix), Globals.Fonts[0]);
			try
			{
				LoadSaveUtilities.save("Save01//");
				Globals.game_options = new Game_Options();
				LoadSaveUtilities.load("Save01//");
				Assert.Equal((1, Game_Options.fontNames[0], 70, 40), (Globals.game_options.Difficulty, Globals.game_options.fontName, Globals.game_options.bgm_volume, Globals.game_options.se_volume));
			}
			finally
			{
				LoadSaveUtilities.clear_saves();
				Globals.game_options = new Game_Options();
				Globals.game_options.apply();
			}
		}

		/// <summary>To Title (Scene_End's, as the pause menu's) clears the stack and leaves only the title.</summary>
		[Fact]
		public void To_title_clears_the_stack_into_the_title()
		{
			GameSetup.NewGame();
			Globals.clear_stack();
			Globals.scene_stack_push(new Scene_Options(true));
			Globals.scene_stack_push(new Scene_End());
			Globals.scene.command_to_title();
			Assert.IsType<Scene_Title>(Globals.scene);
			Assert.Null(Globals.data_map);
			Globals.scene_stack_pop_last();
			Assert.Null(Globals.scene);
		}

		/// <summary>
		/// The choice is written to Options.rvdata at once (a killed game keeps it), and the
		/// language switch reloads the texts and the font; every language ships its texts, font and flag.
		/// </summary>
		[Fact]
		public void Language_choice_is_saved_at_once_and_reloads_the_texts()
		{
			try
			{
				Preferences.instance.favored_language = 2;
				Preferences.Save();
				Preferences.Load();
				Assert.Equal("ita", Preferences.active_language_string);
				Vocab.lang = Preferences.active_language_string;
				Globals.LoadFont();
				Vocab.Load(true);
				Assert.Equal("Nuova partita", Vocab.new_game);
				Assert.Equal("ITA", Vocab.language_abbrev);
				for (int i = 0; i < Preferences.all_languages.Length; i++)
				{
					Vocab.lang = Preferences.all_languages[i];
					Vocab.isLoaded = false;
					Vocab.Load(true);
					Assert.True(Vocab.isLoaded, Vocab.lang);
					Assert.NotNull(Cache.Font(Game_Options.fontNames[4] + Vocab.Font_Suffix));
					Assert.NotEqual("", Cache.System("Flags/" + Preferences.all_locales[i]).Name);
				}
			}
			finally
			{
				Restore();
			}
			Assert.Equal("New Game", Vocab.new_game);
		}

		/// <summary>A key bound in Extra is stored in the preferences and used by Command; defaults restore it.</summary>
		[Fact]
		public void Rebinding_is_stored_in_preferences_and_used_by_Command()
		{
			try
			{
				var keys = new Dictionary<string, Keys>(Preferences.instance.KKeys) { ["UP"] = Keys.W };
				var buttons = new Dictionary<string, Buttons>(Preferences.instance.Btns) { ["ACCEPT"] = Buttons.Y };
				Preferences.instance.new_key_controls = keys;
				Preferences.instance.new_btn_controls = buttons;
				Preferences.Save();
				Preferences.Load();
				Command.Setup();
				Assert.Contains(Keys.W, Command.UP.keys);
				Assert.DoesNotContain(Keys.Up, Command.UP.keys);
				Assert.Contains(Buttons.Y, Command.ACCEPT.buttons);

				Preferences.instance.restore_key_controls();
				Preferences.instance.restore_btn_controls();
				Preferences.Save();
				Preferences.Load();
				Command.Setup();
				Assert.Contains(Keys.Up, Command.UP.keys);
				Assert.Contains(Buttons.A, Command.ACCEPT.buttons);
			}
			finally
			{
				Restore();
			}
		}

		/// <summary>
		/// An unreadable file resets the preferences (so the language screen shows again); a file
		/// of an older, shorter layout keeps what it has and gets a user id.
		/// </summary>
		[Fact]
		public void Preferences_file_unreadable_resets_and_older_layout_loads()
		{
			try
			{
				Saves.DeleteFile(OptionsFile);
				using (var s = Saves.CreateFile(OptionsFile)) s.Write(new byte[] { 1, 1 }, 0, 2);
				Assert.False(Preferences.Load());
				Assert.Equal(0, Preferences.instance.favored_language);
				Assert.Equal(Keys.Up, Preferences.instance.KKeys["UP"]);

				Preferences.instance.favored_language = 4;
				var full = new MemoryStream();
				using (var bw = new BinaryWriter(full)) Preferences.instance.binary_write(bw);
				// The older layout ends after the bindings: 6 header fields (12 bytes of bools and
				// ints) and one Int32 per key and button.
				int length = 2 + 4 + 4 + 2 + 4 * (AccountPreferences.DefaultKKeys.Count + AccountPreferences.DefaultBtns.Count);
				Saves.DeleteFile(OptionsFile);
				using (var s = Saves.CreateFile(OptionsFile)) s.Write(full.ToArray(), 0, length);
				Assert.True(Preferences.Load());
				Assert.Equal("spa", Preferences.active_language_string);
				Assert.False(string.IsNullOrEmpty(Preferences.instance._user_id));
			}
			finally
			{
				Restore();
			}
		}

		/// <summary>Extra → Performance: the low-memory choice is kept for the next start.</summary>
		[Fact]
		public void Low_memory_choice_is_kept_for_the_next_start()
		{
			try
			{
				var scene = new Scene_Extra();
				scene.create_performance_settings_window();
				Globals.Input.deserialize(new InputHelper.Recorded_Input { pressedKeys = new[] { Keys.Z } });
				Globals.Input.Update();
				scene.Update();
				Constants.IsLowMemory = false;
				Constants.Load();
				Assert.True(Constants.IsLowMemory);
			}
			finally
			{
				Constants.IsLowMemory = false;
				Constants.Save();
			}
		}

		/// <summary>F1 and the touch help icon show the shipped help picture of the input in use.</summary>
		[Fact]
		public void Help_shows_the_picture_of_the_input_in_use()
		{
			GameSetup.NewGame();
			Globals.clear_stack();
			Globals.scene_stack_push(new Scene_Map());
			foreach (var (input, picture_name) in new[] { (InputMode.Keyboard, "Help_Keyboard_ENG_0"), (InputMode.Touch, "Help_Touch_ENG_0") })
			{
				Globals.Input.favoriteInput = input;
				Globals.Input.showingHelp = true;
				Globals.SpriteBatchBegin("SettingsJobsTests", DrawContext.Menu);
				Globals.Input.Draw();
				Globals.SpriteBatch.End();
				var picture = (Texture2D)typeof(InputHelper).GetField("HelpScreen", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Globals.Input);
				Assert.Equal(picture_name, picture.Name);
			}
			Globals.Input.showingHelp = false;
			Globals.clear_stack();
		}

		/// <summary>Extra → Touch cycles the scale and opacity; the setters keep them in 5..15 and 3..10.</summary>
		[Fact]
		public void Touch_settings_cycle_within_their_limits()
		{
			try
			{
				Preferences.inputScaleX = 15;
				Preferences.inputScaleX = Preferences.inputScaleX % 15 + 1;
				Assert.Equal(5, Preferences.inputScaleX);
				Preferences.touchOpacityX = 10;
				Preferences.touchOpacityX = Preferences.touchOpacityX % 10 + 1;
				Assert.Equal((3, (byte)76), (Preferences.touchOpacityX, Preferences.instance.touchOpacity));
			}
			finally
			{
				Preferences.inputScaleX = 10;
				Preferences.touchOpacityX = 10;
			}
		}
	}
}
