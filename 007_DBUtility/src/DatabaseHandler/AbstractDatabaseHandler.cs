/*
 * Holds what the database-specific handlers share: SQL text looked up from the assembly's embedded
 * string resources with a per-database override, substitution of the schema name into statements,
 * and query helpers that report results as a tuple of a value and a message. Subclasses supply the
 * database type, a properties object and a scripts subdirectory through the constructor, and they
 * implement size resolution and user validation, for which they may pass their own query to
 * ResolveDatabaseSizeByQuery or ValidateCurrentUserByQuery. Every query helper borrows the
 * DatabaseConnection's command factory and open connection rather than opening its own.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.Reflection;
using System.Resources;
using DBUtility.DatabaseProperties;
using DBUtility.Resources;
using DBUtility.Utilities;
using log4net;

namespace DBUtility.DatabaseHandler
{
    abstract class AbstractDatabaseHandler : IDatabaseHandler
    {
        #region Fields

        private static readonly ILog Logger = LogManager.GetLogger(typeof(AbstractDatabaseHandler));

        /// <summary>
        /// Table read by ResolveOldestTransaction; the query text there names the same table
        /// literally, so both must change together.
        /// </summary>
        private const string OldestTransactionTableName = "tbl_SocketConnections";

        private static readonly ResourceManager ResourceManager;
        
        #endregion

        #region Constructors

        static AbstractDatabaseHandler()
        {
            const string ResourceNamespace = "DBUtility.Resources.DBUtilityStrings";
            // Shared by all handler instances; the base name must match the embedded resource's
            // full name, or lookups throw MissingManifestResourceException.
            ResourceManager = new ResourceManager(ResourceNamespace, Assembly.GetExecutingAssembly());
        }

        protected AbstractDatabaseHandler(DatabaseType pDatabaseType, IDatabaseProperties pDatabaseProperties, string pScriptsSubdirectory)
        {
            DatabaseType = pDatabaseType;
            DatabaseProperties = pDatabaseProperties;
            ScriptsSubdirectory = pScriptsSubdirectory;
        }

        #endregion

        #region Properties

        public DatabaseType DatabaseType { get; private set; }
        public IDatabaseProperties DatabaseProperties { get; private set; }
        public string ScriptsSubdirectory { get; protected set; }
        /// <summary>
        /// Empty unless a subclass overrides it with a real table name.
        /// </summary>
        public virtual string VersionTableName { get { return string.Empty; } }
        public virtual string InitializedTableName { get { return string.Empty; } }

        #endregion

        #region Operations

        public abstract Tuple<DatabaseSize, string> ResolveDatabaseSize(DatabaseConnection pDatabaseConnection);

        public abstract bool ValidateCurrentUser(DatabaseConnection pDatabaseConnection, DatabaseVersion pCurrentVersion);

        public void InitializeProperties(DBUtilityOptions pOptions, DatabaseType pDatabaseType)
        {
            Logger.Debug("DefaultDatabaseHandler.InitializedProperties(): BEGIN.");

            // The type is passed on as given, which need not be this handler's own DatabaseType.
            DatabaseProperties.InitializeProperties(pOptions, pDatabaseType);
        }

        public string GetTypedResource(SqlCommand pCommand)
        {
            return GetTypedResource(pCommand.ToString());
        }

        public string GetTypedResource(string pId)
        {
            // Tries the database-specific key first and falls back to the plain one: for SQLite
            // and TableExists it looks up SQLite_TableExists, then TableExists. If neither key
            // exists, GetString returns null and so does this method.
            string id = DatabaseType.ToString() + "_" + pId;
            string typedResource = ResourceManager.GetString(id);

            if (typedResource == null)
            {
                id = pId;
                typedResource = ResourceManager.GetString(id);
            }

            Logger.Debug("DefaultDatabaseHandler.GetTypedResource(): " + id + "=" + typedResource);

            return typedResource;
        }

        /// <summary>
        /// The base form only resolves variables; subclasses override it to add script punctuation
        /// such as a statement delimiter.
        /// </summary>
        public virtual string FormatStatementForScript(string pStatement)
        {
            if (string.IsNullOrEmpty(pStatement))
            {
                return pStatement;
            }

            pStatement = this.ResolveStatementVariables(pStatement);

            return pStatement;
        }

        /// <summary>
        /// Kept separate from the script form so that a subclass can format executed statements
        /// differently from logged ones.
        /// </summary>
        public virtual string FormatStatementForDatabase(string pStatement)
        {
            if (string.IsNullOrEmpty(pStatement))
            {
                return pStatement;
            }

            pStatement = this.ResolveStatementVariables(pStatement);

            return pStatement;
        }

        public Tuple<DateTime?, string> ResolveOldestTransaction(DatabaseConnection pDatabaseConnection)
        {
            if (pDatabaseConnection == null)
            {
                // A null connection throws instead of producing a message, unlike failures inside
                // the query.
                throw new ArgumentNullException("pDatabaseConnection");
            }


            // Checking first turns a missing table into a message rather than a provider exception
            // caught below.
            if (!pDatabaseConnection.TableExists(OldestTransactionTableName))
            {
                return new Tuple<DateTime?, string>(null,
                    string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.OldestTransactionTableDoesNotExist, OldestTransactionTableName));
            }

            try
            {
                using (DbCommand cmd = pDatabaseConnection.CreateCommand())
                {
                    cmd.Connection = pDatabaseConnection.Connection;
                    cmd.CommandText = "SELECT MIN(Time_stamp) FROM tbl_SocketConnections";

                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // MIN over an empty table still yields one row, holding NULL, which is
                            // reported as no data.
                            if (reader.IsDBNull(0))
                            {
                                return new Tuple<DateTime?, string>(null,
                                    string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.OldestTransactionNoData, OldestTransactionTableName));
                            }
                            // On success the message is null; callers tell the outcomes apart by
                            // which item is set.
                            return new Tuple<DateTime?, string>(reader.GetDateTime(0), null);
                        }
                        return new Tuple<DateTime?, string>(null, 
                            string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.OldestTransactionNoData, OldestTransactionTableName));
                    }
                }
            }
            catch (Exception e)
            {
                // Any provider or conversion error is logged with its exception and returned as a
                // message, never rethrown.
                string message = string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.OldestTransactionUnexpectedError, OldestTransactionTableName);
                Logger.Error(message, e);
                return new Tuple<DateTime?, string>(null, message);
            }
        }

        #endregion

        #region Helper Methods

        protected string ResolveStatementVariables(string pStatement)
        {
            if (string.IsNullOrEmpty(pStatement))
            {
                return pStatement;
            }

            // Every exact, case-sensitive occurrence is replaced: with user APP, "SELECT * FROM
            // &SchemaName.T" becomes "SELECT * FROM APP.T".
            pStatement = pStatement.Replace("&SchemaName", DatabaseProperties.UserName);

            return pStatement;
        }

        /// <summary>
        /// Runs a query that returns the size in bytes as one value. As in ResolveDatabaseSize, any
        /// failure gives a null size and a message; on success the message is null.
        /// </summary>
        protected Tuple<DatabaseSize, string> ResolveDatabaseSizeByQuery(DatabaseConnection pDatabaseConnection, string pQuery, string pNoDataMessage)
        {
            if (pDatabaseConnection == null)
            {
                throw new ArgumentNullException("pDatabaseConnection");
            }

            try
            {
                using (DbCommand cmd = pDatabaseConnection.CreateCommand())
                {
                    cmd.Connection = pDatabaseConnection.Connection;
                    cmd.CommandText = pQuery;
                    object sizeInBytes = cmd.ExecuteScalar();
                    // ExecuteScalar gives null when the query returns no row and DBNull when the
                    // first column holds NULL; both mean no data.
                    if (sizeInBytes == null || sizeInBytes is DBNull)
                    {
                        return new Tuple<DatabaseSize, string>(null, pNoDataMessage);
                    }
                    // Convert.ToDecimal accepts any numeric provider type, and numeric strings
                    // parsed with the invariant culture.
                    return new Tuple<DatabaseSize, string>(new DatabaseSize(Convert.ToDecimal(sizeInBytes, CultureInfo.InvariantCulture)), null);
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
        /// Runs a query that returns the connection's user and compares it with the configured user
        /// name, ignoring case.
        /// </summary>
        protected bool ValidateCurrentUserByQuery(DatabaseConnection pDatabaseConnection, string pQuery)
        {
            if (pDatabaseConnection == null)
            {
                throw new ArgumentNullException("pDatabaseConnection");
            }

            using (DbCommand cmd = pDatabaseConnection.CreateCommand())
            {
                cmd.Connection = pDatabaseConnection.Connection;
                cmd.CommandText = pQuery;
                // A null or DBNull result converts to an empty string, which matches only an empty
                // configured user name. Errors here are not caught, unlike in the size helper.
                string currentUser = Convert.ToString(cmd.ExecuteScalar(), CultureInfo.InvariantCulture);
                bool valid = string.Equals(currentUser, DatabaseProperties.UserName, StringComparison.OrdinalIgnoreCase);
                Logger.Debug("AbstractDatabaseHandler.ValidateCurrentUserByQuery(): " + currentUser + " is " + DatabaseProperties.UserName + ": " + valid);
                return valid;
            }
        }

        #endregion
    }
}
