/*
 * Extracts and packs zip archives with SharpZipLib, reading and writing every file through the
 * inherited FileManager. Extraction makes two passes: one sums entry sizes for progress, and the
 * other copies each file entry that is not ignored and cannot climb above the target root,
 * optionally swapping its top folder for overrideRoot. Progress ends at 1 on success or -1 on any
 * exception, and the exception is not rethrown. Packing writes named files, or the files of named
 * folders, into a new archive.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

public class ZipManager_SharpZipLib : ZipManager {
	
	public ZipManager_SharpZipLib(FileManager fileManager) : base(fileManager) {}

	public override void extractFile(string archiveFilenameIn, string overrideRoot, List<string> ignore_files) {
		ZipFile zf = null;
		System.IO.Stream st = null;
		try {
			longOperationState = 0;
			st = fileManager.OpenStreamRead(archiveFilenameIn);
			zf = new ZipFile(st);

			long totalSize = 0;
			foreach (ZipEntry entry in zf) {
				// Matching uses only the file name, so one listed name skips that file in every
				// folder.
				if(ignore_files == null || !ignore_files.Contains(Path.GetFileName(entry.Name))) {
					totalSize += entry.Size;
				}
			}

			long progress = 0;
			foreach (ZipEntry zipEntry in zf) {
				if (!zipEntry.IsFile) {
					continue;		// Ignore directories
				}
				if(ignore_files != null && ignore_files.Contains(Path.GetFileName(zipEntry.Name))) {
					continue;
				}
				String entryFileName = zipEntry.Name.Replace("\\", "/");
				if (!StaysInsideRoot(entryFileName)) {
					continue;
				}
				// For example, "pack/maps/a.bin" with overrideRoot "mods" becomes
				// "mods/maps/a.bin", while a top-level "a.bin" has no folder part and stays
				// unchanged.
				if(overrideRoot != null) {
					String includingRootPath = Path.GetDirectoryName(entryFileName);
					String[] rootPathParts = includingRootPath.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
					if (rootPathParts.Length > 0) {
						rootPathParts[0] = overrideRoot;
						String excludingRootPath = Path.Combine(String.Join(Path.DirectorySeparatorChar.ToString(), rootPathParts), Path.GetFileName(entryFileName));
						entryFileName = excludingRootPath;
					}
				}

				// Copy the data
					Stream stream = zf.GetInputStream(zipEntry);

					String dirName = Path.GetDirectoryName(entryFileName);
					// Top-level files have an empty directory name, so no folder is created for
					// them.
					if (dirName.Length > 0 && !fileManager.DirectoryExists(dirName)) fileManager.CreateDirectory(dirName);
					using (Stream output = fileManager.CreateFile(entryFileName)) {
						stream.MyCopyTo(output);
					}
				progress += zipEntry.Size;
				longOperationState = (float) progress / totalSize;
			}
			// Set to exactly 1 because entries skipped for their path count toward the total but
			// never toward progress.
			longOperationState = 1;
		} catch (Exception ex) {
			longOperationState = -1;
		}
    	finally {
			if (zf != null) {
				zf.IsStreamOwner = true; 	// Makes close also shut the underlying stream
			   	zf.Close();
			}
		}
	}

	/// <summary>
	/// Tracks depth part by part: "a/../b" goes 1, 0, 1 and passes, while "../x" drops below zero
	/// and fails. "." parts leave the depth unchanged.
	/// </summary>
	private static bool StaysInsideRoot(string entryName) {
		if (Path.IsPathRooted(entryName)) return false;
		int depth = 0;
		foreach (string part in entryName.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries)) {
			if (part == "..") {
				if (--depth < 0) return false;
			}
			else if (part != ".") {
				depth++;
			}
		}
		return true;
	}

	public override void packFolders(string filename,IEnumerable<string> folder_names, bool recursive) {
		Stream outStream = fileManager.CreateFile (filename);
		ZipOutputStream zipStream = new ZipOutputStream (outStream);
		zipStream.SetLevel (3); // Medium Compression Level.
		CompressFolders (folder_names, zipStream,recursive);
		// Closing the zip stream then also closes the file stream from CreateFile.
		zipStream.IsStreamOwner = true;
		zipStream.Close ();
	}

	private void CompressFolders(IEnumerable<string> folder_names, ZipOutputStream zipStream,bool recursive) {
		foreach (string folder_name in folder_names) {
			// A name that is an existing file is added directly; any other name is treated as a
			// folder.
			if(fileManager.FileExists(folder_name)) AddFile(zipStream,folder_name);
			else AddFolder(zipStream,folder_name,recursive);
		}
	}

	private void AddFile(ZipOutputStream zipStream,string filename) {
		string entryName = filename;

		// Removes the drive letter and colon (if existing) and 
		// replaces the backslash with forward slash.
		entryName = ZipEntry.CleanName(entryName);

		ZipEntry zipEntry = new ZipEntry(entryName);
		zipEntry.DateTime = fileManager.GetLastWriteTime (entryName).LocalDateTime;

		// Entries are written without Zip64 extensions, so each must fit the classic zip size
		// limits.
		zipStream.UseZip64 = UseZip64.Off;
		zipStream.PutNextEntry(zipEntry);

		using(Stream readStream = fileManager.OpenStreamRead(entryName) ) {
			readStream.CopyTo (zipStream);
		}
		zipStream.CloseEntry ();
	}

	private void AddFolder(ZipOutputStream zipStream,string folder,bool recursive) {

		if (!fileManager.DirectoryExists (folder))
			return;
		string[] files = fileManager.GetFiles (folder, "*.*");
		foreach (string file in files) {
			AddFile (zipStream, folder + "\\" + file);
		}
		if (recursive) {
			// Each returned subfolder is added with recursive false, so deeper levels are included
			// only if GetSubfolders listed them.
			string[] subfolders = fileManager.GetSubfolders(folder,recursive);
			foreach (string subfolder in subfolders) {
				AddFolder(zipStream,Path.Combine(folder,subfolder),false);
			}
		}
	}
	
}
