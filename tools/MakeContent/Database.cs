/*
 * Builds the game database in memory and writes each part to its Data/ path, System as a single
 * object and every other table as an array through Program.SaveArray. Write calls each Make method
 * once, and the file order has no dependency between them. The constants here are shared: the
 * element and state counts size every rank table, and the tile ids are both indexes into the
 * passage tables and the tile values Maps.cs paints into layer 0. Skills, items, weapons and
 * armours pass through Named so their loc_name matches their name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using RPG;

namespace MakeContent
{
	/// <summary>
	/// The database arrays Scene_Loading and Scene_Pre_Loading read from Data/. Ids are 1-based and
	/// slot i holds id i + 1; no slot is left empty (Troops, CommonEvents, Areas and Skills are
	/// iterated without null checks). MapInfos is indexed by map id.
	/// </summary>
	static class Database
	{
		/// <summary>
		/// Elements sizes the class and enemy element rank tables, States + 1 gives enemies a
		/// five-entry state rank table, and Animations sets the animation array length, enough for
		/// ids up to 309.
		/// </summary>
		public const int Elements = 10, States = 4, Animations = 320;
		/// <summary>
		/// These ids must stay below the 8192 entries of the passage table, which they index
		/// directly.
		/// </summary>
		public const int FloorTile = 1536, WallTile = 1537, GrassTile = 1538, PathTile = 1539;

		public static void Write()
		{
			Program.Save("Data/System", MakeSystem());
			// Each MakePassages call builds a separate table, so the three entries are distinct
			// objects with equal contents.
			Program.SaveArray("Data/Passages", new[] { MakePassages(), MakePassages(), MakePassages() });
			Program.SaveArray("Data/Actors", MakeActors());
			Program.SaveArray("Data/Classes", MakeClasses());
			Program.SaveArray("Data/Skills", MakeSkills());
			Program.SaveArray("Data/Items", MakeItems());
			Program.SaveArray("Data/Weapons", MakeWeapons());
			Program.SaveArray("Data/Armors", MakeArmors());
			Program.SaveArray("Data/Enemies", MakeEnemies());
			Program.SaveArray("Data/Troops", MakeTroops());
			Program.SaveArray("Data/States", MakeStates());
			Program.SaveArray("Data/Animations", MakeAnimations());
			Program.SaveArray("Data/CommonEvents", MakeCommonEvents());
			Program.SaveArray("Data/Areas", MakeAreas());
			Program.SaveArray("Data/MapInfos", MakeMapInfos());
		}

		static RPG.System MakeSystem()
		{
			return new RPG.System
			{
				version_id = 1,
				party_members = new[] { 1, 2, 3, 4 },
				start_map_id = 1,
				start_x = 9,
				start_y = 7,
				title_bgm = new BGM { name = "Theme" },
				battle_end_me = new ME { name = "Fanfare" },
				gameover_me = new ME { name = "Fanfare", pitch = 80 },
				// The airship waits on the overworld road (it lands on any tile but the walls).
				airship = new RPG.System.Vehicle { character_name = "Objects", character_index = 4, bgm = new BGM { name = "Theme", pitch = 120 }, start_map_id = 444, start_x = 8, start_y = 4 },
			};
		}

		/// <summary>
		/// Passage flags by tile id (bit 1 walk, 2 boat, 4 ship, 8 airship landing blocked; 0x10
		/// leaves the decision to the layer below). Tile 0 (empty upper layer) never decides; the
		/// wall blocks everything; every other tile can be walked on but not sailed.
		/// </summary>
		static ShortTable MakePassages()
		{
			var table = new ShortTable(8192);
			for (int i = 0; i < table.data.Length; i++)
				table.data[i] = 0x06;
			// These two writes must follow the fill loop, or it would overwrite them.
			table.data[0] = 0x10;
			// 0x0F is 1 | 2 | 4 | 8, blocking walking, both boats and airship landing.
			table.data[WallTile] = 0x0F;
			return table;
		}

		static Actor[] MakeActors()
		{
			string[] names = { "Ann", "Bram", "Cora", "Dov" };
			// Actor i gets class i + 1, so Ann is a Fighter, Bram a Mage, Cora a Rogue and Dov a
			// Cleric.
			int[] classes = { 1, 2, 3, 4 };
			// atk, def, spi, agi at level 1 (Game_Actor reads level 1; hp and mp come from them)
			int[,] stats = { { 14, 12, 6, 8 }, { 6, 8, 15, 9 }, { 10, 8, 7, 15 }, { 8, 10, 13, 9 } };
			var actors = new Actor[4];
			for (int i = 0; i < 4; i++)
			{
				// Weapons 1, 2, 3 go to the first three actors and Dov gets weapon 2; each falls
				// inside its class weapon_set, and armour 3 is the Tunic for everyone.
				var a = new Actor
				{
					id = i + 1, name = names[i], class_id = classes[i], initial_level = 1,
					character_name = "Heroes", character_index = i, face_name = "Heroes", face_index = i,
					weapon_id = i < 3 ? i + 1 : 2, armor3_id = 3,
				};
				// The two leading zeros pad the array so index s lines up with parameter slot s in
				// the loop below.
				int[] p = { 0, 0, stats[i, 0], stats[i, 1], stats[i, 2], stats[i, 3] };
				for (int level = 0; level < 100; level++)
				{
					// Parameters are stored six per level at index param + level * 6; at level
					// index 4 Ann gets hp 180, mp 50 and atk 18.
					a.parameters.data[0 + level * 6] = (short)(100 + level * 20);
					a.parameters.data[1 + level * 6] = (short)(30 + level * 5);
					for (int s = 2; s < 6; s++)
						a.parameters.data[s + level * 6] = (short)(p[s] + level);
				}
				actors[i] = a;
			}
			return actors;
		}

		static Class[] MakeClasses()
		{
			string[] names = { "Fighter", "Mage", "Rogue", "Cleric" };
			int[][] weapons = { new[] { 1, 3 }, new[] { 2 }, new[] { 1, 3 }, new[] { 2 } };
			// Class learnings: Fighter and Rogue get Bash (3), Mage gets Fire and Sleep (1, 4),
			// Cleric gets Heal (2), so only Ann and Cora can learn Bash.
			int[][] skills = { new[] { 3 }, new[] { 1, 4 }, new[] { 3 }, new[] { 2 } };
			var classes = new Class[4];
			for (int i = 0; i < 4; i++)
			{
				// Every learning is set at level 1, and every class may wear all four armours.
				classes[i] = new Class
				{
					name = names[i],
					weapon_set = weapons[i].ToList(),
					armor_set = new List<int> { 1, 2, 3, 4 },
					element_ranks = Ranks(Elements),
					learnings = skills[i].Select(s => new Learning { level = 1, skill_id = s }).ToList(),
				};
			}
			return classes;
		}

		/// <summary>
		/// A rank table of n entries, all rank 3 (normal).
		/// </summary>
		static Table Ranks(int n)
		{
			// A one-dimensional table; all n entries are set to rank 3.
			var t = new Table(n);
			for (int i = 0; i < n; i++)
				t.data[i] = 3;
			return t;
		}

		static Skill[] MakeSkills()
		{
			// Ids equal array position + 1; only Fire (1) and Sleep (2) have a token cost, the
			// others only a gold price.
			return new[]
			{
				new Skill { id = 1, name = "Fire", description = "Burns one enemy.", icon_index = 96, scope = 1, occasion = 1, base_damage = 40, variance = 10, spi_f = 100, mp_cost = 6, pp = 1, animation_id = 2, element_set = new[] { 2 }, price = 60, tokens = 1, message1 = " casts Fire!" },
				new Skill { id = 2, name = "Heal", description = "Restores HP to one ally.", icon_index = 112, scope = 7, occasion = 0, base_damage = -50, variance = 10, spi_f = 100, mp_cost = 5, pp = 1, animation_id = 3, price = 50, message1 = " casts Heal!" },
				new Skill { id = 3, name = "Bash", description = "A heavy blow.", icon_index = 2, scope = 1, occasion = 1, base_damage = 20, variance = 15, atk_f = 100, physical_attack = true, mp_cost = 3, pp = 1, animation_id = 1, price = 40, message1 = " bashes!" },
				new Skill { id = 4, name = "Sleep", description = "Puts one enemy to sleep.", icon_index = 100, scope = 1, occasion = 1, mp_cost = 4, pp = 1, animation_id = 4, plus_state_set = new[] { 3 }, price = 80, tokens = 2, message1 = " casts Sleep!" },
			}.Select(Named).ToArray();
		}

		static Item[] MakeItems()
		{
			// The Bell is not consumable, costs 0 and points at common event 1, the only common
			// event written.
			return new[]
			{
				new Item { id = 1, name = "Herb", description = "Restores 50 HP.", icon_index = 64, scope = 7, occasion = 0, hp_recovery = 50, price = 10 },
				new Item { id = 2, name = "Tonic", description = "Restores 20 MP.", icon_index = 65, scope = 7, occasion = 0, mp_recovery = 20, price = 20 },
				new Item { id = 3, name = "Ration", description = "Eaten after a battle.", icon_index = 66, scope = 8, occasion = 2, hp_recovery_rate = 20, isRation = true, price = 15 },
				new Item { id = 4, name = "Bell", description = "Rings the rest bell.", icon_index = 67, scope = 0, occasion = 2, consumable = false, common_event_id = 1, price = 0 },
			}.Select(Named).ToArray();
		}

		static Weapon[] MakeWeapons()
		{
			return new[]
			{
				new Weapon { id = 1, name = "Sword", description = "A plain sword.", icon_index = 2, atk = 6, animation_id = 1, element_set = new[] { 1 }, price = 100 },
				new Weapon { id = 2, name = "Staff", description = "A wooden staff.", icon_index = 7, atk = 2, spi = 5, animation_id = 1, element_set = new[] { 1 }, price = 80 },
				new Weapon { id = 3, name = "Dagger", description = "Light and quick.", icon_index = 1, atk = 4, agi = 4, animation_id = 1, element_set = new[] { 1 }, price = 70 },
			}.Select(Named).ToArray();
		}

		static Armor[] MakeArmors()
		{
			return new[]
			{
				new Armor { id = 1, name = "Buckler", kind = 0, description = "A small shield.", icon_index = 16, def = 3, price = 60 },
				new Armor { id = 2, name = "Cap", kind = 1, description = "A leather cap.", icon_index = 17, def = 2, price = 40 },
				new Armor { id = 3, name = "Tunic", kind = 2, description = "Thick cloth.", icon_index = 18, def = 3, price = 50 },
				new Armor { id = 4, name = "Ring", kind = 3, description = "Guards against sleep.", icon_index = 19, spi = 2, state_set = new[] { 3 }, price = 120 },
			}.Select(Named).ToArray();
		}

		/// <summary>
		/// Returns the same instance after copying the name, which lets it be used directly in
		/// Select.
		/// </summary>
		static T Named<T>(T item) where T : BaseItem
		{
			item.loc_name = item.name;
			return item;
		}

		static Enemy[] MakeEnemies()
		{
			// Every enemy shares maxmp 20, spi 5, one action of kind 0 and a drop of item 1 with
			// denominator 2; only the wolf carries a tag.
			Enemy E(int id, string name, int hp, int atk, int def, int agi, int exp, int gold, params string[] tags)
			{
				return new Enemy
				{
					id = id, name = name, loc_name = name, battler_name = name, maxhp = hp, maxmp = 20,
					atk = atk, def = def, spi = 5, agi = agi, exp = exp, gold = gold,
					drop_item1 = new Enemy.DropItem { kind = 1, item_id = 1, denominator = 2 },
					actions = new[] { new Enemy.Action { kind = 0, basic = 0, rating = 5 } },
					element_ranks = Ranks(Elements), state_ranks = Ranks(States + 1), tags = tags.ToList(),
				};
			}
			return new[]
			{
				E(1, "Slime", 40, 8, 4, 5, 20, 10),
				E(2, "Bat", 30, 10, 3, 12, 25, 12),
				E(3, "Wolf", 60, 14, 6, 10, 40, 20, "wolf"),
			};
		}

		static Troop[] MakeTroops()
		{
			Troop T(params int[] enemies)
			{
				// Members are spaced 100 apart from x 160, with y alternating 200 and 230; T(2, 2,
				// 3) places them at (160, 200), (260, 230), (360, 200).
				return new Troop { members = enemies.Select((e, i) => new Member { enemy_id = e, x = 160 + 100 * i, y = 200 + 30 * (i % 2) }).ToArray() };
			}
			// Troop ids are positions + 1, so these are troops 1 to 4, the ids the areas'
			// encounter lists name.
			return new[] { T(1, 1), T(2, 1), T(3), T(2, 2, 3) };
		}

		static State[] MakeStates()
		{
			return new[]
			{
				new State { id = 1, name = "KO", icon_index = 1, priority = 10, restriction = 4, battle_only = false, message3 = " has fallen!", message4 = " gets up." },
				new State { id = 2, name = "Poison", icon_index = 2, priority = 5, slip_damage = 10, battle_only = false, message3 = " is poisoned.", message4 = " is no longer poisoned." },
				new State { id = 3, name = "Sleep", icon_index = 3, priority = 6, restriction = 4, release_by_damage = true, hold_turn = 3, auto_release_prob = 50, message3 = " falls asleep.", message4 = " wakes up." },
				new State { id = 4, name = "Guard", icon_index = 4, priority = 3, def_rate = 150, hold_turn = 1, auto_release_prob = 100, message3 = " guards.", message4 = "" },
			};
		}

		/// <summary>
		/// The battle code names animations by fixed ids up to 309 (Animations.cs tables), so every
		/// slot up to that exists: a short four-frame flash on one cell of Graphics/Animations/Hit.
		/// </summary>
		static Animation[] MakeAnimations()
		{
			// All 320 slots hold the same animation, so any id below 320 resolves.
			var list = new Animation[Animations];
			for (int i = 0; i < list.Length; i++)
			{
				var frames = new Frame[4];
				for (int f = 0; f < frames.Length; f++)
				{
					// one cell: pattern, x, y, zoom, angle, mirror, opacity, blend
					var cells = new Table(1, 8);
					// Frame f shows pattern f and fades by 40 each frame: opacity 255, 215, 175,
					// 135.
					short[] cell = { (short)f, 0, 0, 100, 0, 0, (short)(255 - 40 * f), 1 };
					// Fills the single row of the 1 x 8 cell table in the order of the comment
					// above.
					cell.CopyTo(cells.data, 0);
					frames[f] = new Frame { cell_data = cells };
				}
				list[i] = new Animation
				{
					animation1_name = "Hit", animation2_name = "", frame_max = frames.Length, frames = frames,
					timings = new List<Timing> { new Timing { frame = 0, SE = new SE { name = "Hit" }, flash_scope = 1, flash_color = new MyColor(255, 255, 255, 128), flash_duration = 3 } },
				};
			}
			return list;
		}

		static CommonEvent[] MakeCommonEvents()
		{
			// 1: the rest bell (item 4 and the guide call it): full recovery with a chime.
			var rest = new Script()
				.Add(250, new SE { name = "Chime" })
				.Add(314, 0)
				.Say("", 0, "A soft bell rings. Everyone feels rested.");
			// The one common event sits in slot 0 with id 1, matching the item and guide calls to
			// event 1.
			return new[] { new CommonEvent { id = 1, trigger = 0, switch_id = 1, list = rest.End() } };
		}

		/// <summary>
		/// Encounter areas of the overworld (map 444): the west half and the east half. Map 445
		/// marks each tile with 768 + the area's index (areas are sorted by id).
		/// </summary>
		static Area[] MakeAreas()
		{
			// The two rectangles split the 40 x 30 overworld at x 20, the same boundary WorldAreas
			// uses for area indexes 0 and 1.
			return new[]
			{
				new Area { id = 1, name = "1_Meadow", map_id = 444, rect = new Rectangle(0, 0, 20, 30), encounter_list = new[] { 1, 2 } },
				new Area { id = 2, name = "3_Hills", map_id = 444, rect = new Rectangle(20, 0, 20, 30), encounter_list = new[] { 3, 4 } },
			};
		}

		static MapInfo[] MakeMapInfos()
		{
			// 446 slots make index 445 valid; every slot gets an empty name so none is null.
			var infos = new MapInfo[446];
			for (int i = 0; i < infos.Length; i++)
				infos[i] = new MapInfo { name = "" };
			// The named slots match the map ids Maps.Write saves: 1, 428, 444 and 445.
			infos[1].name = "Village";
			infos[428].name = "Battlefield";
			infos[444].name = "Overworld";
			infos[445].name = "Overworld areas";
			return infos;
		}
	}
}
