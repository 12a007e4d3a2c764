/*
 * A console walk-through of DBUtility on a SQLite file. It gets the SQLite handler from
 * DatabaseHandlerFactory, gives it the options, and wraps an opened SqliteConnection in a
 * DatabaseConnection. It then runs one statement, the two table checks and the three handler
 * queries, printing each result. InitializeProperties comes before the connection is used, since
 * the handler's properties carry the user name that statements refer to.
 */
using System;
using DBUtility;
using DBUtility.DatabaseHandler;
using DBUtility.Utilities;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using Mono.Data.Sqlite;

namespace DBUtilityExample
{
    /// <summary>
    /// Opens (or creates) a SQLite file and shows each call of DBUtility on it.
    /// Usage: DBUtilityExample.exe file.db
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// IF NOT EXISTS lets the program run again on the same file. &amp;SchemaName stays in the
        /// text for DBUtility to replace.
        /// </summary>
        private const string Statement = "CREATE TABLE IF NOT EXISTS &SchemaName.tbl_Example (Id INTEGER PRIMARY KEY, Name TEXT)";

        private static int Main(string[] pArgs)
        {
            if (pArgs.Length != 1)
            {
                Console.Error.WriteLine("usage: DBUtilityExample.exe <SQLite file>");
                // Exit code 2 marks wrong usage; a full run returns 0.
                return 2;
            }

            IDatabaseHandler handler = DatabaseHandlerFactory.GetDatabaseHandler(DatabaseType.SQLite);
            // SQLite has no users: the user name stands for the schema, "main" being the opened file.
            handler.InitializeProperties(new DBUtilityOptions { UserName = "main" }, DatabaseType.SQLite);
            var sqlite = new SqliteConnection("Data Source=" + pArgs[0]);
            sqlite.Open();
            var connection = new DatabaseConnection(handler, SqliteFactory.Instance, sqlite);

            Console.WriteLine("ExecuteNonQuery: " + Statement);
            connection.ExecuteNonQuery(Statement);
            Console.WriteLine("ExecuteNonQuery with ScriptLog set writes instead:");
            connection.ScriptLog = ConsoleLog();
            connection.ExecuteNonQuery(Statement);
            // ScriptLog is cleared again so that the table checks and queries below reach the
            // database.
            connection.ScriptLog = null;

            Console.WriteLine("TableExists(tbl_Example): " + connection.TableExists("tbl_Example"));
            Console.WriteLine("TableHasRows(tbl_Example): " + connection.TableHasRows("tbl_Example"));
            Console.WriteLine("TableExists(tbl_SocketConnections): " + connection.TableExists("tbl_SocketConnections"));

            Tuple<DatabaseSize, string> size = handler.ResolveDatabaseSize(connection);
            // Each resolve gives a pair: the value, or null with a message in Item2 saying why
            // there is none.
            Console.WriteLine("ResolveDatabaseSize: " + (size.Item1 != null ? size.Item1.SizeInBytes + " bytes" : size.Item2));
            Tuple<DateTime?, string> oldest = handler.ResolveOldestTransaction(connection);
            Console.WriteLine("ResolveOldestTransaction: " + (oldest.Item1.HasValue ? oldest.Item1.Value.ToString("yyyy-MM-dd HH:mm:ss") : oldest.Item2));
            Console.WriteLine("ValidateCurrentUser: " + handler.ValidateCurrentUser(connection, new DatabaseVersion(new Version(1, 0))));

            connection.Close();
            return 0;
        }

        /// <summary>
        /// A log4net logger that writes each message as it is to the console.
        /// </summary>
        private static ILog ConsoleLog()
        {
            // The %message pattern writes the text alone, with no level, time or line break.
            // ActivateOptions runs before use, as log4net needs for options set in code.
            var appender = new ConsoleAppender { Layout = new PatternLayout("%message") };
            appender.ActivateOptions();
            ILog log = LogManager.GetLogger(typeof(Program).Assembly, "Script");
            var logger = (Logger)log.Logger;
            logger.AddAppender(appender);
            ((Hierarchy)logger.Repository).Configured = true;
            return log;
        }
    }
}
