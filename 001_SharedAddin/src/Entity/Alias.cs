namespace SharedAddin.Entity
{
    /// <summary>
    /// Class which provides the ability to create unique aliases which can be used as unique
    /// placeholders to preserve file names via unique values in lieu of file names
    /// </summary>
    public class Alias
    {
        /// <summary>
        /// The counter starts at zero, so the first Next() returns "00000001". Values are unique
        /// only within one Alias instance.
        /// </summary>
        private int _aliasCounter;
        /// <summary>
        /// Generate a unique alias
        /// </summary>
        /// <returns>A unique alias value</returns>
        public string Next()
        {
            _aliasCounter++;
            return ToString();
        }

        /// <summary>
        /// Get the current alias value as a string representation
        /// </summary>
        /// <returns>Hex value as a string</returns>
        public override string ToString()
        {
            // "x8" gives eight lowercase hex digits padded with zeros, for example 26 becomes
            // "0000001a".
            return _aliasCounter.ToString("x8");
        }
    }
}
