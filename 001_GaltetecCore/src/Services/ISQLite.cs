// sqlite-net finds these attributes by exact type, so the models' [PrimaryKey] and [AutoIncrement] must be its own.
global using PrimaryKeyAttribute = SQLite.PrimaryKeyAttribute;
global using AutoIncrementAttribute = SQLite.AutoIncrementAttribute;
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
