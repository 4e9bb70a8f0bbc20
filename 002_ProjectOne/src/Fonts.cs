namespace ProjectOne
{
    /// <summary>
    /// Index into Globals.Fonts; FNT is the main text font loaded by Globals.LoadFont.
    /// </summary>
    public enum Fonts { FNT }
}
