using SQLite.Net.Async;

namespace Galtetec.Core.Services
{
    /// <summary>
    /// The platform's SQLite database.
    /// </summary>
    public interface ISQLite
    {
        SQLiteAsyncConnection GetConnection();
    }
}
