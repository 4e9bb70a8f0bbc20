/// <summary>
/// What a batch of storage accesses (FileManager.BeginStorageAccess) does with the store.
/// </summary>
public enum StorageAccessRequest {
	Write,
	ReadWrite,
}
