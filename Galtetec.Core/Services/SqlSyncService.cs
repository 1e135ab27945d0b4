using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Galtetec.Core.Helpers;
using Galtetec.Core.Models;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Plugins.Messenger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite.Net.Async;
using SQLiteNetExtensionsAsync.Extensions;

namespace Galtetec.Core.Services
{
    /// <summary>
    /// The sync engine over the local SQLite store. User actions are sent at once, or queued as
    /// JSON in the preference "events" and sent by Sync, which applies the server's new events to
    /// the store and publishes the messages the screens listen for. The bool of the write members
    /// says whether the change message is published.
    /// </summary>
    public class SqlSyncService : ISyncService
    {
        public static event EventHandler SyncStarted;
        public static event EventHandler<SyncService> SyncFinished;

        // Static, as Droid's alarm service builds its own instance beside the registered one.
        private static readonly SemaphoreSlim _syncLock = new SemaphoreSlim(1);
        private static readonly object _queueLock = new object();
        private static readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1);

        private readonly IGaltetecService _galtetecService;
        private readonly ISharedPreferenceManager _sharedPreferenceManager;
        private readonly IAlarmService _alarmService;

        public SqlSyncService(IGaltetecService galtetecService, ISharedPreferenceManager sharedPreferenceManager, IAlarmService alarmService)
        {
            _galtetecService = galtetecService;
            _sharedPreferenceManager = sharedPreferenceManager;
            _alarmService = alarmService;
        }

        /// <summary>
        /// A queued event read back from its JSON: eventData and any other field ride along
        /// untyped, so the event is sent as it was queued.
        /// </summary>
        private class QueuedEvent : PostEvent
        {
            [JsonExtensionData]
            public IDictionary<string, JToken> rest;
        }

        private static Task<SQLiteAsyncConnection> Db()
        {
            return Mvx.Resolve<IDatabaseService>().GetConnection();
        }

        private void Publish<T>(T message) where T : MvxMessage
        {
            Mvx.Resolve<IMvxMessenger>().Publish(message);
        }

        private static void OnMainThread(Action action)
        {
            IMvxMainThreadDispatcher dispatcher;
            if (Mvx.TryResolve(out dispatcher))
                dispatcher.RequestMainThreadAction(action);
            else
                action();
        }

        private JArray ReadQueue()
        {
            // Text that looks like a date stays text, so each event is sent as it was queued.
            var json = _sharedPreferenceManager.ReadString("events");
            return string.IsNullOrEmpty(json) ? new JArray() : JArray.Load(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None });
        }

        /// <summary>
        /// The send is not awaited, so the caller stores its change at once whatever the network does.
        /// </summary>
        public Task AddEvent(PostData data)
        {
            // Serialised now, so later changes to the caller's objects reach neither the server nor the queue.
            Send(JObject.FromObject(data));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sends the event at once when nothing waits in the queue; else, or when the send fails,
        /// queues it for the next Sync. One at a time, so the events keep their order.
        /// </summary>
        private async void Send(JObject json)
        {
            await _sendLock.WaitAsync();
            try
            {
                bool waiting;
                lock (_queueLock)
                    waiting = ReadQueue().Count > 0;
                if (!waiting)
                {
                    try
                    {
                        await _galtetecService.AddEvent(Posted(json));
                        return;
                    }
                    catch (Exception)
                    {
                        // Queued below for the next Sync.
                    }
                }
                lock (_queueLock)
                {
                    var queue = ReadQueue();
                    queue.Add(json);
                    _sharedPreferenceManager.WriteString("events", queue.ToString(Formatting.None));
                    GaltetecSingletone.NeedSync = true;
                }
            }
            finally
            {
                _sendLock.Release();
            }
        }

        private static PostData Posted(JToken j)
        {
            return new PostData { token = (string)j["token"], deviceId = (string)j["deviceId"], @event = j["event"].ToObject<QueuedEvent>() };
        }

        /// <summary>
        /// Sends the queue and applies the new events; a full sync also pulls GetData, and
        /// isLoadTags reloads the profile, which carries the tags. SyncFinished is raised on every
        /// path; NeedSync is cleared only on success, and sent events leave the queue only then.
        /// </summary>
        public async Task Sync(bool isFull, bool isLoadTags = false)
        {
            var args = new SyncService();
            await _syncLock.WaitAsync();
            // An event on its way must reach the server before the pull, or the pull would drop it here.
            await _sendLock.WaitAsync();
            try
            {
                OnMainThread(() => SyncStarted?.Invoke(this, EventArgs.Empty));
                JArray sent;
                lock (_queueLock)
                    sent = ReadQueue();
                var result = await _galtetecService.Sync(new SyncData
                {
                    token = GaltetecSingletone.Token,
                    events = sent.Select(Posted).ToList(),
                    lastEventId = _sharedPreferenceManager.ReadInt("lastEventId"),
                    timeStamp = DateTime.UtcNow.ConvertToUnixTimestamp().ToString(CultureInfo.InvariantCulture),
                    deviceId = GaltetecSingletone.DeviceId
                });
                lock (_queueLock)
                    _sharedPreferenceManager.WriteString("events", new JArray(ReadQueue().Skip(sent.Count)).ToString(Formatting.None));

                foreach (var e in result.newEvents ?? new List<Event>())
                {
                    // One event that cannot be applied must not hold back the ones after it.
                    try
                    {
                        await Apply(e);
                    }
                    catch (Exception ex)
                    {
                        Mvx.Resolve<IReportService>().SendReport("Sync() event " + e.eventId + ": " + ex.Message);
                    }
                }
                _sharedPreferenceManager.WriteInt("lastEventId", result.lastEventId);
                SetPremium(result.premium_date_end);

                if (isFull)
                    await LoadData();
                else if (isLoadTags)
                    await SaveProfile(await _galtetecService.InitMe(GaltetecSingletone.Token));

                lock (_queueLock)
                    GaltetecSingletone.NeedSync = ReadQueue().Count > 0;
                args.Success = true;
                Publish(new SynchronizedMessage(this));
            }
            catch (Exception e)
            {
                GaltetecSingletone.NeedSync = true;
                args.Message = e.Message;
            }
            finally
            {
                _sendLock.Release();
                _syncLock.Release();
                OnMainThread(() => SyncFinished?.Invoke(this, args));
            }
        }

        /// <summary>
        /// GetData from the time of the previous pull (preference "fromDate"), stored as the
        /// initial load is.
        /// </summary>
        private async Task LoadData()
        {
            double fromDate;
            double.TryParse(_sharedPreferenceManager.ReadString("fromDate"), NumberStyles.Float, CultureInfo.InvariantCulture, out fromDate);
            var now = DateTime.UtcNow.ConvertToUnixTimestamp();
            var data = (await _galtetecService.GetData(GaltetecSingletone.Token, fromDate, _sharedPreferenceManager.ReadInt("lastEventId"))).GetData;

            await Store(data.tasks.Concat(data.group_tasks ?? new List<TaskEventData>()), data.users, data.groups);
            foreach (var id in data.taskDelete ?? new List<string>())
                await DeleteTask(new TaskEventData { id = id });
            if (data.initMe != null)
                await SaveProfile(data.initMe);
            _sharedPreferenceManager.WriteString("fromDate", now.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Signs in with the token: the profile and the whole of the user's data replace what the
        /// store held, and the preferences App.Initialize reads back are written.
        /// </summary>
        public async Task InitMe(string token)
        {
            var profile = await _galtetecService.InitMe(token);
            var all = await _galtetecService.InitAllData(token, Mvx.Resolve<IDeviceInfoService>().GetPlatform());

            GaltetecSingletone.Token = token;
            _sharedPreferenceManager.WriteString("token", token);
            _sharedPreferenceManager.WriteInt("DataVersion", GaltetecSingletone.DataVersion);
            await SaveProfile(profile);
            SetPremium(profile.premium_date_end);

            var db = await Db();
            await db.RunInTransactionAsync(c =>
            {
                c.DeleteAll<TaskEventData>(); c.DeleteAll<TaskUser>(); c.DeleteAll<CommentObj>(); c.DeleteAll<FileObj>();
                c.DeleteAll<SubClausesObj>(); c.DeleteAll<Contact>(); c.DeleteAll<Group>(); c.DeleteAll<ContactGroup>();
            });
            await Store(all.tasks.Concat(all.group_tasks ?? new List<TaskEventData>()), all.users, all.groups);
            _sharedPreferenceManager.WriteInt("lastEventId", all.lastEventId);
            _sharedPreferenceManager.WriteString("fromDate", DateTime.UtcNow.ConvertToUnixTimestamp().ToString(CultureInfo.InvariantCulture));
        }

        private async Task Store(IEnumerable<TaskEventData> tasks, List<Contact> users, List<GroupEventData> groups)
        {
            foreach (var contact in users ?? new List<Contact>())
                await StoreContact(contact, false);
            foreach (var group in groups ?? new List<GroupEventData>())
                await StoreGroup(group, false);
            foreach (var task in tasks)
                await StoreTask(task, false);
        }

        /// <summary>
        /// "", "none" or "null" (anything that is not a timestamp) means no premium.
        /// </summary>
        private void SetPremium(string premiumDateEnd)
        {
            double time;
            _sharedPreferenceManager.WriteString("premium_date_end", premiumDateEnd ?? "");
            GaltetecSingletone.PremiumTill = double.TryParse(premiumDateEnd, NumberStyles.Float, CultureInfo.InvariantCulture, out time)
                ? time.UnixTimeStampToDateTime()
                : new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        }

        public Task SaveProfile(ProfileResult profile)
        {
            GaltetecSingletone.Profile = profile;
            _sharedPreferenceManager.WriteString("initMe", JsonConvert.SerializeObject(profile));
            Publish(new ProfileChangedMessage(this));
            return Task.CompletedTask;
        }

        public Task SetAlarms()
        {
            _alarmService.SetAlarms(this);
            return Task.CompletedTask;
        }

        public Task SetDailyReportAlarm()
        {
            _alarmService.CancelReportAlarm();
            if (GaltetecSingletone.DailyLocalNotifications)
            {
                _alarmService.SetReportAlarm(GaltetecSingletone.NextReportDateTime);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Applies one incoming event to the store and publishes what its subscribers wait for.
        /// </summary>
        private async Task Apply(Event e)
        {
            var me = GaltetecSingletone.Profile.id;
            switch (e)
            {
                case TaskEvent t when t.eventType == EventType.deleteTaskEvent:
                    await DeleteTask(t.eventData);
                    break;
                case TaskEvent t:
                    await StoreTask(t.eventData, true);
                    break;
                case CommentEvent c:
                {
                    var comment = c.eventData;
                    var notifications = comment.notifications ?? new Notifications();
                    await UpdateOrInsertComment(comment);
                    var task = await GetTaskById(comment.taskId);
                    if (task != null)
                    {
                        task.notifications_eComment |= notifications.eComment;
                        task.notifications_sComment |= notifications.sComment;
                        await (await Db()).UpdateAsync(task);
                        notifications = new Notifications { eComment = task.notifications_eComment, sComment = task.notifications_sComment };
                    }
                    Publish(new NewCommentMessage(this, comment.taskId, comment, notifications));
                    Publish(new NotificationsChangedMessage(this));
                    break;
                }
                case AddFileEvent f:
                    await (await Db()).InsertOrReplaceAsync(f.eventData);
                    Publish(new NewFileMessage(this, f.eventData.task_id, f.eventData));
                    Publish(new UpdateFilesMessage(this));
                    break;
                case DeleteFileEvent f:
                    await (await Db()).DeleteAsync<FileObj>(f.eventData.id);
                    Publish(new FileDeletedMessage(this, f.eventData.task_id, f.eventData.id));
                    Publish(new UpdateFilesMessage(this));
                    break;
                case TaskUserEvent u:
                {
                    var task = await GetTaskById(u.eventData.id);
                    if (task == null)
                        break;
                    var taskUser = task.users.FirstOrDefault(x => x.id == u.eventData.executor);
                    if (u.eventType == EventType.deleteUserFromGroupTask)
                    {
                        task.users.Remove(taskUser);
                        await UpdateOrInsertTask(task, false);
                        Publish(new TaskUserDeletedMessage(this, task.id, taskUser ?? new TaskUser { id = u.eventData.executor }));
                    }
                    else
                    {
                        if (taskUser == null)
                            task.users.Add(taskUser = new TaskUser { id = u.eventData.executor, status = Models.TaskStatus.@new, activityTime = u.eventData.activityTime });
                        await UpdateOrInsertTask(task, false);
                        Publish(new TaskUserStatusChangedMessage(this, task.id, taskUser));
                    }
                    break;
                }
                case ContactEvent c when c.eventData.requestFrom != null && c.eventData.requestFrom.id != me:
                {
                    // The request goes the author's way; None when both asked (the server's data says so).
                    var from = c.eventData.requestFrom;
                    from.request = c.eventType != EventType.addContactEvent || from.request == RequestType.None ? RequestType.None
                        : c.eventAuthor == me ? RequestType.Outgoing : RequestType.Incoming;
                    await StoreContact(from, true);
                    break;
                }
                case ApproveContactEvent a:
                {
                    // The approver is the author; on the author's own devices it is userId. The
                    // requester's placeholder has a local id, so it is found by phone.
                    var mine = a.eventAuthor == me;
                    var contact = await FindContact(mine ? a.eventData.userId : a.eventAuthor, mine ? a.eventData.phone : a.eventData.sender?.phone_number);
                    if (contact == null)
                        break;
                    await DeleteContact(contact);
                    contact.id = mine ? a.eventData.userId : a.eventAuthor;
                    contact.request = RequestType.None;
                    contact.isRegistered = true;
                    await StoreContact(contact, true);
                    break;
                }
                case RemoveContactEvent r:
                {
                    var mine = r.eventAuthor == me;
                    var contact = await FindContact(mine ? r.eventData.userId : r.eventAuthor, mine ? r.eventData.phone_number : r.eventData.sender?.phone_number);
                    if (contact != null)
                        await DeleteContact(contact, true);
                    break;
                }
                case EditContactNameEvent n:
                {
                    var contact = await GetUserById(n.eventData.userId);
                    if (contact == null)
                        break;
                    contact.Name = n.eventData.name;
                    await UpdateOrInsertContact(contact);
                    break;
                }
                case EditProfileEvent p when p.eventData.profile != null:
                {
                    var profile = p.eventData.profile;
                    if (p.eventData.id == me)
                    {
                        GaltetecSingletone.Profile.profile.name = profile.name;
                        GaltetecSingletone.Profile.profile.avatar = profile.avatar;
                        GaltetecSingletone.Profile.profile.email = profile.email;
                        GaltetecSingletone.Profile.profile.description = profile.description;
                        await SaveProfile(GaltetecSingletone.Profile);
                        break;
                    }
                    var contact = await GetUserById(p.eventData.id);
                    if (contact == null)
                        break;
                    contact.Name = profile.name;
                    contact.Avatar = profile.avatar;
                    contact.Email = profile.email;
                    contact.Description = profile.description;
                    await UpdateOrInsertContact(contact);
                    Publish(new ProfileChangedMessage(this));
                    break;
                }
                case NotificationEvent n:
                {
                    var task = await GetTaskById(n.eventData.id);
                    if (task == null)
                        break;
                    if (n.eventData.type == "comment")
                        task.notifications_eComment = task.notifications_sComment = false;
                    else
                        task.notifications_eTask = task.notifications_sTask = false;
                    await UpdateTask(task);
                    break;
                }
                case ArchiveEvent a:
                {
                    var task = await GetTaskById(a.eventData.id);
                    if (task == null)
                        break;
                    var archived = a.eventType == EventType.taskToArchiveEvent;
                    if (task.executor == me)
                        task.archive_executor = archived;
                    if (task.scheduler == me)
                        task.archive_scheduler = archived;
                    await UpdateOrInsertTask(task);
                    break;
                }
                case GroupEvent g when g.eventType == EventType.deleteGroupEvent:
                {
                    var group = new Group { id = g.eventData.id };
                    await DeleteGroup(group);
                    Publish(new ContactDeletedMessage(this, group));
                    break;
                }
                case GroupEvent g:
                    await StoreGroup(g.eventData, true);
                    break;
            }
        }

        private async Task<Contact> FindContact(string id, string phone)
        {
            return (await GetContacts()).FirstOrDefault(c => c.id == id || (!string.IsNullOrEmpty(phone) && c.phone == phone));
        }

        /// <summary>
        /// A contact from the server replaces a local entry with the same phone and another id,
        /// such as the placeholder of an outgoing request.
        /// </summary>
        private async Task StoreContact(Contact contact, bool notify)
        {
            if (!string.IsNullOrEmpty(contact.phone))
                await (await Db()).ExecuteAsync("delete from Contact where phone = ? and id <> ?", contact.phone, contact.id);
            await UpdateOrInsertContact(contact, notify);
        }

        private async Task StoreGroup(GroupEventData data, bool notify)
        {
            var contacts = await GetContacts();
            var group = new Group { id = data.id, title = data.title, activityTime = data.activityTime, contacts = contacts.Where(c => data.users.Contains(c.id)).ToList() };
            await UpdateOrInsertGroup(group, notify);
        }

        /// <summary>
        /// Task JSON never carries subclauses, and a group task's modify event no users, so empty
        /// lists keep the stored ones. Members whose status changed are announced.
        /// </summary>
        private async Task StoreTask(TaskEventData task, bool notify)
        {
            var old = await GetTaskById(task.id);
            if (old != null)
            {
                if ((task.subclauses?.Count ?? 0) == 0)
                    task.subclauses = old.subclauses;
                if ((task.users?.Count ?? 0) == 0)
                    task.users = old.users;
            }
            await UpdateOrInsertTask(task, notify);
            if (notify && !string.IsNullOrEmpty(task.friend_group_id))
            {
                foreach (var user in task.users.Where(u => old == null || !old.users.Any(o => o.id == u.id && o.status == u.status)))
                    Publish(new TaskUserStatusChangedMessage(this, task.id, user));
            }
        }

        public async Task<TaskEventData> GetTaskById(string id)
        {
            return await (await Db()).FindWithChildrenAsync<TaskEventData>(id);
        }

        /// <summary>
        /// The tasks a person executes, or of a group (whose own copy has the group as executor).
        /// </summary>
        public async Task<List<TaskEventData>> GetUserTasks(string id, bool includeArchive)
        {
            var tasks = await (await Db()).GetAllWithChildrenAsync<TaskEventData>(t => t.executor == id || t.friend_group_id == id);
            return tasks.Where(t => includeArchive || !t.IsArchiveTask(t.scheduler, t.executor)).ToList();
        }

        public async Task<int> GetUserTasksCount(string id)
        {
            return await (await Db()).Table<TaskEventData>().Where(t => t.executor == id || t.friend_group_id == id).CountAsync();
        }

        /// <summary>
        /// Child rows no longer in the task's lists are removed.
        /// </summary>
        public async Task UpdateOrInsertTask(TaskEventData task, bool notify = true)
        {
            await (await Db()).InsertOrReplaceWithChildrenAsync(task, recursive: true);
            if (notify)
                Publish(new TasksCollectionChangedMessage(this, task));
        }

        /// <summary>
        /// The task row only (its notification flags), not its children.
        /// </summary>
        public async Task UpdateTask(TaskEventData task)
        {
            await (await Db()).UpdateAsync(task);
            Publish(new NotificationsChangedMessage(this));
            Publish(new TasksCollectionChangedMessage(this, task));
        }

        public async Task DeleteTask(TaskEventData task, bool notify = true)
        {
            var db = await Db();
            await db.RunInTransactionAsync(c =>
            {
                c.Delete<TaskEventData>(task.id);
                c.Execute("delete from CommentObj where taskId = ?", task.id);
                c.Execute("delete from FileObj where task_id = ?", task.id);
                c.Execute("delete from SubClausesObj where TaskId = ?", task.id);
                c.Execute("delete from TaskUser where taskId = ?", task.id);
            });
            if (notify)
                Publish(new TaskDeletedMessage(this, task));
        }

        public async Task UpdateOrInsertComment(CommentObj comment)
        {
            await (await Db()).InsertOrReplaceAsync(comment);
        }

        public async Task<List<Contact>> GetContacts()
        {
            return await (await Db()).Table<Contact>().ToListAsync();
        }

        public async Task<Contact> GetUserById(string id)
        {
            return id == null ? null : await (await Db()).FindAsync<Contact>(id);
        }

        /// <summary>
        /// The contact row only; its group links stay as they are.
        /// </summary>
        public async Task UpdateOrInsertContact(Contact contact, bool notify = true)
        {
            await (await Db()).InsertOrReplaceAsync(contact);
            if (notify)
                Publish(new ContactsCollectionChangedMessage(this, contact));
        }

        public async Task DeleteContact(Contact contact, bool notify = false)
        {
            var db = await Db();
            await db.DeleteAsync<Contact>(contact.id);
            await db.ExecuteAsync("delete from ContactGroup where ContactId = ?", contact.id);
            if (notify)
                Publish(new ContactDeletedMessage(this, contact));
        }

        public async Task<List<Group>> GetGroups()
        {
            return await (await Db()).GetAllWithChildrenAsync<Group>();
        }

        public async Task UpdateOrInsertGroup(Group group, bool notify = false)
        {
            await (await Db()).InsertOrReplaceWithChildrenAsync(group);
            if (notify)
                Publish(new ContactsCollectionChangedMessage(this, group));
        }

        public async Task DeleteGroup(Group group)
        {
            var db = await Db();
            await db.DeleteAsync<Group>(group.id);
            await db.ExecuteAsync("delete from ContactGroup where GroupId = ?", group.id);
        }
    }
}
