/// <summary>
/// Explicit values keep each member's number fixed even if members are reordered.
/// </summary>
public enum SaveMethod {
	STORAGECONTAINER = 0,
	ISOLATEDSTORAGE = 1,
	STORAGEFOLDER = 2,
	METROSTORAGE = 3,
	NOTSET = 4,
	// Names used by RPG.FileTools, same numbers as the members above.
	StorageFolder = STORAGEFOLDER,
	IsolatedStorage = ISOLATEDSTORAGE,
	None = NOTSET,
}
