/*
 * A content manager that passes every load through MC.preRegister and MC.register. Custom binary
 * assets come from .bin files, read either from the FileTools content store or through
 * XnaExtensions. OpenStream picks where a stream comes from: local assets first when
 * PrioritizeLocalContent is set, then a cloud-sync file if one exists, then the base manager.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace RPG
{
	public class MyContentManager : ContentManager
	{
		private bool disposed = false;
		private bool preferCloudSync;
		public bool PrioritizeLocalContent;
		/// <summary>
		/// Constructs a new platform specific ContentManager. 
		/// </summary>
		public MyContentManager(IServiceProvider serviceProvider, string rootDirectory, bool prefer_cloudsync) : base(serviceProvider, rootDirectory)
		{
			preferCloudSync = prefer_cloudsync;
		}
		~MyContentManager()
		{
			if (!disposed)
			{ Dispose(true); }
		}
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			disposed = true;
		}
		/// <summary>
		/// Loads an asset that has been processed by the Content Pipeline.
		/// </summary>
		public override T Load<T>(string assetName)
		{
			MC.preRegister();
			// The callback ReadAsset gets for each disposable asset does nothing, so this manager
			// keeps no record of them.
			T result = ReadAsset<T>(assetName, IgnoreDisposableAsset);
			MC.register(result, assetName);
			return result;
		}
		public T Load_Binary<T>(string folder, string assetName) where T : IBinarizable, new()
		{
			MC.preRegister();
			assetName = Path.Combine(folder, assetName);
			T result;
			// With folder "Maps" and asset "0/Map001", the path is
			// RootDirectory/Maps/0/Map001.bin. The file store is used only when cloud sync is
			// preferred and that file exists.
			string path = Path.Combine(RootDirectory ?? "", assetName + ".bin");
			if (preferCloudSync && FileTools.Content.FileExists(path))
			{
				result = Load_Roaming_Binary<T>(path);
			}
			else
			{
				result = XnaExtensions.Content_Load_Binary1<T>(assetName);
			}

			MC.register(result, assetName);
			return result;
		}
		public T[] Load_BinaryA<T>(string folder, string assetName) where T : IBinarizable, new()
		{
			MC.preRegister();
			assetName = Path.Combine(folder, assetName);
			T[] result;
			string path = Path.Combine(RootDirectory ?? "", assetName + ".bin");
			if (preferCloudSync && FileTools.Content.FileExists(path))
			{
				result = Load_Roaming_BinaryA<T>(path);
			}
			else
			{
				result = XnaExtensions.Content_Load_Binary_D2<T>(assetName);
			}

			MC.register(result, assetName);
			return result;
		}

		public static T Load_Roaming_Binary<T>(string filename) where T : IBinarizable, new()
		{
			using (BinaryReader reader = FileTools.Content.OpenStreamBinaryReadMemory(filename))
			{
				var result = new T();
				result.binary_read(reader);
				return result;
			}
		}
		/// <summary>
		/// Layout: an Int32 count, then one Boolean per slot. True is followed by the object's
		/// data. False leaves the slot at default, so flags true,false,true give a filled, empty,
		/// filled array.
		/// </summary>
		public static T[] Load_Roaming_BinaryA<T>(string filename) where T : IBinarizable, new()
		{
			using (BinaryReader reader = FileTools.Content.OpenStreamBinaryReadMemory(filename))
			{
				int c = reader.ReadInt32();
				T[] result = new T[c];
				for (int i = 0; i < c; i++)
				{
					if (reader.ReadBoolean())
					{
						result[i] = new T();
						result[i].binary_read(reader);
					}
				}
				return result;
			}
		}
		/// <summary>
		/// ... Follow Mono Game
		/// https://github.com/mono/MonoGame/blob/2a64566e87fb14ef7e1fcf6be93fe78314085cdb/MonoGame.Framework/Content/ContentManager.cs
		/// protected override Stream OpenStream(string assetName) ...
		/// </summary>
		protected override Stream OpenStream(string assetName)
		{
			// Search in Cloud Sync
			string filename = assetName;
			string fileornot = assetName;
			// An asset with an extension is opened as given. Without one, its fallback name drops
			// the extension and any leading dot. For "Graphics/eve" with root "Content", filename
			// becomes Content/Graphics/eve.xnb.
			if (Path.HasExtension(assetName))
			{
				fileornot = Path.ChangeExtension(assetName, null);
				if (fileornot.StartsWith("."))//Linux
				fileornot = fileornot.Substring(1);
			}
			else
			{ filename = Path.Combine(RootDirectory, assetName + ".xnb"); }
			//
			if (PrioritizeLocalContent)
			{
				try
				{
					string success = filename;
					if(success.StartsWith("."))//Linux
					success = success.Substring(1);
					// Strips the root folder and its separator, so the base manager gets a
					// root-relative name such as Graphics/eve.xnb. A ContentLoadException here
					// falls through to the later sources.
					if (success.StartsWith(RootDirectory))
					{ success = success.Substring(RootDirectory.Length + 1); }
					return base.OpenStream(success);
				}
				catch (ContentLoadException)
				{ /* Do Nothing */ }
			}
			//
			if (preferCloudSync && FileTools.Content.FileExists(filename))
			{ return FileTools.Content.OpenStreamRead(filename); }
			// Search in Local Assets
			return base.OpenStream(fileornot);
		}
		private void IgnoreDisposableAsset(IDisposable disposable) { }
		/// <summary>
		/// Exposes the base reload as internal, so Cache.OnGameResumed can refill existing texture
		/// and font objects in place.
		/// </summary>
		internal new void ReloadAsset<T>(string path, T asset)
		{
			base.ReloadAsset<T>(path, asset);
		}
		internal Song LoadSong(string path)
		{
			// Goes through Load, so songs are registered and located like every other asset.
			return Load<Song>(path);
		}
	}
}
