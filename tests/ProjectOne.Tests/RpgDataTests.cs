/*
 * Checks that game data written with binary_write reads back through a MyContentManager rooted at
 * the test output's Content folder. Save writes each record or array to a .bin file under that
 * folder, and the manager's Load_BinaryA or Cache.Map reads it back. Raw event parameters such as
 * nested object arrays and longs come back as typed objects (BGM, MoveRoute, MyTone, string[] and
 * int) once digested. The map test also writes a digested event to a stream and reads it back.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using RPG;
using Xunit;

namespace ProjectOne.Tests
{
	/// <summary>
	/// The game-data layout: records written with binary_write come back through the content
	/// loader (MyContentManager / XnaExtensions reading Content/&lt;asset&gt;.bin) and Cache.Map.
	/// </summary>
	[Collection("Globals")]
	public class RpgDataTests
	{
		/// <summary>
		/// Shared by both tests; Cache.Map reaches it only while the map test swaps it into
		/// Cache.Content.
		/// </summary>
		static readonly MyContentManager content = new MyContentManager(new GameServiceContainer(), "Content", false);

		/// <summary>
		/// When many is set it is written and one is ignored; otherwise one must be non-null.
		/// </summary>
		static void Save(string asset, IBinarizable one = null, IBinarizable[] many = null)
		{
			string path = Path.Combine(AppContext.BaseDirectory, "Content", asset + ".bin");
			// Creates the folders for nested assets such as Maps/9/Map901 before the file is
			// created.
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var bw = new BinaryWriter(File.Create(path)))
				if (many != null) many.binary_write(bw); else one.binary_write(bw);
		}

		static EventCommand Cmd(int code, params object[] parameters)
		{
			return new EventCommand { code = code, parameters = parameters };
		}

		[Fact]
		public void Database_arrays_keep_nested_lists_and_null_slots()
		{
			var knight = new Class { name = "Knight" };
			knight.learnings.Add(new Learning { level = 3, skill_id = 2 });
			knight.weapon_set.Add(4);
			var slime = new Enemy { id = 1, name = "Slime", weapon = -1 };
			slime.tags.Add("ooze");
			slime.actions = new[] { new Enemy.Action { kind = 1, skill_id = 2, rating = 7 } };
			slime.drop_item1 = new Enemy.DropItem { kind = 2, weapon_id = 4, denominator = 3 };
			var troop = new Troop { members = new[] { new Member { enemy_id = 1, x = 200, y = 150 } } };
			// Parameters are stored raw (a name, then two longs) and only become a BGM after
			// DigestParameters.
			troop.pages.Add(new Page { span = 1, list = new[] { Cmd(241, (object)new object[] { "Battle", 90L, 100L }), new EventCommand() } });
			var fire = new Skill { id = 2, name = "Fire", scope = 2, occasion = 1, mp_cost = 5 };
			var flash = new Animation { frame_max = 1, frames = new[] { new Frame() } };
			flash.timings.Add(new Timing { frame = 0, SE = new SE { name = "Fire1" } });
			flash.timings.Add(new Timing { frame = 1 });
			// Index 0 is null in several arrays, so the write and read must keep null slots in
			// place for ids to keep matching indices.
			Save("RpgDataTest/Classes", many: new Class[] { null, knight });
			Save("RpgDataTest/Enemies", many: new Enemy[] { null, slime });
			Save("RpgDataTest/Troops", many: new Troop[] { troop });
			Save("RpgDataTest/Skills", many: new Skill[] { null, new Skill(), fire });
			Save("RpgDataTest/Animations", many: new Animation[] { flash });

			var classes = content.Load_BinaryA<Class>("RpgDataTest", "Classes");
			Assert.Null(classes[0]);
			Assert.Equal(2, classes[1].learnings[0].skill_id);
			Assert.Equal(4, classes[1].weapon_set[0]);
			var enemy = content.Load_BinaryA<Enemy>("RpgDataTest", "Enemies")[1];
			Assert.Equal(new[] { "ooze" }, enemy.tags);
			Assert.True(enemy.actions[0].skill());
			Assert.Equal(3, enemy.drop_item1.denominator);
			Assert.Equal(-1, enemy.weapon);
			var troops = content.Load_BinaryA<Troop>("RpgDataTest", "Troops");
			// Must run before the page's parameters are read as typed objects.
			troops[0].DigestParameters();
			Assert.Equal(150, troops[0].members[0].y);
			var bgm = Assert.IsType<BGM>(troops[0].pages[0].list[0].parameters[0]);
			Assert.Equal(("Battle", 90), (bgm.name, bgm.volume));
			var skills = content.Load_BinaryA<Skill>("RpgDataTest", "Skills");
			Assert.True(skills[1].isEmptySkill());
			// scope 2 reads back as for_all and for_opponent; occasion 1 as battle_ok but not
			// menu_ok.
			Assert.True(skills[2].for_all && skills[2].for_opponent && skills[2].battle_ok && !skills[2].menu_ok);
			var animation = content.Load_BinaryA<Animation>("RpgDataTest", "Animations")[0];
			Assert.Equal("Fire1", animation.timings[0].SE.name);
			Assert.Null(animation.timings[1].SE);
			Assert.Equal(-1, animation.frames[0].cell_data[14, 0, 0]); // missing cell = hidden
		}

		[Fact]
		public void Map_events_come_back_digested_for_the_interpreter()
		{
			var map = new Map(20, 15);
			map.data[3, 4, 1] = 1552;
			map.encounter_list = new[] { 2, 3 };
			var page = new Event.Page { trigger = 0 };
			page.list = new[]
			{
				Cmd(101, "", 0, 0, 2),
				Cmd(401, "Rest here?"),
				Cmd(102, new object[] { "Yes", "No" }, 2L),
				Cmd(205, -1, new object[] { false, true, true, new object[] { new object[] { 14, new object[] { 1L, 0 } }, new object[] { 0 } } }),
				Cmd(223, new object[] { -68, -68, 0, 68 }, 60, true),
				Cmd(250, new SE { name = "Inn", volume = 80 }),
				new EventCommand()
			};
			map.events[1] = new Event { id = 1, name = "Innkeeper", x = 5, y = 6, pages = new[] { page } };
			// Saved under Maps/9/Map901 so that Cache.Map(901) finds it through the swapped
			// content manager.
			Save("Maps/9/Map901", one: map);
			var game_content = Cache.Content;
			Cache.Content = content;
			Map loaded;
			// The finally restores the game's content manager even if loading throws, since the
			// other tests use it.
			try { loaded = Cache.Map(901); }
			finally { Cache.Content = game_content; }
			Assert.NotNull(loaded);
			Assert.Equal(1552, loaded.getValue(3, 4, 1));
			// x = 30 lies past the map's width of 20, and reading it gives 0 instead of throwing.
			Assert.Equal(0, loaded.getValue(30, 4, 1));
			Assert.Equal(new[] { 2, 3 }, loaded.encounter_list);
			EventCommand[] list = loaded.events[1].pages[0].list;
			Assert.Equal(new[] { "Yes", "No" }, (string[])list[2].parameters[0]);
			// The raw 2L comes back as an int after digestion.
			Assert.Equal(2, (int)list[2].parameters[1]);
			var route = (MoveRoute)list[3].parameters[1];
			Assert.True(route.wait && !route.repeat);
			Assert.Equal(14, route.list[0].code);
			// The move command's raw 1L parameter is digested to the int 1 as well.
			Assert.Equal(1, (int)route.list[0].parameters[0]);
			Assert.Equal(-68, ((MyTone)list[4].parameters[0]).red);
			Assert.Equal("Inn", ((SE)list[5].parameters[0]).name);

			// A save stores the digested event and reads it back unchanged (Game_Event.binary_read).
			var ms = new MemoryStream();
			loaded.events[1].binary_write(new BinaryWriter(ms));
			ms.Position = 0;
			// Reading through the Event constructor must give back the typed MoveRoute and MyTone,
			// not the raw arrays.
			var again = new Event(new BinaryReader(ms));
			Assert.Equal("Innkeeper", again.name);
			Assert.True(((MoveRoute)again.pages[0].list[3].parameters[1]).wait);
			Assert.Equal(68, ((MyTone)again.pages[0].list[4].parameters[0]).gray);
		}
	}
}
