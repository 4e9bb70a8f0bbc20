namespace ProjectOne
{
    /// <summary>
    /// A bloom preset. BloomComponent only keeps the one it was given (index 5 by default) and
    /// draws no post-effect, so the presets carry no values yet.
    /// </summary>
    public class BloomSettings
    {
        public static BloomSettings[] PresetSettings = { new BloomSettings(), new BloomSettings(), new BloomSettings(), new BloomSettings(), new BloomSettings(), new BloomSettings() };
    }
}
