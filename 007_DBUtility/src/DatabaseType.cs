namespace DBUtility
{
    /// <summary>
    /// The database dialects a handler exists for. The name is also the prefix of the dialect's own
    /// resource texts, for example "SQLite_TableExists".
    /// </summary>
    public enum DatabaseType
    {
        Oracle,
        SQLServer,
        SQLite
    }
}
