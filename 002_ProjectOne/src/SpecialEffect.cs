namespace ProjectOne
{
    /// <summary>
    /// Full-screen map effect set by the "#XNA SpecialEffect" script; stored as an int in Autolight_Settings.
    /// </summary>
    public enum SpecialEffect { NONE, HEAT }
}
