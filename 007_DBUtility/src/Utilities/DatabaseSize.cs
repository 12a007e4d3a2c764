namespace DBUtility.Utilities
{
    /// <summary>
    /// The size of a database in bytes.
    /// </summary>
    public class DatabaseSize
    {
        public DatabaseSize(decimal pSizeInBytes)
        {
            SizeInBytes = pSizeInBytes;
        }

        public decimal SizeInBytes { get; private set; }
    }
}
