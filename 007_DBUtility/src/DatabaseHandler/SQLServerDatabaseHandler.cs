using System;
using DBUtility.DatabaseProperties;
using DBUtility.Resources;
using DBUtility.Utilities;

namespace DBUtility.DatabaseHandler
{
    class SQLServerDatabaseHandler : AbstractDatabaseHandler
    {
        #region Constructors

        public SQLServerDatabaseHandler()
            : base(DBUtility.DatabaseType.SQLServer, new SQLServerDatabaseProperties(), string.Empty)
        {
        }

        #endregion

        #region Operations

        /// <summary>
        /// Size is the sum of the current database's data and log files, from sys.database_files,
        /// whose size column counts 8 KB pages.
        /// </summary>
        public override Tuple<DatabaseSize, string> ResolveDatabaseSize(DatabaseConnection pDatabaseConnection)
        {
            return ResolveDatabaseSizeByQuery(pDatabaseConnection, "SELECT SUM(CAST(size AS bigint)) * 8192 FROM sys.database_files", DBUtilityStrings.DatabaseSizeNoDataSQLServer);
        }

        /// <summary>
        /// True when CURRENT_USER, the database user of the connection, is the configured user name,
        /// compared without case as SQL Server's default collation does.
        /// </summary>
        public override bool ValidateCurrentUser(DatabaseConnection pDatabaseConnection, DatabaseVersion pCurrentVersion)
        {
            return ValidateCurrentUserByQuery(pDatabaseConnection, "SELECT CURRENT_USER");
        }

        #endregion
    }
}
