// Stands in for SQLite.Net-PCL (SQLite.Net, SQLite.Net.Async, SQLite.Net.Interop, SQLite.Net.Platform.XamarinAndroid):
// keeps its names and hands the work to sqlite-net-pcl. Models take [PrimaryKey]/[AutoIncrement] from sqlite-net
// itself (global using aliases in the Core), since sqlite-net finds those attributes by exact type.
using System;
using System.Threading.Tasks;
using SQLitePCL;

namespace SQLite.Net.Interop
{
	public interface ISQLitePlatform { }
}

namespace SQLite.Net.Platform.XamarinAndroid
{
	public class SQLitePlatformAndroidN : SQLite.Net.Interop.ISQLitePlatform { }
}

namespace SQLite.Net
{
	public class SQLiteConnectionString : global::SQLite.SQLiteConnectionString
	{
		// SQLITE_DBCONFIG_DQS_DML: the app's SQL uses "" as a string literal, as the SQLite it was written for accepts;
		// the bundled SQLite is built with DQS=0, so each connection turns it back on for DML.
		public SQLiteConnectionString(string databasePath, bool storeDateTimeAsTicks)
			: base(databasePath, storeDateTimeAsTicks, postKeyAction: c => raw.sqlite3_db_config(c.Handle, 1013, 1, out int _)) { }
	}

	/// <summary>Holds what the connection is opened with; sqlite-net opens and locks it.</summary>
	public class SQLiteConnectionWithLock
	{
		public SQLiteConnectionWithLock(SQLite.Net.Interop.ISQLitePlatform platform, SQLiteConnectionString connectionString)
		{
			ConnectionString = connectionString;
		}

		public SQLiteConnectionString ConnectionString { get; }
	}
}

namespace SQLite.Net.Async
{
	public class SQLiteAsyncConnection : global::SQLite.SQLiteAsyncConnection
	{
		public SQLiteAsyncConnection(Func<SQLite.Net.SQLiteConnectionWithLock> factory) : base(factory().ConnectionString) { }

		public Task<global::SQLite.CreateTablesResult> CreateTablesAsync(params Type[] types)
		{
			return CreateTablesAsync(global::SQLite.CreateFlags.None, types);
		}
	}
}
