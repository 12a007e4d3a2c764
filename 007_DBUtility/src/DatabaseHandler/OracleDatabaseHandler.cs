using System;
using DBUtility.DatabaseProperties;
using DBUtility.Resources;
using DBUtility.Utilities;

namespace DBUtility.DatabaseHandler
{
    class OracleDatabaseHandler : AbstractDatabaseHandler
    {
        #region Constructors

        public OracleDatabaseHandler()
            : base(DBUtility.DatabaseType.Oracle, new OracleDatabaseProperties(), string.Empty)
        {
        }

        #endregion

        #region Operations

        /// <summary>
        /// Size is the sum of the bytes of every segment (table, index, LOB) that the connected user,
        /// and so the schema, owns, from USER_SEGMENTS.
        /// </summary>
        public override Tuple<DatabaseSize, string> ResolveDatabaseSize(DatabaseConnection pDatabaseConnection)
        {
            return ResolveDatabaseSizeByQuery(pDatabaseConnection, "SELECT SUM(bytes) FROM user_segments", DBUtilityStrings.DatabaseSizeNoDataOracle);
        }

        /// <summary>
        /// True when Oracle's USER, the user the connection signed in as, is the configured user name.
        /// Oracle keeps unquoted names in upper case, so case is ignored.
        /// </summary>
        public override bool ValidateCurrentUser(DatabaseConnection pDatabaseConnection, DatabaseVersion pCurrentVersion)
        {
            return ValidateCurrentUserByQuery(pDatabaseConnection, "SELECT USER FROM DUAL");
        }

        #endregion
    }
}
