namespace ProjectOne
{
    /// <summary>
    /// How a light source's intensity falls off with distance.
    /// </summary>
    public enum DecayMode
    {
        Linear,
        Cosine,
        Exponential,
        Bubble
    }
}
