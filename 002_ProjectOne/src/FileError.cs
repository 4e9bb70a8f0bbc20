namespace ProjectOne
{
    /// <summary>
    /// Read state of a save slot; a slot with a Generic error cannot be overwritten.
    /// </summary>
    public enum FileError { None, Generic }
}
