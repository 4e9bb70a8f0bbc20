namespace ProjectOne
{
    /// <summary>
    /// What the player is doing, for an online presence service; the code only passes it to
    /// AchievementProviderBase.set_presence, which does nothing, so no value is named.
    /// </summary>
    public enum PresenceType { }
}
