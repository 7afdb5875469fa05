using System;
using System.Linq.Expressions;

#if USE_CSHARP_SQLITE
using Sqlite3 = Community.CsharpSqlite.Sqlite3;
using Sqlite3DatabaseHandle = Community.CsharpSqlite.Sqlite3.sqlite3;
using Sqlite3Statement = Community.CsharpSqlite.Sqlite3.Vdbe;
#elif USE_WP8_NATIVE_SQLITE
using Sqlite3 = Sqlite.Sqlite3;
using Sqlite3DatabaseHandle = Sqlite.Database;
using Sqlite3Statement = Sqlite.Statement;
#elif USE_SQLITEPCL_RAW
using Sqlite3DatabaseHandle = SQLitePCL.sqlite3;
using Sqlite3Statement = SQLitePCL.sqlite3_stmt;
using Sqlite3 = SQLitePCL.raw;
#else
using Sqlite3DatabaseHandle = System.IntPtr;
using Sqlite3Statement = System.IntPtr;
#endif
namespace SQLite {
    /// <summary>
    /// The outcome of creating a table.
    /// </summary>
    public enum CreateTableResult
    {
        /// <summary>
        /// The table did not exist and was created.
        /// </summary>
        Created,
        /// <summary>
        /// The table already existed and the data got migrated
        /// </summary>
        Migrated
    }
    /// <summary>
    /// Represents the type of the change that occurred in the NotifyTableChanged event.
    /// </summary>
    public enum NotifyTableChangedAction
    {
        /// <summary>
        /// A row was inserted into the table.
        /// </summary>
        Insert,
        /// <summary>
        /// A row was updated in the table.
        /// </summary>
        Update,
        /// <summary>
        /// A row was deleted in the table.
        /// </summary>
        Delete
    }
}
