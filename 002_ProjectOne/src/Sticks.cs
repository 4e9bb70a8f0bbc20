namespace ProjectOne
{
    /// <summary>
    /// Directions and conditions of the two analog sticks (or the on-screen sticks) that a
    /// Command can be bound to.
    /// </summary>
    public enum Sticks
    {
        LeftStickUp,
        LeftStickDown,
        LeftStickLeft,
        LeftStickRight,
        LeftStickHolding,
        LeftStickResting,
        RightStickUp,
        RightStickDown,
        RightStickLeft,
        RightStickRight,
        RightStickActive,
        RightStickResting
    }
}
