using System;
using DBUtility.Utilities;

namespace DBUtility.DatabaseHandler
{
    /// <summary>
    /// One database dialect: its statement texts and formatting, and the queries that differ per
    /// dialect. DatabaseHandlerFactory hands out one per DatabaseType.
    /// </summary>
    public interface IDatabaseHandler
    {
        DatabaseType DatabaseType { get; }

        void InitializeProperties(DBUtilityOptions pOptions, DatabaseType pDatabaseType);
        string GetTypedResource(SqlCommand pCommand);
        string FormatStatementForScript(string pStatement);
        string FormatStatementForDatabase(string pStatement);
        Tuple<DatabaseSize, string> ResolveDatabaseSize(DatabaseConnection pDatabaseConnection);
        bool ValidateCurrentUser(DatabaseConnection pDatabaseConnection, DatabaseVersion pCurrentVersion);
        Tuple<DateTime?, string> ResolveOldestTransaction(DatabaseConnection pDatabaseConnection);
    }
}
