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
	/// Map effects: the overworld minimap, lighting from the autolight script lines,
	/// weather, pictures and the screen's tone, flash and shake, set by the interpreter as the
	/// shipped events set them and read by the map spriteset's sprites.
	/// </summary>
	[Collection("Globals")]
	public class EffectsJobsTests
	{
		public EffectsJobsTests()
		{
			GameSetup.NewGame();
			Constants.Lighting = true;
			// A screen fade-out holds the light map back; one left by another test is over.
			Globals.Graphics.fadingOut = false;
		}

		static EventCommand Command(int code, params object[] parameters)
		{
			return new EventCommand { code = code, parameters = parameters };
		}

		/// <summary>Runs the commands on the map's screen, waits included.</summary>
		static void Run(params EventCommand[] list)
		{
			var interpreter = new Game_Interpreter(0, false);
			interpreter.setup(list.Append(Command(0)).ToArray(), 0, 0);
			for (int frame = 0; frame < 200 && interpreter.running(); frame++)
				interpreter.update();
			Assert.False(interpreter.running());
		}

		static void Script(params string[] lines)
		{
			Run(lines.Select((line, i) => Command(i == 0 ? 355 : 655, line)).ToArray());
		}

		static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		static void Frames(Game_Screen screen, int count)
		{
			for (int i = 0; i < count; i++)
				screen.update();
		}

		static void Draw(Spriteset_Map spriteset)
		{
			spriteset.pre_draw();
			Globals.SpriteBatchBegin("EffectsJobsTests", DrawContext.Map, SpriteSortMode.FrontToBack);
			spriteset.draw(null);
			Globals.SpriteBatch.End();
		}

		/// <summary>
		/// On the overworld, events named "MAP" + a visited map id become minimap pins, and
		/// SPACE slides the minimap down over 10 frames and up again.
		/// </summary>
		[Fact]
		public void Overworld_minimap_pins_visited_areas_and_slides_with_space()
		{
			Globals.game_party.unlocks.areas[1] = true;
			Globals.game_map.setup(444);
			Globals.game_player.moveto(3, 4);
			var spriteset = new Spriteset_Map();
			var minimap = spriteset.tilemap.minimap;
			Assert.Equal(new Vector2(2, 4), Assert.Single(minimap.minimapPins));

			foreach (var keys in new[] { new[] { Keys.Space }, new Keys[0] })
			{
				Globals.Input.deserialize(new InputHelper.Recorded_Input { pressedKeys = keys });
				Globals.Input.Update();
				spriteset.update();
			}
			for (int i = 0; i < 9; i++)
				spriteset.update();
			Assert.Equal(1f, Field<float>(minimap, "minimapOpennes"));
			Draw(spriteset);
			Globals.Input.deserialize(new InputHelper.Recorded_Input { pressedKeys = new[] { Keys.Space } });
			Globals.Input.Update();
			spriteset.update();
			Assert.True(Field<float>(minimap, "minimapOpennes") < 1f);
			spriteset.Dispose();

			// Off the overworld there is no minimap.
			Globals.game_map.setup(1);
			spriteset = new Spriteset_Map();
			Assert.Null(spriteset.tilemap.minimap);
			spriteset.Dispose();
		}

		/// <summary>
		/// The lamp's script lines darken the map (colours, then ON once Scene_Map refreshes
		/// the settings); the spriteset then builds a light map from the "SOURCE" event with the
		/// "OBSTACLE" event's edges as walls. OFF and the Extra → Lighting setting turn it off.
		/// </summary>
		[Fact]
		public void Autolight_script_lights_the_lamp_and_the_obstacle_casts_shadows()
		{
			var settings = Globals.AutolightSettings;
			Script("#XNA Autolight DCOLOR 20 20 60 220", "#XNA Autolight LCOLOR 255 230 170 255", "#XNA Autolight ON");
			Assert.False(settings.enabled);
			settings.Refresh();
			Assert.True(settings.enabled);
			Assert.Equal(new Color(20, 20, 60, 220), settings.darknessColor);
			Assert.Equal(new Color(255, 230, 170, 255), settings.lightColor);

			var spriteset = new Spriteset_Map();
			spriteset.refresh_lightmaps();
			Assert.True(spriteset.tilemap.light_initialized);
			Assert.Contains(LightMapGenerator.obstacles, s => s.endA == new Vector2(14, 13) * 32 && s.endB == new Vector2(15, 13) * 32);
			Draw(spriteset);
			spriteset.Dispose();

			Script("#XNA Autolight OFF");
			settings.Refresh();
			Assert.False(settings.enabled);

			// With the Lighting setting off no light map is made.
			settings.enabled = true;
			Constants.Lighting = false;
			spriteset = new Spriteset_Map();
			spriteset.refresh_lightmaps();
			Assert.False(spriteset.tilemap.light_initialized);
			spriteset.Dispose();
			Constants.Lighting = true;
		}

		/// <summary>
		/// The autolight lines: ON matches by prefix, OFF and the modes only as whole lines; a
		/// pending enable wins over a pending disable; HEAT and the character light are stored.
		/// </summary>
		[Fact]
		public void Autolight_lines_set_modes_and_refresh_applies_pending_changes()
		{
			var settings = Globals.AutolightSettings;
			Script("#XNA Autolight OBSTACLES EVENTNAME", "#XNA AutolightCharacter ON", "#XNA SpecialEffect HEAT", "#XNA Autolight OFF please");
			Assert.Equal(ObstacleGenMode.EVENTNAME, settings.obstacles);
			Assert.True(settings.character);
			Assert.Equal(SpecialEffect.HEAT, settings.specialEffect);
			Assert.False(settings.waiting_to_disable);

			Script("#XNA Autolight MAIN ON now", "#XNA Autolight OBSTACLES OFF", "#XNA SpecialEffect NONE");
			Assert.True(settings.waiting_to_enable);
			Assert.Equal(ObstacleGenMode.OFF, settings.obstacles);
			Assert.Equal(SpecialEffect.NONE, settings.specialEffect);

			settings.waiting_to_disable = true;
			settings.Refresh();
			Assert.True(settings.enabled);
			settings.Refresh();
			Assert.False(settings.enabled);
		}

		/// <summary>
		/// Weather from command 236 is drawn by the map spriteset: rain that thickens over its
		/// duration to 24 drops at power 5, thins out again, and is gone once a fade to no weather
		/// has ended.
		/// </summary>
		[Fact]
		public void Weather_from_the_interpreter_is_drawn_by_the_map_spriteset()
		{
			var screen = Globals.game_map.screen;
			Run(Command(236, 1, 5, 30, false));
			Assert.Equal((1, 0.0), (screen.weather_type, screen.weather_max));
			Frames(screen, 30);
			var spriteset = new Spriteset_Map();
			var weather = Field<Spriteset_Weather>(spriteset, "weather");
			Assert.Equal((1, 24), (weather.type, weather.max));
			Assert.NotNull(weather.bitmap);
			for (int i = 0; i < 10; i++)
				spriteset.update();
			Draw(spriteset);

			Run(Command(236, 0, 0, 30, false));
			Frames(screen, 15);
			spriteset.update();
			Assert.Equal(1, weather.type);
			Assert.InRange(weather.max, 11, 12);
			Frames(screen, 14);
			spriteset.update();
			Assert.Equal(1, weather.type);
			Frames(screen, 1);
			spriteset.update();
			Assert.Equal((0, 0), (weather.type, weather.max));
			Assert.Null(weather.bitmap);
			spriteset.Dispose();
		}

		/// <summary>
		/// The painter's picture commands (show, move, rotate, tone, erase) change the
		/// screen's picture, and its sprite follows it.
		/// </summary>
		[Fact]
		public void Picture_commands_show_move_rotate_tone_and_erase_the_sprite()
		{
			var screen = Globals.game_map.screen;
			Run(Command(231, 1, "Sign", 1, 0, 272, 208, 100, 100, 255, 0),
				Command(232, 1, 1, 0, 272, 160, 150, 120, 200, 0, 40, false),
				Command(233, 1, 8),
				Command(234, 1, new MyTone(68, 0, -68, 0), 40, false));
			var picture = screen.pictures[1];
			Frames(screen, 40);
			Assert.Equal((272.0, 160.0, 150f, 120f, 200.0), (picture.x, picture.y, picture.zoom_x, picture.zoom_y, picture.opacity));
			Assert.Equal(160.0, picture.angle);
			Assert.Equal(new Color(new MyTone(68, 0, -68, 0).ToVector4()), picture.tone);

			var sprite = new Sprite_Picture(Rectangle.Empty, picture);
			Assert.True(sprite.visible);
			Assert.Equal((272, 160, 150f, 120f, 172), (sprite.x, sprite.y, sprite.zoom_x, sprite.zoom_y, sprite.z));
			Assert.InRange(sprite.angle, 159, 160);
			Assert.Equal(new Vector2(sprite.bitmap.Width / 2, sprite.bitmap.Height / 2), sprite.oPos);

			Run(Command(235, 1));
			sprite.update();
			Assert.False(sprite.visible);
		}

		/// <summary>
		/// Tone, flash and shake from the interpreter; the tone eases onto its target, the
		/// flash fades out, the shake swings within twice its power and ends centred. A tone set at
		/// once is a copy, so later easing leaves the command's tone alone.
		/// </summary>
		[Fact]
		public void Screen_tone_flash_and_shake_run_their_course()
		{
			var screen = Globals.game_map.screen;
			var dark = new MyTone(-68, -68, 0, 68);
			Run(Command(223, dark, 30, false), Command(224, new MyColor(255, 255, 255, 170), 20, false), Command(225, 5, 5, 20, false));
			Frames(screen, 15);
			Assert.InRange(screen.tone.red, -68, -1);
			Assert.InRange(screen.flash_color.alpha, 1f, 169f);
			float most = 0;
			for (int i = 0; i < 40; i++)
			{
				screen.update();
				most = System.Math.Max(most, System.Math.Abs(screen.shake));
			}
			Assert.Equal((-68, -68, 0, 68), (screen.tone.red, screen.tone.green, screen.tone.blue, screen.tone.gray));
			Assert.Equal(0f, screen.flash_color.alpha);
			Assert.InRange(most, 5f, 12.5f);
			Assert.Equal(0f, screen.shake);

			var now = new MyTone(10, 20, 30, 40);
			screen.start_tone_change(now, 0);
			screen.start_tone_change(new MyTone(0, 0, 0, 0), 2);
			Frames(screen, 2);
			Assert.Equal((0, 10, 20, 30, 40), (screen.tone.red, now.red, now.green, now.blue, now.gray));
		}
	}
}
