namespace DBUtility.DatabaseProperties
{
    /// <summary>
    /// The properties of a SQLite file. SQLite has no users, so the user name only names the schema
    /// that "&amp;SchemaName" stands for, such as "main".
    /// </summary>
    class SQLiteDatabaseProperties : IDatabaseProperties
    {
        public string UserName { get; private set; }

        public void InitializeProperties(DBUtilityOptions pOptions, DatabaseType pDatabaseType)
        {
            UserName = pOptions.UserName;
        }
    }
}
