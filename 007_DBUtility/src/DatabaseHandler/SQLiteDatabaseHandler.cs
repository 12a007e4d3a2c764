using System;
using System.Data.Common;
using System.Text;
using DBUtility.DatabaseProperties;
using DBUtility.Resources;
using DBUtility.Utilities;
using log4net;

namespace DBUtility.DatabaseHandler
{
    class SQLiteDatabaseHandler : AbstractDatabaseHandler
    {
        #region Fields

        private static readonly ILog Logger = LogManager.GetLogger(typeof(SQLiteDatabaseHandler));

        private const string StatementDelimiter = ";";
        private const string _versionTableName = "SchemaVersion";
        private const string _initializedTableName = "Site";

        #endregion

        #region Constructors

        /// <summary>
        /// An empty scripts subdirectory is passed, along with a fresh SQLiteDatabaseProperties
        /// instance for each handler.
        /// </summary>
        public SQLiteDatabaseHandler()
            : base(DBUtility.DatabaseType.SQLite, new SQLiteDatabaseProperties(), string.Empty)
        {
        }

        #endregion

        #region Properties

        public override string VersionTableName { get { return _versionTableName; } }
        public override string InitializedTableName { get { return _initializedTableName; } }

        #endregion

        #region Operations

        public override string FormatStatementForScript(string pStatement)
        {
            if (string.IsNullOrEmpty(pStatement))
            {
                return pStatement;
            }

            pStatement = this.ResolveStatementVariables(pStatement);
           
            // For "CREATE TABLE T (A)" the result is "CREATE TABLE T (A);" followed by
            // Environment.NewLine, so consecutive script entries land on separate lines.
            var builder = new StringBuilder();
            builder.Append(pStatement);
            builder.Append(StatementDelimiter);
            builder.Append(Environment.NewLine);

            return builder.ToString();
        }

        public override Tuple<DatabaseSize, string> ResolveDatabaseSize(DatabaseConnection pDatabaseConnection)
        {
            if (pDatabaseConnection == null)
            {
                throw new ArgumentNullException("pDatabaseConnection");
            }

            try
            {
                long pageSize = 1;
                long pageCount = 1;

                // Get the page size
                using (DbCommand cmd = pDatabaseConnection.CreateCommand())
                {
                    cmd.Connection = pDatabaseConnection.Connection;
                    // page_size reports bytes per page; page_count below reports the number of
                    // pages in the database file.
                    cmd.CommandText = "pragma page_size";
                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            if (reader.IsDBNull(0))
                            {
                                return new Tuple<DatabaseSize, string>(null, DBUtilityStrings.DatabaseSizeNoDataSQLite);
                            }
                            pageSize = (long)reader[0];
                        }
                        else
                        {
                            return new Tuple<DatabaseSize, string>(null, DBUtilityStrings.DatabaseSizeNoDataSQLite);
                        }
                    }
                }

                // Get the page count.
                using (DbCommand cmd = pDatabaseConnection.CreateCommand())
                {
                    cmd.Connection = pDatabaseConnection.Connection;
                    cmd.CommandText = "pragma page_count";
                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            if (reader.IsDBNull(0))
                            {
                                return new Tuple<DatabaseSize, string>(null, DBUtilityStrings.DatabaseSizeNoDataSQLite);
                            }
                            pageCount = (long)reader[0];
                            // Bytes are page size times page count: 4096-byte pages and 250 pages
                            // give 1,024,000 bytes.
                            decimal sizeInBytes = pageSize * pageCount;
                            return new Tuple<DatabaseSize, string>(new DatabaseSize(sizeInBytes), null);
                        }
                        else
                        {
                            return new Tuple<DatabaseSize, string>(null, DBUtilityStrings.DatabaseSizeNoDataSQLite);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string message = DBUtilityStrings.DatabaseSizeUnexpectedError;
                Logger.Error(message, e);
                return new Tuple<DatabaseSize, string>(null, message);
            }
        }

        /// <summary>
        /// Neither argument is read, so even a null connection returns true here, unlike
        /// ResolveDatabaseSize, which throws on a null connection.
        /// </summary>
        public override bool ValidateCurrentUser(DatabaseConnection pDatabaseConnection, DatabaseVersion pCurrentVersion)
        {
            // No-op for SQlite.
            return true;
        }

        #endregion
    }
}
