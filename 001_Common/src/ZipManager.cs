/*
 * Base for archive back ends that extract and pack through a shared FileManager; the short
 * overloads pass no root override, no ignore list and non-recursive packing.
 */
using System.Collections.Generic;

public abstract class ZipManager{

    protected FileManager fileManager;
    public ZipManager(FileManager fileManager){
        this.fileManager = fileManager;
    }

    /// <summary>
    /// Set by subclasses: 0 to 1 during extraction, and -1 after a failure.
    /// </summary>
    float _longOperationState = 0;
    protected float longOperationState {
        set {
            _longOperationState = value;
        }
    }

    public abstract void extractFile(string archiveFilenameIn, string overrideRoot, List<string> ignore_files);
    public void extractFile(string archiveFilenameIn) {
        extractFile(archiveFilenameIn, null, null);
    }
    public abstract void packFolders(string filename, IEnumerable<string> folder_names, bool recursive);
    public void packFolders(string filename, IEnumerable<string> folder_names) {
        packFolders(filename,folder_names,false);
    }

}
