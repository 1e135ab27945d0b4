using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Galtetec.Core.Models
{
    /// <summary>
    /// Task and member status; JSON carries the names ("new", "work", ...), SQLite the numbers.
    /// periodic and disapprove are only shown for group tasks, never stored.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TaskStatus
    {
        @new,
        work,
        compl,
        un_compl,
        dis_app,
        repeat,
        periodic,
        disapprove
    }

    /// <summary>
    /// The server's eventType names, as EventConverter reads them; unknown (0) is an unread type,
    /// alarm and the geolocation values are client-side only.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EventType
    {
        unknown,
        createNewTaskEvent,
        createGroupTask,
        acceptTaskEvent,
        modifyTaskEvent,
        task_changed_description_time,
        task_changed_description,
        task_changed_time,
        rejectTaskEvent,
        completeTaskEvent,
        incompleteTaskEvent,
        deleteTaskEvent,
        repeatTaskEvent,
        resendTaskEvent,
        createNewCommentEvent,
        addNewFileEvent,
        deleteFileEvent,
        addContactEvent,
        directAddContactEvent,
        editProfileEvent,
        approveIncomingUserEvent,
        removeUserFromFriendsEvent,
        editContactName,
        removeNotificationEvent,
        taskToArchiveEvent,
        taskFromArchiveEvent,
        createGroupEvent,
        deleteGroupEvent,
        modifyGroupEvent,
        addUserToGroupTask,
        deleteUserFromGroupTask,
        createNewMessageEvent,
        deleteMessageEvent,
        transformMessageEvent,
        addGeolocationEvent,
        deleteGeolocationEvent,
        alarm
    }

    /// <summary>
    /// Contact request state: None is an approved contact.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RequestType
    {
        None,
        Incoming,
        Outgoing
    }

    public enum ContactType
    {
        Contact,
        Group
    }
}
