/*
 * File store on a disk folder. Every relative name goes through getWinPath, which joins it to
 * override_base_folder when set, otherwise to base_folder, plus subPath; the System.IO File and
 * Directory calls then work on that full path. The constructor makes the base folder, and if that
 * fails the error is swallowed, Initialized stays false, and CreateFile and BeginStorageAccess try
 * again. Listings are turned back into names relative to the folder searched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RPGVista.Common.Utility;
using System.IO;


public class FileManager_StorageFolder : FileManager
{
	public string subPath;
	/// <summary>
	/// A null or empty base means the working directory. GetFullPath fixes it as an absolute path
	/// when this runs, so a later change of working directory does not move the store.
	/// </summary>
	public virtual void setBaseFolder(string rootedBase)
	{
		if (string.IsNullOrEmpty(rootedBase)) rootedBase = ".";
		base_folder = System.IO.Path.GetFullPath(rootedBase);
		initialize();
    }
    
    /// <summary>
    /// Any exception leaves initialized false so a later call can retry. base_folder is already
    /// absolute, so getWinPath passes it through unchanged.
    /// </summary>
    void initialize()
    {    
        try
        {
            if (!Directory.Exists(base_folder)) CreateDirectory(base_folder);
            initialized = true;
        }
        catch(Exception ex)
        {
            
        }
    }

    bool initialized = false;
	bool IsCloudStoredFolder = false;
	protected string base_folder = ".";
	/// <summary>
	/// When set, it replaces base_folder in every path getWinPath builds, though initialize still
	/// checks only base_folder.
	/// </summary>
	public string override_base_folder = null;

	public FileManager_StorageFolder(string base_folder, bool isCloudStored)
    {
		IsCloudStoredFolder = isCloudStored;
		saveMethod = SaveMethod.STORAGEFOLDER;
		setBaseFolder(base_folder);
	}

	public override Stream OpenStreamRead(string name)
	{
		Stream s = File.OpenRead(getWinPath(name));
		return s;
	}

	public override Stream OpenStreamWrite(string relative_name, FileMode mode)
	{
		Stream s;
		var name = getWinPath(relative_name);
		string dn = Path.GetDirectoryName(name);
		if (dn != null && dn.Length > 0 && !Directory.Exists(dn)) Directory.CreateDirectory(dn);
		// Truncate opens an existing file and throws when the file is missing. Every other mode
		// goes through CreateFile, which makes or replaces the file, so Append or Open act like
		// Create.
		if (mode == FileMode.Truncate)
			s = File.Open(name, FileMode.Truncate);
		else
			s = CreateFile(relative_name);
		return s;
	}

	public override string[] GetDirs(string name)
	{
		// name is used as the match pattern over the full paths of the folders directly under the
		// root, not as a folder to search.
		string root = getWinPath("");
		if(System.IO.Directory.Exists(root))
			return FindFilesPatternToRegex.FindFilesEmulator(name, new List<string>(System.IO.Directory.GetDirectories(getWinPath(""))));
		else
			return new string[0];
	}

	public override string[] GetSubfolders(string name, bool recursive)
	{
		var rooted_base = getWinPath(name);
		// AllDirectories always walks the whole tree, so recursive has no effect. Each full path
		// loses the base prefix and its separators, so "/data/save/a/b" under "/data/save" becomes
		// "a/b".
		string[] tmp2 = System.IO.Directory.GetDirectories(rooted_base, "*", System.IO.SearchOption.AllDirectories);
		string[] result = tmp2.Select(s => s.Remove(0, rooted_base.Length).Trim('\\', '/')).ToArray();
		return result;
	}

	public override string[] GetFiles(string path, string pattern)
	{
		string root = getWinPath("");
		if (System.IO.Directory.Exists(root))
		{
			// Only files directly in the folder are listed, and each full path is cut down to its
			// name before the pattern filter. A missing root gives an empty array, while a missing
			// subfolder makes Directory.GetFiles throw.
			var tmp = new List < string >(System.IO.Directory.GetFiles(getWinPath(path)));
			var rootname = getWinPath(path);
			var tmp2 = tmp.ConvertAll<string>(s => s.Replace("//", "/").Remove(0, rootname.Length).Trim('\\', '/'));

			return FindFilesPatternToRegex.FindFilesEmulator(pattern, tmp2);
		}
		else
			return new string[0];
	}

	/// <summary>
	/// Rooted paths pass through unchanged. GetFullPath resolves "." and ".." segments, so with
	/// base "/data/save" and no subPath, "./slots/a.rvdata" becomes "/data/save/slots/a.rvdata".
	/// </summary>
	public override string getWinPath(string path)
	{
		if (!Path.IsPathRooted(path))
			path = Path.GetFullPath(Path.Combine(new string[] {
				override_base_folder??base_folder,subPath??"",path  }));

		return path;
	}


	public override bool Initialized { get { return initialized; } }

	/// <summary>
	/// Retries the base folder setup if it failed before, as CreateFile does.
	/// </summary>
	public override void BeginStorageAccess(StorageAccessRequest request, bool backup)
	{
		if (!initialized) initialize();
		base.BeginStorageAccess(request, backup);
	}

	public override void DeleteAll()
	{
		var root = getWinPath("");
		if (!Directory.Exists(root)) return;
		foreach (var f in Directory.GetFiles(root)) File.Delete(f);
		foreach (var d in Directory.GetDirectories(root)) Directory.Delete(d, true);
	}

	public override void CleanUp()
	{

	}

	public override bool FileExists(string filename)
	{
		return File.Exists(getWinPath(filename));
	}

	public override void DeleteFile(string target_filename)
	{
		if (!FileExists(target_filename)) return;
		File.Delete(Path.Combine(new string[] { getWinPath(target_filename) }));
	}

	protected override void DirectoryRecursiveActionFiles(string dirname, Action<string> par)
	{
		foreach (string dir in Directory.GetDirectories(getWinPath(dirname)))
			this.DirectoryRecursiveActionFiles(dirname + "/" + Path.GetFileName(dir), par);

		foreach (string f in Directory.GetFiles(getWinPath(dirname)))
			par(dirname + "/" + Path.GetFileName(f));
	}

	/// <summary>
	/// Only the direct subfolders are reported, so GetAllFiles reaches just one level below the
	/// root in this store.
	/// </summary>
	protected override void DirectoryRecursiveActionDirs(string dirname, Action<string> par)
	{
		foreach (string dir in Directory.GetDirectories(getWinPath(dirname)))
			par(dirname + "/" + Path.GetFileName(dir));
	}

	public override void DeleteDirectory(string dirname)
	{
		if (!DirectoryExists(dirname)) return;

		Directory.Delete(getWinPath(dirname), true);
	}


	public override bool FileFromStream(string relative_filename, Stream stream)
	{
		if (!DirectoryExists(System.IO.Path.GetDirectoryName(relative_filename))) CreateDirectory(Path.GetDirectoryName(relative_filename));

		using (var ofs = CreateFile(relative_filename))
		{
			stream.CopyTo(ofs);
		}

		return true;
	}

	public override bool DirectoryExists(string directoryName)
	{
		if (directoryName.Length == 0 || directoryName == "." || directoryName == "") return true;
		directoryName = getWinPath(directoryName);
		return Directory.Exists(directoryName);
	}

	public override void CreateDirectory(string directoryName)
	{
		Directory.CreateDirectory(getWinPath(directoryName));
	}

	public override System.IO.Stream CreateFile(string entryFileName)
	{
		if(!initialized)            
        initialize();
		if (!DirectoryExists(System.IO.Path.GetDirectoryName(entryFileName))) CreateDirectory(System.IO.Path.GetDirectoryName(entryFileName));
		var path = getWinPath(entryFileName);
		// File.Create replaces an existing file; 4096 is the buffer size.
		var s= File.Create(path,4096);
		return s;
	}

	public override DateTimeOffset GetLastWriteTime(string filename)
	{
	    return System.IO.File.GetLastWriteTime(getWinPath(filename));
	}

	public override long GetFileSize(string filename)
	{
	    // A leading '/' is trimmed so the name is not taken as rooted and still resolves under the
	    // base folder. FileInfo.Length throws when the file is missing.
	    System.IO.FileInfo info = new System.IO.FileInfo(getWinPath(filename.TrimStart('/')));


	    return info.Length;
	}

	public override void RenameFile(string original_filename, string backup_name, bool overwrite)
	{
		// The backup's folder, such as "saves_isobackup" from transferFilesTo, is made first.
		if (!DirectoryExists(System.IO.Path.GetDirectoryName(backup_name))) CreateDirectory(System.IO.Path.GetDirectoryName(backup_name));
		if (FileExists(backup_name))
			if (overwrite)
				DeleteFile(backup_name);

		// A missing original is silently skipped. An existing backup with overwrite false makes
		// File.Move throw.
		if (FileExists(original_filename))
			File.Move(getWinPath(original_filename),getWinPath(backup_name));
	}

}
