namespace ProjectOne
{
    /// <summary>
    /// Side of the battle field a unit stands on: the party on the left, the troop on the right.
    /// </summary>
    public enum Side
    {
        Left,
        Right
    }
}
