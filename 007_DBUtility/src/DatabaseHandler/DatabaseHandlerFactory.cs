/*
 * Maps a DatabaseType to a new handler instance of the matching class, one per call. Any other
 * value is logged as an error and yields null, so callers must check the result before use.
 */
using log4net;

namespace DBUtility.DatabaseHandler
{
    public static class DatabaseHandlerFactory
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DatabaseHandlerFactory));

        public static IDatabaseHandler GetDatabaseHandler(DatabaseType pDatabaseType)
        {
            switch(pDatabaseType)
            {
                case DatabaseType.Oracle:
                    return new OracleDatabaseHandler();
                case DatabaseType.SQLServer:
                    return new SQLServerDatabaseHandler();
                case DatabaseType.SQLite:
                    return new SQLiteDatabaseHandler();
                default:
                    Logger.Error("DatabaseHandler.GetDatabaseHandler(): Unhandled database type: " + pDatabaseType);
                    return null;
            }
        }
    }
}
