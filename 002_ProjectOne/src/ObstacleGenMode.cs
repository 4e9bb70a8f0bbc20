namespace ProjectOne
{
    /// <summary>
    /// How the autolight finds the tiles that cast shadows; stored as an int in Autolight_Settings.
    /// </summary>
    public enum ObstacleGenMode { OFF, AUTO, EVENTNAME }
}
