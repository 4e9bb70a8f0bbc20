using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace RPG
{
	/// <summary>
	/// Used for caching game resources.
	/// </summary>
	public static class Cache
	{
		public static Texture2D TextureMissing;

		public static SDictionary<string, Resource> Faces;
		public static SDictionary<string, Resource> Characters;
		public static SDictionary<string, Resource> Systems;
		public static SDictionary<string, Resource> Pictures;
		public static SDictionary<string, Resource> Animations;
		public static SDictionary<string, Resource> Battlers;
		public static SDictionary<string, Resource> Parallaxes;
		public static SDictionary<string, Resource> flashTextures;
		public static SDictionary<string, Resource> Fonts;

		public static SDictionary<string, Resource> SElist;
		public static SDictionary<string, Resource> MElist;
		public static SDictionary<string, Resource> BGMlist;
		public static SDictionary<string, Resource> BGSlist;
		public static SDictionary<string, AnimatiOne> AnimatiOnes;

		private static SDictionary<string, SDictionary<string, Resource>> Dictionaries;
		public static MyContentManager Content;// gestore caricamento
		public static GraphicsDevice Device;// renderer :)
		public static SpriteBatch SpriteBatch;// :))))
		private static bool soundLock;

		public static void initialize(GameServices game, SpriteBatch sb)
		{
			Cache.SpriteBatch = sb;
			Content = game.contentManager as MyContentManager;
			Device = game.GraphicsDevice;
			TextureMissing = TextureFactory.MakeTexture(Device, 2, 2, "Cache.initialize");
			TextureMissing.SetData(new[] { Color.Purple, Color.Purple, Color.Purple, Color.Purple });

			AnimatiOnes = new SDictionary<string, AnimatiOne>();

			Faces = new SDictionary<string, Resource>();
			Characters = new SDictionary<string, Resource>();
			Systems = new SDictionary<string, Resource>();
			Pictures = new SDictionary<string, Resource>();
			Animations = new SDictionary<string, Resource>();
			Battlers = new SDictionary<string, Resource>();
			Parallaxes = new SDictionary<string, Resource>();
			Fonts = new SDictionary<string, Resource>();

			flashTextures = new SDictionary<string, Resource>();

			SElist = new SDictionary<string, Resource>();
			BGMlist = new SDictionary<string, Resource>();
			BGSlist = new SDictionary<string, Resource>();
			MElist = new SDictionary<string, Resource>();

			Dictionaries = new SDictionary<string, SDictionary<string, Resource>>
			{
				{ Path.Combine("graphics", "faces"),			Faces },
				{ Path.Combine("graphics", "characters"),		Characters },
				{ Path.Combine("graphics", "system"),			Systems },
				{ Path.Combine("graphics", "pictures"),			Pictures },
				{ Path.Combine("graphics", "animations"),		Animations },
				{ Path.Combine("graphics", "battlers"),			Battlers },
				{ Path.Combine("graphics", "parallaxes"),		Parallaxes },
				{ Path.Combine("graphics", "fonts"),			Fonts },
				{ Path.Combine("graphics", "flashtextures"),	flashTextures },
				{ Path.Combine("audio", "se"),					SElist },
				{ Path.Combine("audio", "bgm"),					BGMlist },
				{ Path.Combine("audio", "bgs"),					BGSlist },
				{ Path.Combine("audio", "me"),					MElist }
			};

			Content.Load<Texture2D>("Graphics/eve");
		}

		public static string graphicPath = "Graphics/{0}/{1}";
		private static char[] audiofileSeparators = new[] { '/', '\\' };
		private static int scenes_after_release = 1; //increase this for taking control when graphics get released immediately (not yet observed)

		#region Graphics supplier
		public static Texture2D Face(string filename)
		{
			Texture2D source = LoadTextureResource("Faces", Faces, filename, 0);
			if (source == null) { source = LoadTextureResource("Faces", Faces, "Missing", 0); }
			return source;
		}
		public static Texture2D Character(string filename, out bool flag)
		{
			flag = false;
			filename = filename.Replace('$', '_');
			Texture2D tex = LoadTextureResource("Characters", Characters, filename, 0);
			if (tex == null || tex == TextureMissing)
			{
				tex = LoadTextureResource("Battlers", Battlers, filename, 0);
				if (tex != null && tex != TextureMissing) { flag = true; }
			}
			return tex;
		}
		public static Texture2D System(string filename)
		{
			return LoadTextureResource("System", Systems, filename, 0);
		}
		public static Texture2D Picture(string filename)
		{
			return LoadTextureResource("Pictures", Pictures, filename, 0);
		}
		public static Texture2D Battler(string filename, int hue)
		{
			filename = filename.Replace('$', '_');
			return LoadTextureResource("Battlers", Battlers, filename, hue);
		}
		public static Texture2D Animation(string filename, int hue)
		{
			return LoadTextureResource("Animations", Animations, filename, hue);
		}
		public static Texture2D Parallax(string filename)
		{
			return LoadTextureResource("Parallaxes", Parallaxes, filename, 0);
		}
		public static SpriteFont Font(string filename)
		{
			SpriteFont source = LoadFontResource("Font", Fonts, filename);
			try
			{
				source.DefaultCharacter = ' ';
			}
			catch { /* Do Nothing */ }

			return source;
		}
		#endregion
		#region Audio supplier
		internal static SoundEffect SE(string name)
		{
			var parts = name.Split(audiofileSeparators);
			return LoadAudioResource("SE", SElist, parts[2]);
		}
		internal static Song ME(string name)
		{
			var parts = name.Split(audiofileSeparators);
			return LoadSongResource("ME", MElist, parts[2]);
		}
		internal static Song BGM(string name)
		{
			var parts = name.Split(audiofileSeparators);
			return LoadSongResource("BGM", BGMlist, parts[2]);
		}
		internal static SoundEffect BGS(string name)
		{
			var parts = name.Split(audiofileSeparators);
			return LoadAudioResource("BGS", BGSlist, parts[2]);
		}
		#endregion
		private static Song LoadSongResource(string dirname, SDictionary<string, Resource> resourceDic, string filename)
		{
			if (filename == null || filename == "")
			{
				return null;
			}
			string key = filename;
			Resource resource = null;
			if (!resourceDic.TryGetValue(key, out resource))
			{
				Song content = TryLoadSong("Audio/" + dirname + "/" + filename);
				resource = new Resource(filename, dirname, content);
				resourceDic.Add(key, resource);
			}
			return resource.GetAsSong();
		}
		private static SoundEffect LoadAudioResource(string dirname, SDictionary<string, Resource> resourceDic, string filename)
		{
			if (filename == null || filename == "")
			{
				return null;
			}
			string key = filename;
			Resource resource = null;
			if (!resourceDic.TryGetValue(key, out resource))
			{
				SoundEffect content = TryLoadSound("Audio/" + dirname + "/" + filename);
				if (content == null) return null;
				content.Name = key;
				resource = new Resource(filename, dirname, content);
				resourceDic.Add(key, resource);
			}

			return resource.GetAsSoundEffect();
		}
		private static SpriteFont LoadFontResource(string dirname, SDictionary<string, Resource> resourceDic, string filename)
		{
			if (filename == null || filename == "")
			{
				return null;
			}
			string key = filename;
			Resource resource = null;
			if (!resourceDic.TryGetValue(key, out resource))
			{
				SpriteFont content = TryLoad<SpriteFont>(string.Format(graphicPath, dirname, filename));
				resource = new Resource(filename, dirname, content);
				resourceDic.Add(key, resource);
			}

			return resource.GetAsFont();
		}
		private static Texture2D LoadTextureResource(string dirname, SDictionary<string, Resource> resourceDic, string filename, int hue)
		{
			if (filename == null || filename == "")
			{
				return null;
			}
			string key = filename + "_" + hue.ToString();
			Resource resource;
			bool FindAlready = resourceDic.TryGetValue(key, out resource);
			if (FindAlready && !((resource.resource as Texture2D).IsDisposed))
			{
				return resource.GetAsTexture();
			}
			
			Texture2D content = TryLoadTexture(string.Format(graphicPath, dirname, filename));
			if (content != null)
			{
				if (hue != 0)
				{
					content = ImageTools.ModifyHue(hue, content);
				}
				content.Name = key;
			}
			//creo / sovrascrivo
			resource = new Resource(filename, dirname, content);
			resource.hue = hue;
			resourceDic[key] = resource;
			return resource.GetAsTexture();
		}
		public static Map Map(int _map_id)
		{
			Map data;
			if (_map_id < 1000)
			{
				string filename = string.Format("{0:000}", _map_id);
				try
				  { data = Content.Load_Binary<Map>(  "Maps",  (_map_id / 100).ToString() +"/Map" + filename); }
				catch { data = null;  }

				if (data != null) { data.DigestParameters(); }
			}
			else if (_map_id == 1000)
			{ data = new Map(16, 512); }
			else
			{ data = new Map(_map_id - 1000); }
			return data;
		}
		/// <summary>
		/// Regia Memorialis
		/// </summary>
		public static void Step()
		{
			StepResourceDictionary(Faces);
			StepResourceDictionary(Characters);
			StepResourceDictionary(Pictures);
			StepResourceDictionary(Animations);
			StepResourceDictionary(Battlers);
			StepResourceDictionary(Parallaxes);
			StepResourceDictionary(flashTextures);

			StepResourceDictionary(SElist);
			StepResourceDictionary(BGMlist);
			StepResourceDictionary(BGSlist);
			StepResourceDictionary(MElist);
		}
		private static void StepResourceDictionary(Dictionary<string, Resource> d)
		{
			foreach (var key in d.Keys.ToArray())
			{
				Resource r = d[key];
				r.IncreaseCounter();
				if (r.Counter > scenes_after_release) // Release Resource
				{
					d.Remove(key);
				}
			}
		}
		/// <summary>
		/// Clear all resource dictionaries
		/// </summary>
		public static void Clear()
		{
			ClearResourceDictionary(Faces);
			ClearResourceDictionary(Characters);
			ClearResourceDictionary(Pictures);
			ClearResourceDictionary(Animations);
			ClearResourceDictionary(Battlers);
			ClearResourceDictionary(Parallaxes);

			ClearResourceDictionary(SElist);
			ClearResourceDictionary(BGMlist);
			ClearResourceDictionary(BGSlist);
			ClearResourceDictionary(MElist);
		}
		private static void ClearResourceDictionary(Dictionary<string, Resource> d)
		{
			foreach (var key in d.Keys.ToArray())
			{
				var r = d[key];
				r.IncreaseCounter(); // Release Resource
				if (r.Counter > 1)
				{ d.Remove(key); }
			}
		}
		public static bool PrioritizeLocalContent { set { Content.PrioritizeLocalContent = value; } }
		public static Texture2D TryLoadTexture(string path)
		{
			try
			{
				return Content.Load<Texture2D>(path);
			}
			catch (Exception ex)
			{ // error catcher
				string m = string.Format("++   Texture {0} is missing", path);

				InsightsPool.AddMessage(ex).Parameters["Message"] = m;

				if (path.StartsWith(@"Graphics/Battlers") && !path.StartsWith(@"Graphics/Battlers/Scheletro_01"))
				{ return TryLoadTexture(@"Graphics/Battlers/Scheletro_01"); }
				return TextureMissing;
			}
		}
		private static T TryLoad<T>(string path)
		{
			try
			   { return Content.Load<T>(path); }
			catch
			   { return default(T); }
		}
		/// <summary>
		/// Loads a dictionary; when it cannot be loaded and a fallback (the English one) is given,
		/// that is loaded instead.
		/// </summary>
		public static Common.LocalDictionary LoadDictionary(string name, string fallback = null)
		{
			try { return Content.Load_Binary<Common.LocalDictionary>("", name); }
			catch when (fallback != null) { return Content.Load_Binary<Common.LocalDictionary>("", fallback); }
		}
		private static SoundEffect TryLoadSound(string path)
		{
			if (soundLock)
			{ return null; }
			try
			   { return Content.Load<SoundEffect>(path); }
			catch (Exception)
			{
				string missingpath = Path.Combine(Path.GetDirectoryName(path), "missing");
				try
				   { return Content.Load<SoundEffect>(missingpath); }
				catch { }
			}
			return null;
		}
		private static Song TryLoadSong(string path)
		{
			if (soundLock) { return null; }
			try { return Content.LoadSong(path); }
			catch (Exception)
			{ return null; }
		}
		//
		public static void ClearBattle()
		{
			ClearResourceDictionary(Animations);
			ClearResourceDictionary(Battlers);
		}
		public static void ReleaseSystem(string filename)
		{
			ReleaseFile(Path.Combine("graphics", "system"), filename);
		}
		public static void ReleaseFile(string folder, string filename)
		{
			Resource resource = null;
			SDictionary<string, Resource> resourceDic = null;

			if (folder.StartsWith("Graphics", StringComparison.OrdinalIgnoreCase))
			{
				if (!Dictionaries.TryGetValue(folder.ToLowerInvariant(), out resourceDic))
				{
					return;
				}
				if (resourceDic.TryGetValue(filename + "_0", out resource))
				{
					foreach (var key in resourceDic.Keys.Where(Key => Key.StartsWith(filename)).ToArray())
					{
						resource = resourceDic[key];
						resourceDic.Remove(key);
						resource.Dispose();
					}
				}
			}
			else
			{
				if (!Dictionaries.TryGetValue(folder.ToLowerInvariant(), out resourceDic))
				{
					return;
				}
				if (resourceDic.TryGetValue(filename, out resource))
				{
					resourceDic.Remove(filename);
					resource.Dispose();
				}
			}
		}
		//
		public static void OnGameResumed()
		{
			ReloadDictionary(Faces, "Faces");
			ReloadDictionary(Characters, "Characters");
			ReloadDictionary(Pictures, "Pictures");
			ReloadDictionary(Systems, "System");
			ReloadDictionary(Animations, "Animations");
			ReloadDictionary(Battlers, "Battlers");
			ReloadDictionary(Parallaxes, "Parallaxes");
			ReloadFDictionary(Fonts, "Font");
		}
		private static void ReloadFDictionary(Dictionary<string, Resource> Dic, string path)
		{
			foreach (string key in Dic.Keys)
			{
				if (key != "")
				{
					Content.ReloadAsset<SpriteFont>("Graphics/" + path + "/" + key, Dic[key].GetAsFont());
				}
			}
		}
		private static void ReloadDictionary(Dictionary<string, Resource> Dic, string path)
		{
			foreach (string key in Dic.Keys)
			{
				if (key != "")
				{
					Resource resource = Dic[key];
					if (resource.hue == 0)
					{
						Content.ReloadAsset<Texture2D>("Graphics/" + path + "/" + resource.filename,
							resource.GetAsTexture());
					}
				}
			}
		}
		/// <summary>
		/// Forgets every loaded sound, so the next play loads the files again.
		/// </summary>
		public static void ClearAudio()
		{
			SElist.Clear();
			MElist.Clear();
			BGMlist.Clear();
			BGSlist.Clear();
		}
		/// <summary>
		/// Releases everything cached when the game closes; initialize starts it again.
		/// </summary>
		public static void destroy()
		{
			if (Dictionaries != null)
				foreach (var d in Dictionaries.Values) { d.Clear(); }
			AnimatiOnes = null;
			MC.Dispose(TextureMissing);
			TextureMissing = null;
			Content = null;
			Device = null;
			SpriteBatch = null;
		}
		public static void MEMCLR()
		{
#if DEBUG
			Console.WriteLine("clearing resources");
#endif
			ClearResourceDictionary(Faces);
			ClearResourceDictionary(Characters);
			ClearResourceDictionary(Systems);
			ClearResourceDictionary(Pictures);
			ClearResourceDictionary(Animations);
			ClearResourceDictionary(Battlers);
			ClearResourceDictionary(Parallaxes);

			ClearResourceDictionary(SElist);
			ClearResourceDictionary(BGMlist);
			ClearResourceDictionary(BGSlist);
			ClearResourceDictionary(MElist);

			Content.Unload();
			ClearAudio();
			Fonts.Clear();
#if DEBUG
			Console.WriteLine("clear done");
#endif
		}
	}
}
