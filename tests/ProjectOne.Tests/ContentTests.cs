/*
 * Checks that the shipped content loads through the game's MyContentManager and matches what the
 * game code indexes into: database arrays, the four shipped maps and their event commands, the
 * text dictionaries, and the picture and font files. Every loader goes through one static manager.
 * Array adds a non-empty, no-null check before any test indexes into the data. Each test fails
 * with the offending name or file as its message, so a failure points to the content entry at
 * fault.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using Microsoft.Xna.Framework;
using RPG;
using Xunit;

namespace ProjectOne.Tests
{
	/// <summary>
	/// The shipped content (002_ProjectOne/Content, copied to the test output) loads through the
	/// game's own loader (MyContentManager -> XnaExtensions, called as Cache.Map and
	/// Cache.LoadDictionary call it) and holds what the jobs need: a complete database, maps whose
	/// events reach every job, and the dictionaries, fonts and pictures the code asks for.
	/// </summary>
	[Collection("Globals")]
	public class ContentTests
	{
		/// <summary>
		/// Shared by every helper and test in the class. It gets a fresh service container of its
		/// own, not a running game's services.
		/// </summary>
		static readonly MyContentManager content = new MyContentManager(new GameServiceContainer(), "Content", false);

		/// <summary>
		/// Fails with the file name as the message if the array is empty or any slot is null, so
		/// later lookups such as actors[id - 1] never meet a null.
		/// </summary>
		static T[] Array<T>(string name) where T : IBinarizable, new()
		{
			T[] data = content.Load_BinaryA<T>("Data", name);
			Assert.True(data.Length > 0, name);
			Assert.DoesNotContain(data, x => x == null);
			return data;
		}

		/// <summary>
		/// As Cache.Map reads a map, without touching Cache's shared state.
		/// </summary>
		static Map LoadMap(int id)
		{
			// The folder is the id divided by 100 and the file is the id padded to three digits:
			// map 445 reads "4/Map445", map 1 reads "0/Map001". DigestParameters runs before the
			// events are inspected, as in Cache.Map.
			Map map = content.Load_Binary<Map>("Maps", string.Format("{0}/Map{1:000}", id / 100, id));
			map.DigestParameters();
			return map;
		}

		static LocalDictionary Dictionary(string name)
		{
			return content.Load_Binary<LocalDictionary>("Data", name);
		}

		[Fact]
		public void Database_is_complete_and_consistent()
		{
			var system = content.Load_Binary<RPG.System>("Data", "System");
			var passages = content.Load_BinaryA<ShortTable>("Data", "Passages");
			var actors = Array<RPG.Actor>("Actors");
			var classes = Array<RPG.Class>("Classes");
			var skills = Array<Skill>("Skills");
			var items = Array<Item>("Items");
			var weapons = Array<Weapon>("Weapons");
			var armors = Array<Armor>("Armors");
			var enemies = Array<Enemy>("Enemies");
			var troops = Array<Troop>("Troops");
			var states = Array<State>("States");
			var animations = Array<Animation>("Animations");
			var commons = Array<CommonEvent>("CommonEvents");
			var areas = Array<Area>("Areas");
			var infos = content.Load_BinaryA<MapInfo>("Data", "MapInfos");

			Assert.NotNull(system.title_bgm);
			Assert.NotNull(system.gameover_me);
			// Both bounds are exclusive, so the start map id must be between 1 and 75.
			Assert.True(system.start_map_id > 0 && system.start_map_id < 76);
			Assert.Equal(3, passages.Length);
			Assert.All(passages, p => Assert.Equal(8192, p.data.Length));
			// Loading a save rebuilds actors 1-4.
			Assert.True(actors.Length >= 4);
			// Database ids are 1-based. Party member 3 must sit at actors[2], and an id past the
			// array's end fails by throwing.
			Assert.All(system.party_members, id => Assert.Equal(id, actors[id - 1].id));
			foreach (var a in actors)
			{
				// Class ids must name an existing class. Weapon and armour ids also let 0 through.
				Assert.InRange(a.class_id, 1, classes.Length);
				Assert.InRange(a.weapon_id, 0, weapons.Length);
				Assert.InRange(a.armor3_id, 0, armors.Length);
			}
			foreach (var c in classes)
				Assert.All(c.learnings, l => Assert.InRange(l.skill_id, 1, skills.Length));
			// Skills must be stored in id order without gaps, so skill n is at index n - 1.
			for (int i = 0; i < skills.Length; i++)
				Assert.Equal(i + 1, skills[i].id);
			Assert.All(skills, s => Assert.InRange(s.animation_id, 0, animations.Length));
			// Only items with a positive common event id are checked.
			Assert.All(items.Where(i => i.common_event_id > 0), i => Assert.InRange(i.common_event_id, 1, commons.Length));
			// Spriteset_Battle cuts two characters off enemy names.
			Assert.True(enemies.Length >= 2);
			Assert.All(enemies, e => Assert.True(e.name.Trim().Length >= 2, e.name));
			Assert.All(troops, t => Assert.All(t.members, m => Assert.InRange(m.enemy_id, 1, enemies.Length)));
			Assert.Equal("KO", states[0].name);
			// The battle sequences name animations by fixed ids up to 309.
			Assert.True(animations.Length >= 309);
			// Every common event list must end with a code 0 command, like the map pages checked
			// below.
			Assert.All(commons, c => Assert.Equal(0, c.list.Last().code));
			// The part before the first underscore must be an integer, for example "12_forest"
			// gives 12. A name with no underscore must parse whole.
			Assert.All(areas, a => Assert.True(int.TryParse(a.name.Split('_')[0], out _), a.name));
			Assert.True(infos.Length > 445);
		}

		[Fact]
		public void Maps_reach_every_job()
		{
			var codes = new HashSet<int>();
			var scripts = new List<string>();
			int troops = content.Load_BinaryA<Troop>("Data", "Troops").Length;
			var skillNames = content.Load_BinaryA<Skill>("Data", "Skills").Select(s => s.name).ToList();
			var system = content.Load_Binary<RPG.System>("Data", "System");
			var shipped = new[] { 1, 428, 444, 445 };
			Assert.Contains(system.start_map_id, shipped);
			foreach (int id in shipped)
			{
				Map map = LoadMap(id);
				// Three layers of width × height tiles, so a 20 × 15 map holds 900 values.
				Assert.Equal(map.width * map.height * 3, map.data.data.Length);
				foreach (var e in map.events.Values)
					foreach (var page in e.pages)
					{
						Assert.Equal(0, page.list.Last().code);
						Assert.Equal(0, page.list.Last().indent);
						foreach (var c in page.list)
						{
							codes.Add(c.code);
							// Command 201 is a transfer, and parameters[1] must be one of the
							// shipped maps. For command 301 it must be a valid 1-based troop id.
							if (c.code == 201)
								Assert.Contains((int)c.parameters[1], shipped);
							if (c.code == 301)
								Assert.InRange((int)c.parameters[1], 1, troops);
							// Only the first script line (code 355) is collected. Continuation
							// lines are not.
							if (c.code == 355)
								scripts.Add((string)c.parameters[0]);
						}
					}
			}
			// message, choice, conditions, switches, variables, self switch, gold, items, common
			// event, transfer, tone, flash, shake, wait, pictures, weather, SE, battle (+ branches),
			// shop (+ goods), save, script
			foreach (int code in new[] { 101, 401, 102, 402, 404, 111, 411, 412, 121, 122, 123, 125, 126, 117, 132, 201, 223, 224, 225, 230, 231, 232, 235, 236, 250, 301, 601, 602, 603, 604, 302, 605, 352, 355 })
				Assert.Contains(code, codes);
			// There must be exactly one shop script. Splitting on both brackets leaves the
			// bracketed names at odd indices: "x[Fire]y[Ice]" splits into "x", "Fire", "y", "Ice",
			// "", so Fire and Ice are checked.
			string shop = Assert.Single(scripts, s => s.StartsWith("#XNA SkillShop Processing"));
			foreach (string name in shop.Split('[', ']').Where((_, i) => i % 2 == 1))
				Assert.Contains(name, skillNames);
			// The overworld takes its encounters from the areas marked in map 445 (layer 2, 768 + area index).
			Map world = LoadMap(444), marks = LoadMap(445);
			var areas = content.Load_BinaryA<Area>("Data", "Areas");
			Assert.True(world.width == marks.width && world.height == marks.height);
			// Skips the first two layers. Each third-layer value minus 768 must index an area, so
			// 770 means area 2.
			Assert.All(marks.data.data.Skip(2 * marks.width * marks.height), v => Assert.InRange(v - 768, 0, areas.Length - 1));
		}

		[Fact]
		public void Dictionaries_hold_the_keys_the_game_reads()
		{
			LocalDictionary vocab = Dictionary("Vocab_eng");
			foreach (string key in new[] { "Scopes", "elements", "occasions", "stateRestrictions", "elementRanks", "stateRanks", "VictoryItems", "VictoryExperience", "VictoryLevel", "VictoryQuests", "inventory_categories", "stat_names_single", "stat_names_team", "new_game", "continue_", "extra", "ShopBuy", "ShopSell" })
				Assert.True(vocab.ContainsKey(key), key);
			foreach (string tag in new[] { "undead", "wolf", "orckin", "chicken", "spellcaster", "lizard", "robot", "goldemon", "spaghetti", "dragon" })
				Assert.NotEmpty(vocab["tagdic_" + tag]);
			Assert.True(vocab["options_names"].Length >= 11 && vocab["options_helps"].Length >= 11);
			Assert.True(vocab["occasions"].Length >= 4);
			Assert.True(vocab["stat_names_single"].Length >= 22 && vocab["stat_names_team"].Length >= 36);
			Assert.True(vocab["VictoryLevel"].Length >= 4);

			var sidequests = Dictionary("Sidequests_eng");
			// Each sidequest entry's second string is its goal text.
			Assert.Contains(sidequests.Values, v => v[1].StartsWith("kill "));
			Assert.Contains(sidequests.Values, v => v[1].StartsWith("collect "));
			Assert.All(Dictionary("HelpPages_eng").Values, v => Assert.NotEmpty(v));
			Assert.NotEmpty(Dictionary("Credits_eng")["CREDITS"]);
			Assert.Equal("Herb", Dictionary("Item_Dictionary_eng")["IT_HERB"][0]);
			Assert.NotEmpty(Dictionary("Event_Dictionary_eng")["EV_WELCOME"]);
			Assert.NotNull(Dictionary("QuestLog_eng"));
		}

		[Fact]
		public void Fonts_and_pictures_are_shipped()
		{
			// Files are only checked for existence under the test output folder, not loaded.
			string root = Path.Combine(AppContext.BaseDirectory, "Content");
			var files = new List<string> { "Graphics/eve.png", "Graphics/System/Window.png", "Graphics/System/IconSet.png", "Graphics/System/TileA5.png", "Graphics/Font/DejaVuSans_rus.xnb" };
			files.AddRange(new[] { "Number_minus", "Number_plus", "MP_Number_minus", "MP_Number_plus", "GoldNumber", "Number_minus_critical", "Number_plus_critical", "MP_Number_minus_critical", "MP_Number_plus_critical" }.Select(n => "Graphics/Font/" + n + ".xnb"));
			foreach (var actor in content.Load_BinaryA<RPG.Actor>("Data", "Actors"))
				files.AddRange(new[] { "Graphics/Characters/" + actor.character_name + ".png", "Graphics/Faces/" + actor.face_name + ".png", "Graphics/Battlers/" + actor.character_name + ".png" });
			foreach (var enemy in content.Load_BinaryA<Enemy>("Data", "Enemies"))
				files.Add("Graphics/Battlers/" + enemy.battler_name + ".png");
			foreach (string file in files)
				Assert.True(File.Exists(Path.Combine(root, file)), file);
		}
	}
}
