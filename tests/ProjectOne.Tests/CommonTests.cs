/*
 * Tests for the Common library. LocalDictionary is parsed from text and round-tripped through its
 * binary layout, and the save-style writers are read back in the same order by the matching
 * BinaryReader extensions. ZipManager_SharpZipLib packs and restores folders of a
 * FileManager_StorageFolder store and drops entries that leave it, and Log writes text and binary
 * entries. Every test uses its own temporary folder, which Dispose deletes afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Common;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Xna.Framework;
using Xunit;

namespace ProjectOne.Tests
{
	/// <summary>
	/// 001_Common: the dictionary layouts, the save-style binary helpers and the zip backup over a
	/// folder store.
	/// </summary>
	public class CommonTests : IDisposable
	{
		/// <summary>
		/// A GUID in "N" format makes the folder unique; xUnit builds a new instance for each test,
		/// so no two tests share it.
		/// </summary>
		readonly string root = Path.Combine(Path.GetTempPath(), "p1_common_" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			// The check covers tests that never create the folder, such as the one that only
			// builds an in-memory stream.
			if (Directory.Exists(root)) Directory.Delete(root, true);
		}

		/// <summary>
		/// Flush pushes the writer's buffered bytes into the stream, and rewinding to 0 lets a
		/// reader start at the first byte. The writer is not disposed, because disposing a
		/// BinaryWriter closes the MemoryStream it returns.
		/// </summary>
		static MemoryStream Write(Action<BinaryWriter> write)
		{
			var ms = new MemoryStream();
			var bw = new BinaryWriter(ms);
			write(bw);
			bw.Flush();
			ms.Position = 0;
			return ms;
		}

		[Fact]
		public void LocalDictionary_text_layout_reads_and_binary_layout_round_trips()
		{
			// "My Key" is read as key "MyKey", and indented lines are trimmed, so "  two" gives
			// "two". "Empty" has no lines. The second "Title" replaces the first ("Deep", "and
			// Dark"), which leaves 3 keys.
			string text = "Title\n\tDeep\n        and Dark\n\nMy Key\n\tone\n\t  two\nEmpty\nTitle\n\tlast\n";
			var dict = new LocalDictionary(new StringReader(text));

			Assert.Equal(new[] { "last" }, dict["Title"]);
			Assert.Equal(new[] { "one", "two" }, dict["MyKey"]);
			Assert.Empty(dict["Empty"]);
			Assert.Equal(3, dict.Count);

			// Keys are compared after sorting because the assertions fix no order for them.
			var back = new LocalDictionary(new BinaryReader(Write(dict.binary_write)));
			Assert.Equal(dict.Keys.OrderBy(k => k), back.Keys.OrderBy(k => k));
			foreach (var key in dict.Keys) Assert.Equal(dict[key], back[key]);

			// The layout: Int32 key count, then key, Int32 line count, lines.
			var br = new BinaryReader(Write(new LocalDictionary { ["k"] = new[] { "a", "b" } }.binary_write));
			Assert.Equal(1, br.ReadInt32());
			// Keys and lines use BinaryWriter's length-prefixed strings, so ReadString reads them.
			Assert.Equal("k", br.ReadString());
			Assert.Equal(2, br.ReadInt32());
			Assert.Equal("a", br.ReadString());
			Assert.Equal("b", br.ReadString());
		}

		[Fact]
		public void Save_style_binary_round_trip()
		{
			var names = new Dictionary<string, int> { ["gold"] = 120, ["steps"] = 7 };
			var switches = new Dictionary<int, bool> { [1] = true, [5] = false };
			var vars = new Dictionary<int, int> { [3] = -4 };
			// The null string and the null book check that missing elements survive the round
			// trip.
			var texts = new List<string> { "a", null, "c" };
			var books = new[] { new LocalDictionary { ["x"] = new[] { "1" } }, null };
			var color = new Color(10, 20, 30, 40);

			var ms = Write(bw =>
			{
				names.binary_write(bw);
				switches.binary_write(bw);
				vars.binary_write(bw);
				texts.binary_write(bw);
				new[] { 1L, long.MaxValue }.binary_write(bw);
				new[] { true, false }.binary_write(bw);
				books.binary_write(bw);
				bw.Write(color.PackedValue);
				books[0].binary_write(bw);
			});
			var br = new BinaryReader(ms);

			SDictionary<string, int> names2 = br.ReadDictionaryStringInt32();
			Assert.Equal(names.OrderBy(p => p.Key), names2.OrderBy(p => p.Key));
			Assert.Equal(switches.OrderBy(p => p.Key), br.ReadDictionaryInt32Bool().OrderBy(p => p.Key));
			Assert.Equal(vars, br.ReadDictionaryInt32Int32());
			Assert.Equal(texts, br.ReadListString());
			Assert.Equal(new[] { 1L, long.MaxValue }, br.ReadArrayInt64());
			Assert.Equal(new[] { true, false }, br.ReadArrayBool());
			// books is written as an Int32 count of 2, then a presence flag per element, each
			// followed by the element only when true. That gives true plus a dictionary, then
			// false alone.
			Assert.Equal(2, br.ReadInt32());
			Assert.True(br.ReadBoolean());
			Assert.Equal(new[] { "1" }, br.ReadIBinarizable<LocalDictionary>()["x"]);
			Assert.False(br.ReadBoolean());
			// The colour was written as its packed UInt32, which ReadColor turns back into a
			// Color.
			Assert.Equal(color, br.ReadColor());
			Assert.Equal(new[] { "1" }, br.ReadIBinarizable<LocalDictionary>()["x"]);
			// Position equal to Length proves every writer was read back by exactly one reader,
			// with nothing left over.
			Assert.Equal(ms.Length, ms.Position);
		}

		[Fact]
		public void Zip_backup_packs_and_restores_save_folders()
		{
			FileManager saves = new FileManager_StorageFolder(root, true);
			saves.writeToFile("Save1/savegame_mono.bin", new byte[] { 1, 2, 3 });
			saves.writeToFile("Save1/pic.png", new byte[] { 9 });
			saves.writeTextToFile("Save2/deep/notes.txt", "deep");
			saves.writeTextToFile("Options.rvdata", "opts");
			var zip = new ZipManager_SharpZipLib(saves);

			zip.packFolders("backup_0.zip", new[] { "Save1", "Save2" }.Concat(new List<string> { "Options.rvdata" }), true);
			// The archive is written into the store itself and is listed by its store-relative
			// name.
			Assert.Equal(new[] { "backup_0.zip" }, saves.GetFiles(".", "*.zip"));
			using (var zf = new ZipFile(Path.Combine(root, "backup_0.zip")))
			{
				var entries = zf.Cast<ZipEntry>().ToList();
				// Ordinal sorting keeps the comparison independent of culture. Folder entries
				// appear with their relative paths, and the single file appears at the top level.
				Assert.Equal(new[] { "Options.rvdata", "Save1/pic.png", "Save1/savegame_mono.bin", "Save2/deep/notes.txt" },
					entries.Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal));
				// Each entry carries its file's time.
				Assert.All(entries, e => Assert.InRange(e.DateTime, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1)));
			}

			// The originals are removed so the later reads can only pass through extraction.
			saves.DeleteDirectory("Save1");
			saves.DeleteDirectory("Save2");
			saves.DeleteFile("Options.rvdata");
			Assert.False(saves.FileExists("Save1/savegame_mono.bin"));

			zip.extractFile("backup_0.zip");
			Assert.Equal(new byte[] { 1, 2, 3 }, saves.getBytes("Save1/savegame_mono.bin"));
			Assert.Equal(new byte[] { 9 }, saves.getBytes("Save1/pic.png"));
			Assert.Equal("deep", File.ReadAllText(Path.Combine(root, "Save2", "deep", "notes.txt")));
			Assert.Equal("opts", File.ReadAllText(Path.Combine(root, "Options.rvdata")));
		}

		[Fact]
		public void Zip_extraction_skips_entries_escaping_the_store()
		{
			string store = Path.Combine(root, "store");
			FileManager saves = new FileManager_StorageFolder(store, true);
			using (var zs = new ZipOutputStream(saves.CreateFile("evil.zip")))
			{
				// Each entry's content is its own name, which shows where a written file came
				// from. The first three leave the store, either through ".." or as an absolute
				// path. "a/../inside.txt" resolves inside it.
				foreach (var name in new[] { "../escaped.txt", "a/../../escaped2.txt", "/abs.txt", "good/ok.txt", "a/../inside.txt" })
				{
					zs.PutNextEntry(new ZipEntry(name));
					var data = Encoding.UTF8.GetBytes(name);
					zs.Write(data, 0, data.Length);
					zs.CloseEntry();
				}
			}

			new ZipManager_SharpZipLib(saves).extractFile("evil.zip");

			// The store lies inside root, so an escape by one level would land here.
			Assert.False(File.Exists(Path.Combine(root, "escaped.txt")));
			Assert.False(File.Exists(Path.Combine(root, "escaped2.txt")));
			Assert.False(File.Exists("/abs.txt"));
			Assert.Equal("good/ok.txt", File.ReadAllText(Path.Combine(store, "good", "ok.txt")));
			Assert.Equal("a/../inside.txt", File.ReadAllText(Path.Combine(store, "inside.txt")));
		}

		[Fact]
		public void Folder_store_copies_reads_and_empties()
		{
			FileManager saves = new FileManager_StorageFolder(root, true);
			Assert.True(saves.Initialized);
			// The copy is bracketed by Begin and End of write access, in that order.
			saves.BeginStorageAccess(StorageAccessRequest.Write, true);
			string outside = Path.Combine(Path.GetTempPath(), "p1_log_" + Guid.NewGuid().ToString("N") + ".log");
			File.WriteAllText(outside, "log line");
			// The finally removes the outside source even if CopyFile throws.
			try { saves.CopyFile(outside, "Logs/Debug_1.log"); }
			finally { File.Delete(outside); }
			saves.EndStorageAccess(StorageAccessRequest.Write, true);

			Assert.Equal("log line", Encoding.UTF8.GetString(saves.getBytes("Logs/Debug_1.log")));
			// A missing file returns null rather than throwing, and so does LoadPng.
			Assert.Null(saves.getBytes("Logs/missing.log"));
			Assert.Null(saves.LoadPng("Save1/pic", null));

			// A header that fails to serialise leaves the file it was to replace as it was.
			saves.writeTextToFile("Save1/savegame_mono.bin", "old");
			Assert.ThrowsAny<Exception>(() => saves.writeToFile("Save1/savegame_mono.bin", new SaveDataBase()));
			Assert.Equal("old", Encoding.UTF8.GetString(saves.getBytes("Save1/savegame_mono.bin")));
			// Every file of the store, as a name relative to it.
			Assert.Equal(new[] { "Logs/Debug_1.log", "Save1/savegame_mono.bin" }, saves.GetAllFiles().OrderBy(f => f, StringComparer.Ordinal));

			// The store's folder remains, but every file and folder inside it is removed.
			saves.DeleteAll();
			Assert.Empty(Directory.GetFileSystemEntries(root));
		}

		[Fact]
		public void Log_writes_text_and_binary_entries_on_flush()
		{
			FileManager fm = new FileManager_StorageFolder(root, false);
			var text = new Log(fm, "game.log", false);
			text.log("started");
			text.log(new StringBuilder("crash info"));
			// Entries reach game.log on Flush. Each line ends with "[Info] " plus the message, and
			// a StringBuilder is logged like a string.
			text.Flush();
			var lines = File.ReadAllLines(Path.Combine(root, "game.log"));
			Assert.Equal(2, lines.Length);
			Assert.EndsWith("[Info] started", lines[0]);
			Assert.EndsWith("[Info] crash info", lines[1]);

			var binary = new Log(fm, "game.bin", true);
			binary.log("one", Log.Category.Info);
			binary.Flush();
			using (var br = new BinaryReader(new MemoryStream(File.ReadAllBytes(Path.Combine(root, "game.bin")))))
			{
				// A binary entry is Int64 ticks of local time, then the category as Int32, then
				// the length-prefixed message.
				Assert.InRange(new DateTime(br.ReadInt64()), DateTime.Now.AddMinutes(-1), DateTime.Now);
				Assert.Equal((int)Log.Category.Info, br.ReadInt32());
				Assert.Equal("one", br.ReadString());
			}
		}
	}
}
