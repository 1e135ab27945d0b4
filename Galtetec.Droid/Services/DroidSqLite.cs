/*
 * Provides one shared asynchronous SQLite connection to a database file in the app's personal
 * folder. The first call to GetConnection builds the connection over a locking connection that
 * stores DateTime values as ticks. Every later call returns that same static instance.
 */
using System;
using System.IO;
using SQLite.Net;
using SQLite.Net.Async;
using SQLite.Net.Interop;
using SQLite.Net.Platform.XamarinAndroid;
using Galtetec.Core.Services;

namespace Galtetec.Droid.Services
{
    public class DroidSqLite : ISQLite
    {
        #region private variables

        private static SQLiteAsyncConnection _conn;

        #endregion

        #region interface methods

        public SQLiteAsyncConnection GetConnection()
        {
            const string db = "galtetec.sqlite";
            var path = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal), db);

            // The full database path is printed on every call, including calls that reuse the
            // existing connection.
            System.Console.WriteLine (path);

            if (_conn == null)
            {
                var connectionWithLock = new SQLiteConnectionWithLock(
                    new SQLitePlatformAndroidN(),
                    new SQLiteConnectionString(path, storeDateTimeAsTicks: true));

                // The factory lambda always returns the same locked connection, so all async work
                // on this instance goes through it.
                _conn = new SQLiteAsyncConnection(() => connectionWithLock);
            }
            return _conn;
        }

        #endregion

    }
}
