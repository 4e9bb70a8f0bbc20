using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Common;

namespace MakeContent
{
	/// <summary>
	/// Writes the shipped content: the database (Data/*.bin), the maps (Maps/n/MapNNN.bin), the
	/// text dictionaries (Text/*.txt converted to the LocalDictionary binary layout) and the flat
	/// placeholder PNGs. Everything is made from constants, so a second run gives the same bytes.
	/// Fonts and audio are built apart with dotnet-mgcb (see build_fonts.sh / build_audio.sh).
	/// </summary>
	static class Program
	{
		public static string Root;

		static readonly string[] LanguageKeys = { "language_abbrev", "language", "new_game", "continue_", "extra", "resume", "save_game", "options", "to_title" };
		static readonly Dictionary<string, string[]> Languages = new Dictionary<string, string[]>
		{
			{ "ita", new[] { "ITA", "Lingua", "Nuova partita", "Continua", "Extra", "Riprendi", "Salva partita", "Opzioni", "Al titolo" } },
			{ "rus", new[] { "RUS", "Язык", "Новая игра", "Продолжить", "Дополнительно", "Вернуться", "Сохранить", "Настройки", "В меню" } },
			{ "spa", new[] { "SPA", "Idioma", "Nueva partida", "Continuar", "Extra", "Reanudar", "Guardar partida", "Opciones", "Al título" } },
			{ "ger", new[] { "GER", "Sprache", "Neues Spiel", "Fortsetzen", "Extras", "Weiter", "Spiel speichern", "Optionen", "Zum Titel" } },
			{ "cn", new[] { "CN", "语言", "新游戏", "继续", "额外", "继续游戏", "保存游戏", "选项", "返回标题" } },
		};

		static int Main(string[] args)
		{
			string here = Path.GetDirectoryName(FindSelf());
			Root = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(here, "../../002_ProjectOne/Content"));
			Database.Write();
			Maps.Write();
			foreach (string txt in Directory.GetFiles(Path.Combine(here, "Text"), "*.txt"))
				using (var reader = new StreamReader(txt, Encoding.UTF8))
					Save("Data/" + Path.GetFileNameWithoutExtension(txt), new LocalDictionary(reader));
			// The other five languages: the English texts with their own abbreviation and menu words,
			// so a language switch shows on the title and pause menus.
			foreach (var lang in Languages)
				using (var reader = new StreamReader(Path.Combine(here, "Text", "Vocab_eng.txt"), Encoding.UTF8))
				{
					var vocab = new LocalDictionary(reader);
					for (int i = 0; i < LanguageKeys.Length; i++)
						vocab[LanguageKeys[i]] = new[] { lang.Value[i] };
					Save("Data/Vocab_" + lang.Key, vocab);
				}
			Art.Write();
			Console.WriteLine("Content written to " + Root);
			return 0;
		}

		/// <summary>
		/// The folder of this source file, found from the working folder or the build output.
		/// </summary>
		static string FindSelf([System.Runtime.CompilerServices.CallerFilePath] string path = "")
		{
			return path;
		}

		public static void Save(string asset, IBinarizable data)
		{
			Write(asset + ".bin", bw => data.binary_write(bw));
		}

		public static void SaveArray<T>(string asset, T[] data) where T : IBinarizable
		{
			Write(asset + ".bin", bw => data.binary_write(bw));
		}

		public static void Write(string file, Action<BinaryWriter> writer)
		{
			string path = Path.Combine(Root, file);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var ms = new MemoryStream())
			{
				using (var bw = new BinaryWriter(ms, Encoding.UTF8, true))
					writer(bw);
				File.WriteAllBytes(path, ms.ToArray());
			}
		}

		public static void WriteBytes(string file, byte[] bytes)
		{
			string path = Path.Combine(Root, file);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, bytes);
		}
	}
}
