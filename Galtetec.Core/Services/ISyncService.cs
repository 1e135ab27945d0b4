using System.Collections.Generic;
using System.Threading.Tasks;
using Galtetec.Core.Models;

namespace Galtetec.Core.Services
{
    /// <summary>
    /// The local store and its exchange with the server: user actions are queued with AddEvent
    /// and sent by Sync. The bool of the write members says whether the change message is
    /// published.
    /// </summary>
    public interface ISyncService
    {
        Task Sync(bool isFull, bool isLoadTags = false);
        Task AddEvent(PostData data);
        Task InitMe(string token);
        Task SaveProfile(ProfileResult profile);
        Task SetAlarms();
        Task SetDailyReportAlarm();

        Task<TaskEventData> GetTaskById(string id);
        Task<List<TaskEventData>> GetUserTasks(string id, bool includeArchive);
        Task<int> GetUserTasksCount(string id);
        Task UpdateOrInsertTask(TaskEventData task, bool notify = true);
        Task UpdateTask(TaskEventData task);
        Task DeleteTask(TaskEventData task, bool notify = true);
        Task UpdateOrInsertComment(CommentObj comment);

        Task<List<Contact>> GetContacts();
        Task<Contact> GetUserById(string id);
        Task UpdateOrInsertContact(Contact contact, bool notify = true);
        Task DeleteContact(Contact contact, bool notify = false);

        Task<List<Group>> GetGroups();
        Task UpdateOrInsertGroup(Group group, bool notify = false);
        Task DeleteGroup(Group group);
    }
}
