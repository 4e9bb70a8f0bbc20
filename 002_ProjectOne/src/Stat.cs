namespace ProjectOne
{
    /// <summary>
    /// A described number together with the format it should be shown in.
    /// </summary>
    class Stat
    {
        public NumberFormat format;
        public float value;
        public string description;
        /// <summary>
        /// uses NumberFormat normal
        /// </summary>
        public Stat(string description, float value)
        {
            this.value = value;
            this.description = description;
            this.format = NumberFormat.normal;
        }
        /// <summary>
        /// uses the specific format, that is chosen.
        /// </summary>
        public Stat(string description, float value, NumberFormat format)
        {
            this.value = value;
            this.description = description;
            this.format = format;
        }
    }
}
