/*
 * Abstract file store that works on names relative to its root. Subclasses supply the primitives
 * to open, create, list, rename and delete files, and the base class builds the shared operations
 * on top of them. Reads and writes of IBinarizable records go through a MemoryStream, so
 * serialization runs in memory and the store stream is held only for the copy. BeginStorageAccess
 * and EndStorageAccess bracket a batch of these calls. transferFilesTo combines GetAllFiles,
 * GetLastWriteTime, RenameFile and CreateFile to move every file of one store into another,
 * keeping the newer copy at the original path.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.Dynamic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;

public abstract class FileManager
{
	/// <summary>
	/// Write-only; each subclass constructor shown sets it to its own kind of store.
	/// </summary>
	protected SaveMethod saveMethod
	{
		set
		{
			_saveMethod = value;
		}
	}

	private SaveMethod _saveMethod = SaveMethod.NOTSET;

	public abstract Stream OpenStreamRead(string name);
	public abstract Stream OpenStreamWrite(string name, FileMode mode);

	/// <summary>
	/// The returned reader wraps the store stream, so disposing the reader closes the file.
	/// </summary>
	public BinaryReader OpenStreamBinaryRead(string name)
	{
		var s = OpenStreamRead(name);
		return new BinaryReader(s);
	}

	string loremipsum = @"
Lorem ipsum dolor sit amet, consectetur adipiscing elit. Cras luctus, massa sit amet auctor ultrices, orci dui porttitor mi, nec fermentum enim turpis id leo. Ut vitae ante ut velit euismod aliquet. Suspendisse potenti. Vivamus id arcu ex. Nam egestas interdum pharetra. Proin tristique nec nunc eu eleifend. In ac posuere nisi. Vivamus auctor erat purus, vitae eleifend velit porta quis. Pellentesque pellentesque imperdiet convallis. In aliquet tellus orci, ac consectetur leo ullamcorper eget. Aliquam tincidunt, massa eget volutpat auctor, metus ex euismod purus, ut feugiat erat tortor aliquam lacus. Aenean ac mattis turpis.

Class aptent taciti sociosqu ad litora torquent per conubia nostra, per inceptos himenaeos. Etiam maximus urna augue, ut tristique diam vehicula id. Integer vitae tincidunt lacus. Vestibulum elementum at nunc id euismod. Donec sit amet posuere massa. Proin aliquam at risus eget egestas. Sed id ornare justo, ac gravida mauris. Integer ac iaculis velit. Suspendisse consequat ipsum vel dui molestie, sed ultricies nunc laoreet. Curabitur vel dapibus purus. Etiam ac euismod lectus. Etiam mollis id lorem eget rutrum.

Vestibulum odio lacus, tincidunt sed nulla quis, ultricies iaculis augue. Morbi finibus, nibh id fringilla mollis, erat risus auctor massa, at imperdiet nisl lectus eget eros. Phasellus varius velit diam, sit amet pulvinar erat tincidunt in. Mauris luctus magna volutpat nulla varius, et volutpat leo condimentum. Proin gravida ex non nisl sollicitudin mattis. Morbi quis mattis massa. Sed nec sagittis elit. Quisque tempor tempor finibus. Phasellus non sem aliquam, tempor eros eu, mollis lectus. Sed a dui turpis. Etiam diam tortor, blandit sed massa et, imperdiet iaculis ante. Curabitur sagittis quam at ligula cursus tristique. Nunc consequat vestibulum suscipit.

Vestibulum ut lectus non nisl bibendum cursus. Nulla pretium elit vel metus hendrerit iaculis. Pellentesque tempor, elit sit amet pulvinar aliquam, metus velit ullamcorper ex, quis ornare diam mi at eros. Nam pellentesque dui eu elit tristique, ut hendrerit nisi pharetra. Fusce vitae leo dignissim, blandit nunc sit amet, feugiat dui. Proin nec risus eget libero semper rhoncus. Nam nec tellus nulla. Fusce maximus turpis tortor, non placerat sapien elementum sed. Nulla facilisi. Suspendisse potenti. Phasellus nec feugiat mauris. Duis scelerisque nibh quis lacus sodales sagittis. Cras commodo laoreet fringilla. Aliquam et egestas tellus. Maecenas placerat nisi ex, at tempus sem convallis sit amet. Vivamus volutpat diam sed pharetra vehicula.

Donec dolor nisl, sagittis vitae posuere a, fringilla sit amet est. Aliquam erat volutpat. Curabitur varius ipsum magna, nec venenatis quam egestas eget. Nunc imperdiet blandit velit a dapibus. Duis nulla sem, vestibulum sit amet ullamcorper ac, egestas in neque. Aenean gravida lorem dui, non viverra turpis sagittis in. Phasellus vel vestibulum nisl. Duis maximus nunc eu mi mollis venenatis. Nam ex ligula, feugiat et bibendum at, ullamcorper a risus. Fusce viverra sem sed velit laoreet, efficitur ultricies nulla venenatis. Nullam eu vestibulum nisl. Pellentesque nec tortor luctus, molestie ante eu, efficitur sapien. ";

	/// <summary>
	/// Loads the whole file into memory and closes the store stream before returning, so the file
	/// is not held open while it is parsed. The (int) cast sizes the buffer from Length, so the
	/// store stream must report its length.
	/// </summary>
	public BinaryReader OpenStreamBinaryReadMemory(string name)
	{
		MemoryStream myms = null;
		using (Stream s = OpenStreamRead(name))
		{
			myms = new MemoryStream((int)s.Length);
			s.CopyTo(myms);
		}
		// CopyTo leaves the position at the end; rewinding lets the reader start at the first
		// byte.
		myms.Position = 0;
		return new BinaryReader(myms);
	}

	/// <summary>
	/// FileMode.Create makes a new file or truncates an existing one.
	/// </summary>
	public Stream OpenStreamWrite(string name)
	{
		return OpenStreamWrite(name, FileMode.Create);
	}


	/// <summary>
	/// True once the store can be used; stores that can fail to open override it.
	/// </summary>
	public virtual bool Initialized { get { return true; } }

	/// <summary>
	/// Brackets a batch of reads and writes (a save, a restore). Folder and isolated stores stay
	/// open, so a batch only needs the store to be ready. backup says the batch changes what the
	/// device backs up; the system backs the save folder up on its own.
	/// </summary>
	public virtual void BeginStorageAccess(StorageAccessRequest request, bool backup)
	{
		if (!Initialized) throw new IOException("Storage is not ready for " + request);
	}

	/// <summary>
	/// Every stream of the batch was closed by its user, so nothing is left open to release.
	/// </summary>
	public virtual void EndStorageAccess(StorageAccessRequest request, bool backup)
	{
	}

	/// <summary>
	/// Copies a file into the store. A rooted source names a file outside the store (e.g. a log).
	/// </summary>
	public void CopyFile(string source, string target)
	{
		// The target is made through CreateFile, which replaces any file already at that name.
		using (Stream s1 = Path.IsPathRooted(source) ? File.OpenRead(source) : OpenStreamRead(source))
		using (Stream s2 = CreateFile(target))
		{
			s1.CopyTo(s2);
		}
	}

	/// <summary>
	/// Deletes every file and folder of the store, leaving it empty.
	/// </summary>
	public abstract void DeleteAll();

	/// <summary>
	/// The whole file, or null when it does not exist.
	/// </summary>
	public byte[] getBytes(string name)
	{
		if (!FileExists(name)) return null;
		using (var s = OpenStreamRead(name))
		using (var ms = new MemoryStream())
		{
			s.CopyTo(ms);
			return ms.ToArray();
		}
	}

	/// <summary>
	/// A picture saved in the store, named with or without its ".png"; null when there is none.
	/// </summary>
	public Texture2D LoadPng(string name, GraphicsDevice device)
	{
		// The exact name is tried first, so "portrait" falls back to "portrait.png" only when no
		// file named "portrait" exists.
		if (!FileExists(name)) name += ".png";
		if (!FileExists(name)) return null;
		using (var s = OpenStreamRead(name))
			return Texture2D.FromStream(device, s);
	}

	public abstract string[] GetDirs(string name);
	public abstract string[] GetSubfolders(string name, bool recursive);
	public abstract string[] GetFiles(string path, string pattern);

	public abstract string getWinPath(string path);

	public abstract void CleanUp();

	public abstract bool FileExists(string filename);
	public abstract void DeleteFile(string target_filename);
	protected abstract void DirectoryRecursiveActionFiles(string dirname, Action<string> par);
	protected abstract void DirectoryRecursiveActionDirs(string dirname, Action<string> par);
	public abstract void DeleteDirectory(string dirname);
	public abstract bool FileFromStream(string target_filename, Stream stream);
	public abstract bool DirectoryExists(string directoryName);
	public abstract void CreateDirectory(string directoryName);
	public abstract Stream CreateFile(string entryFileName);
	public abstract DateTimeOffset GetLastWriteTime(string filename);
	public abstract long GetFileSize(string filename);
	public void RenameFile(string original_filename, string backup_name)
	{
		RenameFile(original_filename, backup_name, false);
	}
	public abstract void RenameFile(string original_filename, string backup_name, bool overwrite);

	/// <summary>
	/// Moves every file of this store into fm2 at the same relative path, deleting each source file
	/// once it has been copied.
	/// </summary>
	public void transferFilesTo(FileManager fm2)
	{
		var allfiles = GetAllFiles();

		// A target Options.rvdata written within the last five minutes is deleted, so the copy
		// from this store takes its place instead of going to the backup folder.
		if (fm2.FileExists("Options.rvdata") && FileExists("Options.rvdata"))
		{
			if (fm2.GetLastWriteTime("Options.rvdata") > (DateTime.Now - TimeSpan.FromMinutes(5)))
				fm2.DeleteFile("Options.rvdata");
		}

		foreach (var filename in allfiles)
		{
			try
			{
				var abs_filename = filename;
				var filesize = GetFileSize(abs_filename);

				// Rebuilds the relative path from its folder and file name, so the folder part can
				// take the backup suffix below.
				string _target_filename = System.IO.Path.GetFileName(filename);
				string _target_directory = System.IO.Path.GetDirectoryName(filename);
				var target_filename = System.IO.Path.Combine(_target_directory, _target_filename);

				// On a clash the newer copy keeps the original path. If fm2's file is newer, this
				// store's file goes to "<folder>_isobackup" instead; otherwise fm2's file is moved
				// there first. For "saves/slot1" the backup path is "saves_isobackup/slot1", and
				// for a root file the folder is just "_isobackup".
				if (fm2.FileExists(target_filename))
				{
					if (fm2.GetLastWriteTime(target_filename) > GetLastWriteTime(abs_filename))
					{
						_target_directory += "_isobackup";
						target_filename = System.IO.Path.Combine(_target_directory, _target_filename);
					}
					else
					{
						fm2.RenameFile(target_filename, System.IO.Path.Combine(_target_directory+"_isobackup", _target_filename));
					}
				}

				using (var s1 = OpenStreamRead(abs_filename))
				using (var s2 = fm2.CreateFile(target_filename))
				{
					s1.MyCopyTo(s2);
				}

				// The source is deleted only after both copy streams are closed. Any exception on
				// the way lands in the catch and leaves the file in this store.
				DeleteFile(filename);
			}
			catch (Exception e)
			{
				continue;
			}
		}
	}

	public void writeToFile(string name, IBinarizable item) //save item to file
	{
		// The record is serialized into memory before OpenStreamWrite truncates the file, so a
		// binary_write that throws leaves the existing file untouched. 256 KB is only the starting
		// capacity.
		using (MemoryStream ms = new MemoryStream(1024*256))
		{
			BinaryWriter bw = new BinaryWriter(ms);
			item.binary_write(bw);
			ms.Position = 0;
			using (var s = OpenStreamWrite(name))
				ms.CopyTo(s);
		}
	}

	public void writeToFile(string name, byte[] bytes)
	{
		using (var s = OpenStreamWrite(name))
			s.Write(bytes, 0, bytes.Length);
	}

	public void writeTextToFile(string name, string text)
	{
		using (var s = OpenStreamWrite(name))
		using (var sw = new StreamWriter(s))
		{
			// Disposing the StreamWriter flushes it and closes s; its default encoding is UTF-8
			// without a byte order mark.
			sw.Write(text);
		}

	}

	public T readFromFile<T>(string name) where T : IBinarizable, new()
	{
		// binary_read runs on an in-memory copy. Both streams are disposed as the method returns,
		// so binary_read must read everything it needs before then.
		T item = new T();
		using (var s = OpenStreamRead(name))
		using (MemoryStream ms = new MemoryStream(1024 * 256))
		{
			s.CopyTo(ms);
			ms.Position = 0;
			BinaryReader br = new BinaryReader(ms);
			item.binary_read(br);
			return item;
		}
	}


	public string[] GetAllFiles()
	{
		// Root files are taken as GetFiles returns them. Files below the root get "folder/name"
		// paths built from the folders DirectoryRecursiveActionDirs visits, so how deep the
		// listing reaches depends on the subclass.
		var rootFiles = new List<string>(GetFiles(".", "*"));

		DirectoryRecursiveActionDirs(".", dirname =>
		{
			foreach (var f in GetFiles(dirname, "*"))
			{
				// Backslashes become '/' and a leading "./" is dropped, so "./saves" plus "slot1"
				// gives "saves/slot1".
				var fname = System.IO.Path.Combine(dirname, f).Replace('\\', '/');
				if (fname.StartsWith("./")) fname = fname.Substring(2);
				rootFiles.Add(fname);
			}
		});

		return rootFiles.ToArray();
	}
}
