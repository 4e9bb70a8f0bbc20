using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RPG;
using Xunit;

namespace ProjectOne.Tests
{
	/// <summary>
	/// The map: walking on the start village, event triggers and page conditions, and
	/// the interpreter's branches, stepped frame by frame as Scene_Map steps them.
	/// </summary>
	[Collection("Globals")]
	public class MapJobsTests
	{
		public MapJobsTests()
		{
			GameSetup.NewGame();
		}

		/// <summary>Frames of Scene_Map.update with the given keys held.</summary>
		static void Frames(int count, params Keys[] held)
		{
			for (int frame = 0; frame < count; frame++)
			{
				Globals.Input.deserialize(new InputHelper.Recorded_Input { pressedKeys = held });
				Globals.Input.Update();
				Globals.game_map.interpreter.update();
				Globals.game_map.update();
				Globals.game_player.update();
			}
		}

		static EventCommand Command(int code, int indent, params object[] parameters)
		{
			return new EventCommand { code = code, indent = indent, parameters = parameters };
		}

		static void Run(params EventCommand[] list)
		{
			var interpreter = new Game_Interpreter(0, false);
			interpreter.setup(list.Append(Command(0, 0)).ToArray(), 0, 0);
			for (int frame = 0; frame < 100 && interpreter.running(); frame++)
				interpreter.update();
		}

		/// <summary>
		/// The arrows run the leader a tile per 8 frames (16, walking, with RUN held), walls
		/// stop him, followers trail, and the east gate (player touch) reserves the transfer to
		/// the overworld; a transfer sets position and facing.
		/// </summary>
		[Fact]
		public void Player_walks_dashes_is_stopped_by_walls_and_the_gate_transfers()
		{
			var player = Globals.game_player;
			Globals.game_map.events[1].erase();
			Frames(8, Keys.Right);
			Frames(1);
			Assert.Equal(10, player.x);
			Frames(16, Keys.Right, Keys.A);
			Frames(1);
			Assert.Equal(11, player.x);
			Frames(16);
			Assert.Equal(new[] { 10, 9, 9 }, Globals.game_party.followers.Take(3).Select(f => f.x));

			player.moveto(1, 5);
			Frames(20, Keys.Left);
			Assert.Equal(1, player.x);
			Assert.Equal(4, player.direction);

			player.moveto(17, 7);
			Frames(20, Keys.Right);
			Frames(5);
			Assert.True(player.transfer);
			Assert.Equal(444, player.new_map_id);

			player.reserve_transfer(1, 5, 5, 8);
			player.perform_transfer();
			Assert.Equal((5, 5, 8), (player.x, player.y, player.direction));
			Assert.All(Globals.game_party.followers.Where(f => f != null), f => Assert.Equal(8, f.direction));
		}

		/// <summary>
		/// The intro runs by itself (autorun), the guide starts on ACCEPT when faced, and
		/// the later pages win only while their conditions hold.
		/// </summary>
		[Fact]
		public void Triggers_start_events_and_pages_follow_their_conditions()
		{
			var intro = Globals.game_map.events[1];
			Frames(2);
			Assert.True(Globals.game_map.interpreter.running());
			Globals.game_message.fireMainProc();
			Globals.game_message.Clear();
			Frames(3);
			Assert.Same(intro.eve.pages[1].list, intro.list);

			Globals.game_player.moveto(4, 4);
			Globals.game_player.set_direction(8);
			Frames(2, Keys.Z);
			Assert.Contains("Shall I tell you about it?", Globals.game_message.texts);
			Globals.game_message.Clear();

			var ev = Globals.game_map.events[9];
			var page = ev.eve.pages[1];
			Globals.game_switches[1] = false;
			Assert.False(ev.conditions_met(page));
			Globals.game_switches[1] = true;
			Assert.True(ev.conditions_met(page));
			page.condition.variable_valid = true;
			page.condition.variable_id = 5;
			page.condition.variable_value = 3;
			Globals.game_variables[5] = 2;
			Assert.False(ev.conditions_met(page));
			Globals.game_variables[5] = 3;
			Assert.True(ev.conditions_met(page));
			page.condition.item_valid = true;
			page.condition.item_id = 3;
			Assert.False(ev.conditions_met(page));
			Globals.game_party.gain_item(Globals.data_items[2], 1);
			page.condition.actor_valid = true;
			page.condition.actor_id = Globals.game_party.actors[0];
			Assert.True(ev.conditions_met(page));
			page.condition.actor_id = 99;
			Assert.False(ev.conditions_met(page));
			page.condition.variable_valid = page.condition.item_valid = page.condition.actor_valid = false;
		}

		/// <summary>
		/// Loops, labels and jumps, conditions on switches, variables, gold and items, and
		/// the party and system commands and a quest started by a script line act as their
		/// parameters say.
		/// </summary>
		[Fact]
		public void Interpreter_branches_loops_jumps_and_party_commands()
		{
			int gold = Globals.game_party.gold;
			Run(
				Command(112, 0),
				Command(122, 1, 4, 4, 1, 0, 1),                       // v4 += 1
				Command(111, 1, 1, 4, 0, 3, 1),                       // if v4 >= 3
				Command(113, 2),                                      //   break
				Command(0, 2),
				Command(412, 1),
				Command(0, 1),
				Command(413, 0),
				Command(119, 0, "end"),
				Command(121, 0, 7, 7, 0),                             // skipped by the jump
				Command(118, 0, "end"),
				Command(125, 0, 0, 0, 30),                            // gold + 30
				Command(111, 0, 7, 30 + gold, 0),                     // if gold >= start + 30
				Command(126, 1, 2, 0, 0, 2),                          //   two tonics
				Command(0, 1),
				Command(411, 0),
				Command(121, 1, 8, 8, 0),
				Command(0, 1),
				Command(412, 0),
				Command(129, 0, 2, 1, 0),                              // actor 2 leaves
				Command(134, 0, 0),
				Command(136, 0, 0),
				Command(355, 0, "#XNA log_start_quest(lost_key,1,Find the key)"));
			Assert.Equal(3, Globals.game_variables[4]);
			Assert.False(Globals.game_switches[7]);
			Assert.False(Globals.game_switches[8]);
			Assert.Equal(gold + 30, Globals.game_party.gold);
			Assert.Equal(2, Globals.game_party.item_number(Globals.data_items[1]));
			Assert.DoesNotContain(2, Globals.game_party.actors);
			Assert.True(Globals.game_system.save_disabled);
			Assert.True(Globals.game_system.encounter_disabled);
			Assert.Equal("Find the key", Globals.game_party.quest_logs.Single().steps.Single().description);
		}

		/// <summary>
		/// After the text of a 101 + 103 message, UP/DOWN and numpad digits set the number
		/// shown in the window and ACCEPT stores it in the variable and lets the event go on.
		/// </summary>
		[Fact]
		public void Number_input_fills_its_variable_from_the_keys()
		{
			Window.suppress_scene_handling = true;
			var window = new Window_Message();
			Window.suppress_scene_handling = false;
			var interpreter = new Game_Interpreter(0, false);
			interpreter.setup(new[] { Command(101, 0, "", 0, 0, 2), Command(401, 0, "How many?"), Command(103, 0, 3, 2), Command(0, 0) }, 0, 0);
			interpreter.update();
			foreach (var key in new[] { Keys.None, Keys.Up, Keys.Up, Keys.NumPad4, Keys.Z })
				for (int frame = 0; frame < 40; frame++)
				{
					Globals.Input.deserialize(new InputHelper.Recorded_Input { pressedKeys = frame == 0 ? new[] { key } : new Keys[0] });
					Globals.Input.Update();
					window.Update();
					interpreter.update();
				}
			Assert.Equal(24, Globals.game_variables[3]);
			Assert.False(interpreter.running());
			Assert.Equal(0, Globals.game_message.num_input_variable_id);
		}

		/// <summary>
		/// Back from the background the render targets are rebuilt and the scenes reset: the map
		/// draws its tiles again (drawn here as the save picture is).
		/// </summary>
		[Fact]
		public void Map_tiles_are_drawn_again_after_the_render_targets_are_rebuilt()
		{
			Globals.clear_stack();
			Globals.Graphics.fadingOut = false;
			var scene = new Scene_Map();
			Globals.scene_stack_push(scene);
			var target = new RenderTarget2D(Globals.Device, Globals.renderSize.X, Globals.renderSize.Y);
			int Lit()
			{
				typeof(Scene_Map).GetMethod("saveScreenTo", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(scene, new object[] { target });
				var pixels = new Color[target.Width * target.Height];
				target.GetData(pixels);
				return pixels.Count(c => c != Color.Black);
			}
			int before = Lit();
			Assert.True(before > 0);
			Globals.reset_resize();
			Assert.Equal(before, Lit());
			Globals.clear_stack();
		}
	}
}
