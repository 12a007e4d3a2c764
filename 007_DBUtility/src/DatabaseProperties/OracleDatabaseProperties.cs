namespace DBUtility.DatabaseProperties
{
    /// <summary>
    /// The properties of an Oracle connection; the user owns the schema.
    /// </summary>
    class OracleDatabaseProperties : IDatabaseProperties
    {
        public string UserName { get; private set; }

        public void InitializeProperties(DBUtilityOptions pOptions, DatabaseType pDatabaseType)
        {
            UserName = pOptions.UserName;
        }
    }
}
