using System;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using RPG;
using Xunit;

namespace ProjectOne.Tests
{
	/// <summary>
	/// Tests that touch the game's static state (Globals, Cache, FileTools) run one at a time in
	/// this collection.
	/// </summary>
	[CollectionDefinition("Globals", DisableParallelization = true)]
	public class GlobalsCollection { }

	/// <summary>
	/// Brings the game to where its jobs start through its own start-up code: storage under a
	/// temporary external-storage folder, the content phases Game1 and Scene_Pre_Loading run, the
	/// texts, the database loaded by Scene_Loading, and a new game begun as the title's New Game
	/// does. Maps and sprites need a graphics device, which DesktopGL makes only with a window:
	/// the tests run under Xvfb (.ci/run), and the window is never shown.
	/// </summary>
	internal static class GameSetup
	{
		static Game game;

		internal static void LoadDatabase()
		{
			if (game != null) return;
			Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", Path.Combine(Path.GetTempPath(), "projectone-tests-" + Environment.ProcessId));
			FileTools.Init(Game1.gameFolderName);
			Preferences.Load();
			Vocab.lang = Preferences.active_language_string;
			// The game runs inside its activity, as the host starts it.
			Game.Activity = new Activity1();
			game = new Game();
			var manager = new GraphicsDeviceManager(game);
			((IGraphicsDeviceManager)manager).CreateDevice();
			var services = new GameServices
			{
				contentManager = new MyContentManager(game.Services, "Content", false),
				graphics = manager,
				GraphicsDevice = game.GraphicsDevice,
				spriteBatch = new MySpriteBatch(game.GraphicsDevice)
			};
			for (int phase = -1; phase <= 1; phase++)
				Globals.LoadContentSoft(phase, services);
			Vocab.Load(true);
			// The loading scene's constructor only builds its sprites; the loading is its own.
			var loading = (Scene_Loading)RuntimeHelpers.GetUninitializedObject(typeof(Scene_Loading));
			Scene_Loading.Content_Load_Data(ref Globals.data_system, "System");
			Scene_Loading.Content_Load_Data(ref Globals.data_system.passages, "Passages", false);
			loading.load_database_thread();
		}

		/// <summary>
		/// Finishes the slide-in, then presses each key for a frame and releases it for the 15
		/// frames after which a list's cursor moves again.
		/// </summary>
		internal static void Press(Scene_Base scene, params Keys[] keys)
		{
			while (scene.transitioning) scene.Update();
			foreach (var key in keys)
				for (int frame = 0; frame < 16; frame++)
				{
					Globals.Input.deserialize(new InputHelper.Recorded_Input { pressedKeys = frame == 0 ? new[] { key } : new Keys[0] });
					Globals.Input.Update();
					scene.Update();
				}
		}


		/// <summary>The title's New Game, without the difficulty scene it pushes next.</summary>
		internal static void NewGame()
		{
			LoadDatabase();
			Scene_Loading.create_game_objects();
			Globals.AutolightSettings = new Autolight_Settings(false, false, ObstacleGenMode.AUTO);
			Globals.game_party.setup_starting_members();
			Globals.game_map.setup(Globals.data_system.start_map_id);
			Globals.game_player.moveto(Globals.data_system.start_x, Globals.data_system.start_y);
			Globals.game_player.refresh();
		}
	}
}
