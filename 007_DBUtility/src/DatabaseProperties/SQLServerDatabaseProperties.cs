namespace DBUtility.DatabaseProperties
{
    /// <summary>
    /// The properties of a SQL Server connection.
    /// </summary>
    class SQLServerDatabaseProperties : IDatabaseProperties
    {
        public string UserName { get; private set; }

        public void InitializeProperties(DBUtilityOptions pOptions, DatabaseType pDatabaseType)
        {
            UserName = pOptions.UserName;
        }
    }
}
