/*
 * File store on the user's isolated storage for the application, reached through one
 * IsolatedStorageFile opened in the constructor. Names are passed to it unchanged, since
 * getWinPath returns its argument, and folders are made on demand before a file is created or
 * written. Listing methods return names relative to the folder searched. The recursive walkers
 * hand '/'-joined paths to a callback, which DeleteDirectory uses to empty a folder before
 * removing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.IsolatedStorage;

public class FileManager_IsolatedStorage : FileManager
{
	public IsolatedStorageFile storage_isolated;

	public FileManager_IsolatedStorage()
	{
        saveMethod = SaveMethod.ISOLATEDSTORAGE;
        storage_isolated = GetIsolatedStore();
	}

	public static IsolatedStorageFile GetIsolatedStore()
	{
		return IsolatedStorageFile.GetUserStoreForApplication();
	}

	public override Stream OpenStreamRead(string name)
	{
		// FileMode.Open throws when the file is missing. FileShare.None makes any second open of
		// the same file fail until this stream is closed.
		IsolatedStorageFileStream ins = new IsolatedStorageFileStream(name, FileMode.Open, FileAccess.Read, FileShare.None, storage_isolated);
		return ins;
	}

	public override Stream OpenStreamWrite(string name, FileMode mode)
	{
		if (!storage_isolated.DirectoryExists(Path.GetDirectoryName(name))) storage_isolated.CreateDirectory(Path.GetDirectoryName(name));
		Stream s = new IsolatedStorageFileStream(name, mode, FileAccess.Write, FileShare.None, storage_isolated);
		return s;
	}

	public override string[] GetDirs(string name)
	{
		return storage_isolated.GetDirectoryNames(name);
	}

	public override string[] GetSubfolders(string name, bool recursive)
	{
		var rooted_base = getWinPath(name);
		// The root is listed with the overload that takes no pattern; any other folder is searched
		// with "folder\*".
		string[] tmp2 = (rooted_base == "" || rooted_base == ".") ? storage_isolated.GetDirectoryNames() : storage_isolated.GetDirectoryNames(Path.Combine(rooted_base, "*"));
		// Strips surrounding backslashes so the names are relative; only one
		// level is listed and recursive is ignored.
		string[] result = tmp2.Select(s => s.Trim('\\')).ToArray();
		return result;
	}

	public override string[] GetFiles(string path, string pattern)
	{
		var searchpattern = storage_isolated.GetFileNames();
		
		// At the root the pattern applies directly. A subfolder must exist, loses a leading "./"
		// and is combined with the pattern; a missing one yields an empty array.
		if (path == "" || path == ".") searchpattern = storage_isolated.GetFileNames(pattern);
		else
		{
			if (storage_isolated.DirectoryExists(path))
			{
				if (path.StartsWith("./")) path = path.Substring(2);

				searchpattern = storage_isolated.GetFileNames(Path.Combine(path, pattern));
			}
			else searchpattern = new string[0];
		}

		return searchpattern;
	}

	/// <summary>
	/// Isolated storage names are already relative to the store, so nothing is resolved.
	/// </summary>
	public override string getWinPath(string path)
	{
		return path;
	}

	public override bool FileExists(string filename)
	{
		return storage_isolated.FileExists(filename);
	}

	public override void DeleteFile(string target_filename)
	{
		// A missing file is a no-op rather than an error.
		if (!FileExists(target_filename)) return;

		storage_isolated.DeleteFile(target_filename);
	}

	protected override void DirectoryRecursiveActionFiles(string dirname, Action<string> par)
	{
		// Works depth first: each subfolder's files are passed to par before this folder's own
		// files.
		foreach (string dir in storage_isolated.GetDirectoryNames(dirname + "/*"))
			this.DirectoryRecursiveActionFiles(dirname + "/" + dir, par);

		foreach (string f in storage_isolated.GetFileNames(dirname + "/*"))
			par(dirname + "/" + f);
	}
	/// <summary>
	/// Visits every folder below dirname deepest first and calls par on a child only after its
	/// subtree, so a delete callback only meets folders already emptied. Root children are recursed
	/// as "saves" but reported to par as "./saves".
	/// </summary>
	protected override void DirectoryRecursiveActionDirs(string dirname, Action<string> par)
	{
		if (!storage_isolated.DirectoryExists(dirname)) return;
		string[] items = null;

		if (dirname != "" && dirname != ".")
		{
			items = storage_isolated.GetDirectoryNames(dirname + "/*");
		}
		else
		{
			items = storage_isolated.GetDirectoryNames();
		}

		foreach (string dir in items)
		{
			if (dirname == "." || dirname == "")
				DirectoryRecursiveActionDirs(dir, par);
			else
				DirectoryRecursiveActionDirs(dirname + "/" + dir, par);
			par(dirname + "/" + dir);

		}
	}

	/// <summary>
	/// Files are removed first, then subfolders deepest first, then the folder itself, because
	/// IsolatedStorageFile.DeleteDirectory removes only empty folders.
	/// </summary>
	public override void DeleteDirectory(string dirname)
	{
		if (!DirectoryExists(dirname)) return;
		DirectoryRecursiveActionFiles(dirname, f => { storage_isolated.DeleteFile(f);});
		DirectoryRecursiveActionDirs(dirname, f => {  storage_isolated.DeleteDirectory(f);});

		storage_isolated.DeleteDirectory(dirname);
	}


	public override bool FileFromStream(string target_filename, Stream stream)
	{
		if (!DirectoryExists(Path.GetDirectoryName(target_filename))) CreateDirectory(Path.GetDirectoryName(target_filename));

		// CreateFile replaces any existing file; the method either returns true or throws.
		using (IsolatedStorageFileStream ofs = storage_isolated.CreateFile(target_filename))
		{
			stream.CopyTo(ofs);
		}

		return true;
	}

	public override bool DirectoryExists(string directoryName)
	{
		// An empty name or "." is the store root, which always exists.
		if (directoryName.Length == 0 || directoryName == "." || directoryName == "") return true;
		return storage_isolated.DirectoryExists(directoryName);
	}

	public override void CreateDirectory(string directoryName)
	{
		storage_isolated.CreateDirectory(directoryName.TrimEnd('/'));
	}

	public override System.IO.Stream CreateFile(string entryFileName)
	{
		if (!DirectoryExists(System.IO.Path.GetDirectoryName(entryFileName))) CreateDirectory(System.IO.Path.GetDirectoryName(entryFileName));
		return storage_isolated.CreateFile(entryFileName);
	}

	public override DateTimeOffset GetLastWriteTime(string filename)
	{
		return storage_isolated.GetLastWriteTime(filename);
	}

	public override long GetFileSize(string filename)
	{
		// The file is opened only to read its length; FileMode.Open throws when the file is
		// missing.
		using (var f = storage_isolated.OpenFile(filename, FileMode.Open))
		{
			return f.Length;
		}
	}

	public override void RenameFile(string original_filename, string backup_name, bool overwrite)
	{
		// With overwrite false an existing backup stays, and MoveFile then throws because the
		// target exists.
		if (FileExists(backup_name))
			if(overwrite)
				DeleteFile(backup_name);
		
		storage_isolated.MoveFile(original_filename,backup_name);
	}


	public override void DeleteAll()
	{
		// Root files go first, then each top-level folder through DeleteDirectory, which empties
		// it before removing it.
		foreach (var f in storage_isolated.GetFileNames()) storage_isolated.DeleteFile(f);
		foreach (var d in storage_isolated.GetDirectoryNames()) DeleteDirectory(d);
	}

	public override void CleanUp()
	{

	}
}
