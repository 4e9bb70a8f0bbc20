/// <summary>
/// Explicit values keep each member's number fixed even if members are reordered.
/// </summary>
public enum SaveMethod {
	STORAGECONTAINER = 0,
	ISOLATEDSTORAGE = 1,
	STORAGEFOLDER = 2,
	METROSTORAGE = 3,
	NOTSET = 4,
}
