using System.Threading.Tasks;
using Galtetec.Core.Models;
using SQLiteAsyncConnection = SQLite.Net.Async.SQLiteAsyncConnection;

namespace Galtetec.Core.Services
{
    public class DatabaseService : IDatabaseService
    {
        private readonly ISQLite _sqlite;
        private Task<SQLiteAsyncConnection> _connection;

        public DatabaseService(ISQLite sqlite)
        {
            _sqlite = sqlite;
        }

        /// <summary>
        /// The first call creates the tables.
        /// </summary>
        public Task<SQLiteAsyncConnection> GetConnection()
        {
            return _connection ?? (_connection = CreateTables());
        }

        private async Task<SQLiteAsyncConnection> CreateTables()
        {
            var conn = _sqlite.GetConnection();
            await conn.CreateTablesAsync(typeof(TaskEventData), typeof(TaskUser), typeof(CommentObj), typeof(FileObj),
                typeof(SubClausesObj), typeof(Contact), typeof(Group), typeof(ContactGroup));
            return conn;
        }

        public async Task<Contact> GetContactById(string id)
        {
            return await (await GetConnection()).FindAsync<Contact>(id);
        }

        public async Task DeleteFileById(string fileId)
        {
            await (await GetConnection()).DeleteAsync<FileObj>(fileId);
        }

        public async Task InsertOrUpdateContact(Contact contact)
        {
            await (await GetConnection()).InsertOrReplaceAsync(contact);
        }
    }
}
