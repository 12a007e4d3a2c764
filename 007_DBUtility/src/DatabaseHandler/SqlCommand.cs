namespace DBUtility.DatabaseHandler
{
    /// <summary>
    /// Statements kept as resource texts; the name is the resource key (see GetTypedResource).
    /// </summary>
    public enum SqlCommand
    {
        TableExists,
        TableHasRows
    }
}
