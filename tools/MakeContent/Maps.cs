using System;
using System.Collections.Generic;
using RPG;
using static MakeContent.Database;

namespace MakeContent
{
	/// <summary>
	/// The maps, at Maps/&lt;id/100&gt;/Map&lt;id:000&gt; (Cache.Map): the start village (1), the
	/// battle background (428, the default when no terrain matches), the overworld (444) and its
	/// encounter-area table (445, read at load as data_world_encounters).
	/// </summary>
	static class Maps
	{
		public static void Write()
		{
			Save(1, Village());
			Save(428, Room(20, 15, FloorTile, false));
			Save(444, Overworld());
			Save(445, WorldAreas());
		}

		static void Save(int id, Map map)
		{
			Program.Save(string.Format("Maps/{0}/Map{1:000}", id / 100, id), map);
		}

		/// <summary>
		/// A w x h map whose layer 0 is the given floor, ringed by walls when walled is set.
		/// </summary>
		static Map Room(int w, int h, int floor, bool walled)
		{
			var map = new Map(w, h);
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					map.data[x, y, 0] = (short)(walled && (x == 0 || y == 0 || x == w - 1 || y == h - 1) ? WallTile : floor);
			return map;
		}

		static Event.Page Page(string sheet, int index, int trigger, Script script, int priority = 1)
		{
			return new Event.Page
			{
				graphic = new Event.Page.Graphic { character_name = sheet, character_index = index },
				trigger = trigger, priority_type = priority, move_route = new MoveRoute(), list = script.End(),
			};
		}

		static void Add(Map map, int id, string name, int x, int y, params Event.Page[] pages)
		{
			map.events[id] = new Event { id = id, name = name, x = x, y = y, pages = pages };
		}

		static Map Village()
		{
			Map map = Room(20, 15, FloorTile, true);
			map.autoplay_bgm = true;
			map.bgm = new BGM { name = "Theme" };
			for (int x = 1; x < 19; x++)
				map.data[x, 7, 0] = PathTile;

			// 1. Autorun intro (once): the text is a key of Event_Dictionary_eng; it also sets the
			//    battle music, which the game takes only from event command 132.
			var done = Page("", 0, 0, new Script(), 0);
			done.condition.self_switch_valid = true;
			Add(map, 1, "Intro", 1, 1, Page("", 0, 3, new Script().Say("", 0, "EV_WELCOME").Add(132, new BGM { name = "Theme", pitch = 110 }).Add(123, "A", 0), 0), done);

			// 2. Guide: message with a face, a choice, switch/variable operations, a variable
			//    condition, the battle music setting and a call to common event 1.
			Add(map, 2, "Guide", 4, 3, Page("People", 0, 0, new Script()
				.Say("Heroes", 0, "Hello! This village is only a test.", "Shall I tell you about it?")
				.Choice(new[] { "Yes", "No" },
					yes => yes
						.Add(121, 1, 1, 0)
						.Add(122, 1, 1, 1, 0, 1)
						.Say("", 0, "The chest, the shop, the trainer and the", "crystal are up there. The guard below fights.", @"You asked \V[1] time(s).")
						.If(new object[] { 1, 1, 0, 2, 1 },
							then => then.Say("", 0, "Again? Have a rest then.").Add(117, 1),
							otherwise => otherwise.Say("", 0, "Ask me again for a rest."))
						.Add(132, new BGM { name = "Theme", pitch = 110 }),
					no => no.Say("", 0, "Maybe later."))));

			// 3. Chest: gold and an item, then self switch A shows the empty page.
			var open = Page("Objects", 0, 0, new Script().Say("", 0, "The chest is empty."));
			open.graphic.direction = 8;
			open.condition.self_switch_valid = true;
			Add(map, 3, "Chest", 7, 3, Page("Objects", 0, 0, new Script()
				.Add(250, new SE { name = "Chest" })
				.Add(125, 0, 0, 50)
				.Add(126, 1, 0, 0, 1)
				.Say("", 0, "IT_HERB x1")
				.Say("", 0, @"And 50 \G too!")
				.Add(123, "A", 0)), open);

			// 4. Merchant: a shop (302 + 605 goods: 0 item, 1 weapon, 2 armour).
			Add(map, 4, "Merchant", 10, 3, Page("People", 1, 0, new Script()
				.Say("People", 1, "Welcome! Have a look.")
				.Add(302, 0, 1, false).Add(605, 0, 2).Add(605, 0, 3).Add(605, 1, 1).Add(605, 1, 3)
				.Add(605, 2, 1).Add(605, 2, 2).Add(605, 2, 4)));

			// 5. Trainer: the skill shop script line.
			Add(map, 5, "Trainer", 13, 3, Page("People", 2, 0, new Script()
				.Say("People", 2, "I teach powers, for gold or tokens.")
				.Add(355, "#XNA SkillShop Processing [Fire] [Heal] [Bash] [Sleep]")));

			// 6. Save crystal: a choice, then the save screen (352).
			Add(map, 6, "Crystal", 16, 3, Page("Objects", 1, 0, new Script()
				.Say("", 0, "A save crystal glows.")
				.Choice(new[] { "Save", "Leave" }, save => save.Add(352), null)));

			// 7. Guard: an event battle with win (an item, a variable, an achievement), escape and lose
			//    branches.
			Add(map, 7, "Guard", 4, 10, Page("People", 3, 0, new Script()
				.Say("People", 3, "Want to practise on my slimes?")
				.Choice(new[] { "Fight", "No" },
					fight => fight.Battle(1,
						win => win.Say("People", 3, "Well fought! Take this bell.").Add(126, 4, 0, 0, 1).Add(122, 2, 2, 1, 0, 1)
							.Add(355, "#XNA achievement_unlock 1"),
						escape => escape.Say("People", 3, "Running away already?"),
						lose => lose.Add(314, 0).Say("People", 3, "Ouch. I patched you up.")),
					no => no.Say("People", 3, "Come back when you are ready."))));

			// 8. Painter: screen tone, weather, pictures (show, move, rotate, tone, erase), flash,
			//    shake and waits.
			Add(map, 8, "Painter", 8, 10, Page("People", 4, 0, new Script()
				.Say("People", 4, "Watch the sky!")
				.Add(223, new MyTone(-68, -68, 0, 68), 30, true)
				.Add(236, 1, 5, 30, false)
				.Add(231, 1, "Sign", 1, 0, 272, 208, 100, 100, 255, 0)
				.Add(232, 1, 1, 0, 272, 160, 150, 150, 200, 0, 40, false)
				.Add(233, 1, 8)
				.Add(234, 1, new MyTone(68, 0, -68, 0), 40, false)
				.Add(230, 60)
				.Add(224, new MyColor(255, 255, 255, 170), 20, true)
				.Add(225, 5, 5, 20, true)
				.Add(235, 1)
				.Add(236, 0, 0, 30, false)
				.Add(223, new MyTone(0, 0, 0, 0), 30, true)
				.Say("People", 4, "The sky clears again.")));

			// 9. Sign: its second page shows once switch 1 is on (the guide sets it).
			var read = Page("Objects", 2, 0, new Script().Say("", 0, "The sign says: the guide likes visitors."));
			read.condition.switch1_valid = true;
			read.condition.switch1_id = 1;
			Add(map, 9, "Sign", 12, 10, Page("Objects", 2, 0, new Script().Say("", 0, "The sign is blank.")), read);

			// 11. Statue: script lines that unlock achievement 3 and set achievement 10's steps
			//     from variable 1 (the guide's counter).
			Add(map, 11, "Statue", 16, 10, Page("Objects", 2, 0, new Script()
				.Say("", 0, "A statue of heroes in pants.")
				.Add(355, "#XNA achievement_unlock 3")
				.Add(355, "#XNA achievement_stepsvar 10 1")));

			// 13. Lamp: a light source (its name) and the lighting scripts that darken the map.
			Add(map, 13, "SOURCE COSINE 4", 16, 12, Page("Objects", 3, 0, new Script()
				.Say("", 0, "A lamp. Turn the daylight off?")
				.Choice(new[] { "Dark", "Light" },
					dark => dark.Add(355, "#XNA Autolight DCOLOR 20 20 60 220").Add(655, "#XNA Autolight LCOLOR 255 230 170 255")
						.Add(655, "#XNA Autolight ON"),
					light => light.Add(355, "#XNA Autolight OFF"))));
			// 14. Crate: an "OBSTACLE" event, a wall for the lamp's light to cast a shadow from.
			Add(map, 14, "OBSTACLE", 14, 13, Page("Objects", 2, 0, new Script()));

			// 10. East gate: stepping on it moves the party to the overworld.
			Add(map, 10, "Gate", 18, 7, Page("", 0, 1, new Script()
				.Add(250, new SE { name = "Door" })
				.Add(201, 0, 444, 3, 4, 6), 0));

			// 12. Riddler: a message with number input (103 into variable 3, two digits) and a
			//     branch on the number entered.
			Add(map, 12, "Riddler", 10, 12, Page("People", 5, 0, new Script()
				.Say("People", 5, "How many slimes live by the road?")
				.Add(103, 3, 2)
				.If(new object[] { 1, 3, 0, 7, 0 },
					right => right.Say("People", 5, "Seven, right!"),
					wrong => wrong.Say("People", 5, @"\V[3]? No, seven."))));
			return map;
		}

		/// <summary>
		/// The overworld: grass with a road, random encounters from the two areas of map 445, and
		/// the village gate at (2, 4).
		/// </summary>
		static Map Overworld()
		{
			Map map = Room(40, 30, GrassTile, false);
			map.autoplay_bgm = true;
			map.bgm = new BGM { name = "Theme", pitch = 90 };
			map.encounter_step = 20;
			for (int x = 0; x < 40; x++)
				map.data[x, 4, 0] = PathTile;
			// Named "MAP1": the minimap pins it once map 1 counts as visited.
			Add(map, 1, "MAP1", 2, 4, Page("Objects", 3, 1, new Script().Add(201, 0, 1, 17, 7, 4)));
			return map;
		}

		/// <summary>
		/// Layer 2 holds 768 + the index of the encounter area under each tile (Game_Player).
		/// </summary>
		static Map WorldAreas()
		{
			Map map = new Map(40, 30);
			for (int y = 0; y < 30; y++)
				for (int x = 0; x < 40; x++)
					map.data[x, y, 2] = (short)(768 + (x < 20 ? 0 : 1));
			return map;
		}
	}
}
