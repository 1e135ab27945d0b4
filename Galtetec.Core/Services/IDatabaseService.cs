using System.Threading.Tasks;
using Galtetec.Core.Models;
using SQLite.Net.Async;

namespace Galtetec.Core.Services
{
    /// <summary>
    /// The local store: the connection, with its tables created, and a few single-row operations.
    /// </summary>
    public interface IDatabaseService
    {
        Task<SQLiteAsyncConnection> GetConnection();

        /// <summary>
        /// Null if the contact is not stored.
        /// </summary>
        Task<Contact> GetContactById(string id);

        Task DeleteFileById(string fileId);

        Task InsertOrUpdateContact(Contact contact);
    }
}
