/*
 * Runs DBUtility's SQLite handler and DatabaseConnection against a new temporary SQLite file in
 * each test. The constructor gets the handler from the factory, sets its user name to main, opens
 * a SqliteConnection on the file and wraps both in a DatabaseConnection. Dispose closes that
 * wrapper and deletes the file, so no test sees another test's tables. The tests run statements
 * through the wrapper and check the handler's resolvers, resource lookup and user check against
 * it. A helper reads SQLCommandEnum to the end to check how a script is split.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using DBUtility;
using DBUtility.DatabaseHandler;
using DBUtility.Resources;
using DBUtility.Utilities;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Mono.Data.Sqlite;
using Xunit;

namespace Tests
{
    /// <summary>
    /// DBUtility (007) on SQLite files made by each test, through DatabaseHandlerFactory and
    /// DatabaseConnection as a caller joins them.
    /// </summary>
    public sealed class DBUtilityTests : IDisposable
    {
        /// <summary>
        /// The oldest-transaction resolver reads this table, and Message fills its name into the
        /// expected messages.
        /// </summary>
        private const string SocketTable = "tbl_SocketConnections";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty temp file,
        /// which SQLite opens as a new database.
        /// </summary>
        private readonly string _file = Path.GetTempFileName();
        private readonly IDatabaseHandler _handler = DatabaseHandlerFactory.GetDatabaseHandler(DatabaseType.SQLite);
        private readonly DatabaseConnection _connection;

        public DBUtilityTests()
        {
            // The user name main is what &SchemaName becomes, and main is also SQLite's name for
            // the opened file, so qualified names like main.t resolve.
            _handler.InitializeProperties(new DBUtilityOptions { UserName = "main" }, DatabaseType.SQLite);
            var sqlite = new SqliteConnection("Data Source=" + _file);
            sqlite.Open();
            _connection = new DatabaseConnection(_handler, SqliteFactory.Instance, sqlite);
        }

        public void Dispose()
        {
            // Closing first releases SQLite's hold on the file before it is deleted.
            _connection.Close();
            File.Delete(_file);
        }

        private static string Message(string pFormat)
        {
            // The resource texts take the table name as {0}, so the expected messages are built
            // the same way the resolver builds its own.
            return string.Format(CultureInfo.CurrentCulture, pFormat, SocketTable);
        }

        [Fact]
        public void ExecuteNonQuery_RunsTheStatementWithSchemaName()
        {
            // &SchemaName becomes main, so these run as main.t.
            _connection.ExecuteNonQuery("CREATE TABLE &SchemaName.t (x INTEGER)");
            _connection.ExecuteNonQuery("INSERT INTO &SchemaName.t VALUES (1)");
            Assert.True(_connection.TableHasRows("t"));
        }

        [Fact]
        public void ExecuteNonQuery_WithScriptLog_WritesTheStatementInsteadOfRunningIt()
        {
            _connection.ExecuteNonQuery("CREATE TABLE t (x INTEGER)");
            var memory = new MemoryAppender();
            // A repository named by a new GUID keeps other tests' events out of the appender, and
            // marking it Configured lets log4net pass events on instead of treating the repository
            // as disabled.
            ILog log = LogManager.GetLogger(LogManager.CreateRepository(Guid.NewGuid().ToString()).Name, "Script");
            ((Logger)log.Logger).AddAppender(memory);
            ((Hierarchy)log.Logger.Repository).Configured = true;
            _connection.ScriptLog = log;

            // With ScriptLog set, the statement is logged with main put in for &SchemaName and a
            // trailing semicolon, and it is not run; the empty statement logs nothing.
            _connection.ExecuteNonQuery("INSERT INTO &SchemaName.t VALUES (1)");
            _connection.ExecuteNonQuery("");

            Assert.Equal(new[] { "INSERT INTO main.t VALUES (1);" + Environment.NewLine },
                Array.ConvertAll(memory.GetEvents(), e => e.RenderedMessage));
            Assert.False(_connection.TableHasRows("t"));
        }

        [Fact]
        public void TableExistsAndTableHasRows_MissingEmptyAndFilledTable()
        {
            Assert.False(_connection.TableExists("t"));
            _connection.ExecuteNonQuery("CREATE TABLE t (x INTEGER)");
            Assert.True(_connection.TableExists("t"));
            Assert.False(_connection.TableHasRows("t"));
            _connection.ExecuteNonQuery("INSERT INTO t VALUES (1)");
            Assert.True(_connection.TableHasRows("t"));
        }

        [Fact]
        public void GetTypedResource_PrefersTheDialectsOwnText()
        {
            // SQLite has its own TableExists text but falls back to the shared TableHasRows, while
            // Oracle has its own TableHasRows; an unknown DatabaseType gives no handler.
            Assert.Equal(DBUtilityStrings.SQLite_TableExists, _handler.GetTypedResource(SqlCommand.TableExists));
            Assert.Equal(DBUtilityStrings.TableHasRows, _handler.GetTypedResource(SqlCommand.TableHasRows));
            IDatabaseHandler oracle = DatabaseHandlerFactory.GetDatabaseHandler(DatabaseType.Oracle);
            Assert.Equal(DBUtilityStrings.Oracle_TableHasRows, oracle.GetTypedResource(SqlCommand.TableHasRows));
            Assert.Null(DatabaseHandlerFactory.GetDatabaseHandler((DatabaseType)99));
        }

        [Fact]
        public void ResolveDatabaseSize_IsTheFileSize()
        {
            _connection.ExecuteNonQuery("CREATE TABLE t (x INTEGER)");
            Tuple<DatabaseSize, string> size = _handler.ResolveDatabaseSize(_connection);
            // A null Item2 means the size was read without error.
            Assert.Null(size.Item2);
            Assert.Equal(new FileInfo(_file).Length, size.Item1.SizeInBytes);
        }

        [Fact]
        public void ResolveDatabaseSize_FailingQueryOrNullConnection()
        {
            // With the inner connection closed the size query fails, and the result is a null size
            // plus the shared error text; a null connection throws instead.
            _connection.Connection.Close();
            Assert.Equal(Tuple.Create((DatabaseSize)null, DBUtilityStrings.DatabaseSizeUnexpectedError), _handler.ResolveDatabaseSize(_connection));
            Assert.Throws<ArgumentNullException>(() => _handler.ResolveDatabaseSize(null));
        }

        [Fact]
        public void ResolveOldestTransaction_IsTheEarliestTimeStamp()
        {
            _connection.ExecuteNonQuery("CREATE TABLE tbl_SocketConnections (Time_stamp DATETIME)");
            // The rows go in out of order, so the result must be the smaller value, the second
            // row, and not the first row inserted.
            _connection.ExecuteNonQuery("INSERT INTO tbl_SocketConnections VALUES ('2024-05-02 09:15:00'), ('2024-05-01 08:30:00')");
            Assert.Equal(Tuple.Create((DateTime?)new DateTime(2024, 5, 1, 8, 30, 0), (string)null), _handler.ResolveOldestTransaction(_connection));
        }

        [Fact]
        public void ResolveOldestTransaction_MissingTableEmptyTableFailingQueryAndNullConnection()
        {
            // A missing table, an empty table and a failing query each give their own message;
            // renaming the column makes the query fail.
            Assert.Equal(Message(DBUtilityStrings.OldestTransactionTableDoesNotExist), _handler.ResolveOldestTransaction(_connection).Item2);
            _connection.ExecuteNonQuery("CREATE TABLE tbl_SocketConnections (Time_stamp DATETIME)");
            Assert.Equal(Message(DBUtilityStrings.OldestTransactionNoData), _handler.ResolveOldestTransaction(_connection).Item2);
            _connection.ExecuteNonQuery("ALTER TABLE tbl_SocketConnections RENAME COLUMN Time_stamp TO Started");
            Tuple<DateTime?, string> failed = _handler.ResolveOldestTransaction(_connection);
            Assert.Equal(Tuple.Create((DateTime?)null, Message(DBUtilityStrings.OldestTransactionUnexpectedError)), failed);
            Assert.Throws<ArgumentNullException>(() => _handler.ResolveOldestTransaction(null));
        }

        [Fact]
        public void ValidateCurrentUser_AcceptsAnyUserOnSQLite()
        {
            Assert.True(_handler.ValidateCurrentUser(_connection, new DatabaseVersion(new Version(1, 0))));
        }

        [Fact]
        public void Close_CanBeCalledTwice()
        {
            // The second Close does nothing more, and Dispose then closes a third time.
            _connection.Close();
            _connection.Close();
            Assert.Null(_connection.Connection);
        }

        private static string[] Split(string pScript, bool pStripComments)
        {
            var commands = new SQLCommandEnum(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(pScript))), pStripComments);
            var list = new List<string>();
            while (commands.MoveNext())
            {
                list.Add(commands.Current);
            }
            // After Reset, MoveNext must give back the first command again, which is checked for
            // each script split.
            commands.Reset();
            Assert.True(commands.MoveNext());
            Assert.Equal(list[0], commands.Current);
            return list.ToArray();
        }

        [Fact]
        public void SQLCommandEnum_SplitsOnSlashAndGo_StripsCommentsAndResets()
        {
            // Lines with only / or GO end a command, blank lines are dropped, leading spaces stay,
            // and lines are joined with Environment.NewLine; with stripping, the trailing -- first
            // and the whole comment line go away.
            string script = "CREATE TABLE a (x) -- first\n/\n\n  INSERT INTO a\n  VALUES (1)\n GO \n-- a comment line\nSELECT 1\n";
            Assert.Equal(new[] { "CREATE TABLE a (x)", "  INSERT INTO a" + Environment.NewLine + "  VALUES (1)", "SELECT 1" }, Split(script, true));
            Assert.Equal(new[] { "CREATE TABLE a (x) -- first", "  INSERT INTO a" + Environment.NewLine + "  VALUES (1)",
                "-- a comment line" + Environment.NewLine + "SELECT 1" }, Split(script, false));
        }
    }
}
