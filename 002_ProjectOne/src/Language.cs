namespace ProjectOne
{
    /// <summary>
    /// Values of Preferences.favored_language: 1-based index into Preferences.all_languages, 0 when
    /// none is chosen. Polish has no entry there, so no player has it as favored language.
    /// </summary>
    public enum Language { None, English, Italian, Russian, Spanish, German, Chinese, Polish }
}
