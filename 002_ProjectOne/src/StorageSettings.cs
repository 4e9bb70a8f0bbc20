namespace ProjectOne
{
    public static class StorageSettings
    {
        /// <summary>
        /// Buffer size used when copying a file to storage (the .NET default for Stream.CopyTo).
        /// </summary>
        public static int FileStreamBufferSizeWrite = 81920;
    }
}
