namespace DBUtility.DatabaseProperties
{
    /// <summary>
    /// The settings of one database connection that statements refer to.
    /// </summary>
    public interface IDatabaseProperties
    {
        /// <summary>
        /// Replaces "&amp;SchemaName" in statements.
        /// </summary>
        string UserName { get; }

        void InitializeProperties(DBUtilityOptions pOptions, DatabaseType pDatabaseType);
    }
}
