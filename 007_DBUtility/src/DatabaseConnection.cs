/*
 * Wraps one open ADO.NET connection together with the provider factory that builds its commands
 * and the handler that supplies database-specific SQL text and statement formatting. Table checks
 * take a template from the handler, fill in the table name and run it through ExecuteHasRows.
 * Non-queries either run on the connection or, when ScriptLog is set, are only written to that log
 * as formatted script text. Every command comes from CreateCommand, and its caller points it at
 * the shared Connection, so Close, which drops that connection, should be the last call.
 */
using System;
using System.Data.Common;
using System.Globalization;
using DBUtility.DatabaseHandler;
using log4net;

namespace DBUtility
{
    public class DatabaseConnection
    {
        #region Fields

        private static readonly ILog Logger = LogManager.GetLogger(typeof(DatabaseConnection));

        /// <summary>
        /// Zero, which ADO.NET treats as no time limit, so long statements run until they finish.
        /// </summary>
        private const int DefaultCommandTimeout = 0;

        #endregion

        #region Constructors

        public DatabaseConnection(IDatabaseHandler pHandler, DbProviderFactory pFactory, DbConnection pConnection)
        {
            Handler = pHandler;
            Factory = pFactory;
            Connection = pConnection;
        }

        #endregion

        #region Properties

        public IDatabaseHandler Handler { get; private set; }
        public DbProviderFactory Factory { get; private set; }
        public DbConnection Connection { get; private set; }

        public DatabaseType DatabaseType { get { return Handler.DatabaseType; } }
        /// <summary>
        /// When not null, ExecuteNonQuery writes statements here instead of executing them; queries
        /// such as ExecuteHasRows still run against the connection.
        /// </summary>
        public ILog ScriptLog { get; set; } 

        #endregion

        #region Methods

        public void Close()
        {
            if (Connection == null)
            {
                return;
            }

            Connection.Close();
            // Clearing the reference makes a second Close return at the null check instead of
            // closing again.
            Connection = null;
        }

        public bool ExecuteHasRows(string pQuery)
        {
            using (DbCommand command = CreateCommand())
            {
                command.Connection = Connection;
                command.CommandText = pQuery;

                using (DbDataReader reader = command.ExecuteReader())
                {
                    // Only whether the first result set has any row is reported; the rows
                    // themselves are never read.
                    return reader.HasRows;
                }
            }
        }

        public void ExecuteNonQuery(string pQuery)
        {
            // Null, empty or whitespace-only statements are ignored in both modes, so blank
            // entries pass through without a command or a log line.
            if (string.IsNullOrWhiteSpace(pQuery))
            {
                return;
            }

            if (ScriptLog != null)
            {
                ExecuteNonQueryScript(pQuery);
            }
            else
            {
                ExecuteNonQueryDatabase(pQuery);
            }
        }

        public bool TableExists(string pTableName)
        {
            // The table name is inserted into the handler's template text for this command by
            // string.Format, as given and without quoting.
            string query = string.Format(CultureInfo.InvariantCulture, Handler.GetTypedResource(SqlCommand.TableExists), pTableName);
            bool exists = ExecuteHasRows(query);
            Logger.Debug("DatabaseConnection.TableExists(): " + pTableName + " exists: " + exists);
            return exists;
        }

        public bool TableHasRows(string pTableName)
        {
            string query = string.Format(CultureInfo.InvariantCulture, Handler.GetTypedResource(SqlCommand.TableHasRows), pTableName);
            bool hasRows = ExecuteHasRows(query);
            Logger.Debug("DatabaseConnection.TableHasRows(): " + pTableName + " exists: " + hasRows);
            return hasRows;
        }

        #endregion

        #region Helper Methods

        public DbCommand CreateCommand()
        {
            // The command is not tied to any connection; each caller assigns Connection itself
            // before executing.
            DbCommand cmd = Factory.CreateCommand();

            Logger.Debug("DatabaseConnection.CreateCommand(): Setting CommandTimeout to: " + DefaultCommandTimeout);
            cmd.CommandTimeout = DefaultCommandTimeout;

            return cmd;
        }

        private void ExecuteNonQueryScript(string pQuery)
        {
            ScriptLog.Info(Handler.FormatStatementForScript(pQuery));
        }

        private void ExecuteNonQueryDatabase(string pQuery)
        {
            using (DbCommand cmd = CreateCommand())
            {
                string statement = Handler.FormatStatementForDatabase(pQuery);
                Logger.Info("Executing statement: " + Environment.NewLine + statement);

                cmd.Connection = Connection;
                cmd.CommandText = statement;
                cmd.ExecuteNonQuery();
            }
        }

        #endregion
    }
}
