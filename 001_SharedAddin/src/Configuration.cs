namespace SharedAddin
{
    /// <summary>
    /// Constants shared by the add-in's controls.
    /// </summary>
    internal static class Configuration
    {
        /// <summary>
        /// Zero, as an empty count or an equal comparison result.
        /// </summary>
        public const int ZERO_VALUE = 0;
    }
}
