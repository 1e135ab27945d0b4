/*
 * Builds the task list screen for one contact, one group or the current user. ISyncService
 * supplies the tasks, their total count and the contacts, and RefreshItems sorts the in-memory
 * tasks into new, active, periodic and completed sections, publishing both GroupedList and a flat
 * MyTasks collection with section headings. The constructor's messenger subscriptions keep the
 * _tasks list in step with sync, task, contact and sort-order messages, and each path ends in
 * RefreshItems or a title update. Start sets the title before the first full refresh, which
 * reloads data and then refreshes the last-seen subtitle for a single contact. Task actions change
 * the task locally, redraw, then post an event and save the task through the sync service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using Galtetec.Core.Models;
using Galtetec.Core.Services;
using MvvmCross.Platform;
using Galtetec.Core.Helpers;
using TaskStatus = Galtetec.Core.Models.TaskStatus;

namespace Galtetec.Core.ViewModels
{
    using MvvmCross.Plugins.Messenger;
    using MvvmCross.Platform.Platform;
    using Properties;
    using SQLiteNetExtensionsAsync.Extensions;

    /// <summary>
    /// Tasks are shown for _userId, which holds a contact id, a group id when IsGroup is true, or
    /// the current profile id when no user was passed.
    /// </summary>
    public class TasksViewModel : MvxViewModel, IDisposable
    {
        private Guid _id = Guid.NewGuid();
        /// <summary>
        /// Working copy of the loaded tasks. ReloadItems replaces it whole; message handlers and
        /// commands edit it in place before RefreshItems rebuilds both views from it.
        /// </summary>
        private List<TaskEventData> _tasks = new List<TaskEventData>();
        /// <summary>
        /// Contacts that GetUserName searches to turn a scheduler id into a display name; filled by
        /// ReloadItems.
        /// </summary>
        private List<Contact> _users = new List<Contact>();
        /// <summary>
        /// Subtitle text. For a contact it is a last-seen phrase; for a group it is the
        /// comma-joined member names set by UpdateTitle.
        /// </summary>
        private string _lastActivity = "";
        private readonly ISyncService _syncService;

        public bool IsGroup { get; set; }

        /// <summary>
        /// Navigation parameters. A null userId means the current user's own tasks, and UpdateTitle
        /// or ReloadItems later replaces it with the profile id.
        /// </summary>
        public async void Init(string userId = null, bool isGroup = false)
        {
            _userId = userId;
            IsGroup = isGroup;
        }

        /// <summary>
        /// The wording is chosen by calendar day, not by elapsed time. For example, a time of 23:50
        /// yesterday gets the yesterday text even when it is now 00:05. The "t" format gives a
        /// short time and "g" gives a short date and time, both in the current culture.
        /// </summary>
        private void UpdateLastActivity(DateTime seen)
        {
            if (seen.Date == DateTime.Today)
            {
                _lastActivity = string.Format(Strings.LastSeenToday, seen.ToString("t"));
            }
            else if (seen.Date == DateTime.Today.AddDays(-1))
            {
                _lastActivity = string.Format(Strings.LastSeenYesterday, seen.ToString("t"));
            }
            else
            {
                _lastActivity = string.Format(Strings.LastSeen, seen.ToString("g"));
            }

            // The field is written directly, so the change is announced once here instead of
            // through the setter.
            RaisePropertyChanged(() => LastActivity);
        }

        /// <summary>
        /// Passed to GetUserTasks on reload. It also decides whether TasksCollectionChanged drops
        /// archived tasks and which archive row RefreshItems appends. ShowArchive and HideArchive
        /// toggle it.
        /// </summary>
        public bool IsArchiveVisible { get; set; } = false;

        public string LastActivity
        {
            get { return _lastActivity; }
            set
            {
                _lastActivity = value;
                RaisePropertyChanged(() => LastActivity);
            }
        }

        /// <summary>
        /// ContactDeleted sets this together with Close(this) when the shown contact is removed.
        /// </summary>
        protected bool _needClose; public bool NeedClose
        {
            get { return _needClose; }
            set
            {
                _needClose = value;
                RaisePropertyChanged(() => NeedClose);
            }
        }

        /// <summary>
        /// Each subscription token is kept so that Dispose can end that subscription.
        /// </summary>
        private MvxSubscriptionToken _collectionChangeSubscriptionToken;
        private MvxSubscriptionToken _notificationsChangeSubscriptionToken;
        private MvxSubscriptionToken _contactChangeSubscriptionToken;
        private MvxSubscriptionToken _synchronizedSubscriptionToken;
        private MvxSubscriptionToken _taskDeletedSubscriptionToken;
        private MvxSubscriptionToken _contactDeletedMvxSubscriptionToken;

        /// <summary>
        /// The subscriptions start here, so a message can arrive before Init or Start run. Handlers
        /// that compare against UserId see whatever _userId holds at that moment.
        /// </summary>
        public TasksViewModel(ISyncService syncService, IMvxMessenger messenger)
        {
            _syncService = syncService;
            _messenger = messenger;

            // A finished sync triggers a reload without the progress indicator.
            _synchronizedSubscriptionToken = _messenger.Subscribe<SynchronizedMessage>((message) =>
            {
                SyncServiceOnSynchronized();
            });

            _collectionChangeSubscriptionToken =
                _messenger.Subscribe<TasksCollectionChangedMessage>(TasksCollectionChanged);

            _notificationsChangeSubscriptionToken =
                _messenger.Subscribe<NotificationsChangedMessage>((message) =>
                {
                    UpdateNotificationsCounter();
                });

            // A contact change can alter the shown name, avatar or group members, so only the
            // title is refreshed.
            _contactChangeSubscriptionToken =
                _messenger.Subscribe<ContactsCollectionChangedMessage>(async (message) =>
                {
                    await UpdateTitle();
                });

            _taskDeletedSubscriptionToken =
                _messenger.Subscribe<TaskDeletedMessage>(TaskDeleted);

            _contactDeletedMvxSubscriptionToken =
                messenger.Subscribe<ContactDeletedMessage>(ContactDeleted);

            // A sort change needs no reload, because RefreshItems re-sorts the tasks already in
            // memory by the profile's current setting.
            _tasksSortOrderChangedToken =
                messenger.Subscribe<TasksSortOrderChangedMessage>((message) =>
                {
                    RefreshItems();
                });
        }


        /// <summary>
        /// The task is matched by id, so a different object for the same task still removes the
        /// loaded one. An unknown id changes nothing and causes no redraw.
        /// </summary>
        private void TaskDeleted(TaskDeletedMessage taskDeletedMessage)
        {
            TaskEventData task = _tasks.FirstOrDefault(t => t.id == taskDeletedMessage.Task.id);

            if (task != null)
            {
                _tasks.Remove(task);
                RefreshItems();
            }
        }

        /// <summary>
        /// Messenger callbacks return void, so this silent full refresh runs without being awaited
        /// by the sender.
        /// </summary>
        private async void SyncServiceOnSynchronized()
        {
            await FullRefresh(false);
        }

        /// <summary>
        /// Inserts, replaces or removes the changed task depending on whether it still belongs to
        /// this screen: by friend_group_id for a group, and by executor for a person. For example,
        /// a task reassigned from this executor to another is found by id but fails the executor
        /// test, so it is removed.
        /// </summary>
        private async void TasksCollectionChanged(TasksCollectionChangedMessage message)
        {
            if (IsGroup)
            {
                TaskEventData task = _tasks.FirstOrDefault(t => t.id == message.Task.id);

                if (task != null)
                {
                    if (message.Task.friend_group_id == UserId)
                    {
                        // Replacing at the same index keeps the task's place in the list, and the
                        // message's object becomes the stored one.
                        _tasks[_tasks.IndexOf(task)] = message.Task;
                    }
                    else
                    {
                        _tasks.Remove(task);
                    }
                }
                else
                {
                    if (message.Task.friend_group_id == UserId)
                    {
                        _tasks.Add(message.Task);
                    }
                }
            }
            else
            {
                TaskEventData task = _tasks.FirstOrDefault(t => t.id == message.Task.id);

                if (task != null)
                {
                    if (message.Task.executor == UserId)
                    {
                        _tasks[_tasks.IndexOf(task)] = message.Task;
                    }
                    else
                    {
                        _tasks.Remove(task);
                    }
                }
                else
                {
                    if (message.Task.executor == UserId)
                    {
                        _tasks.Add(message.Task);
                    }
                }

                // A task that belongs here is still dropped while the archive is hidden if
                // IsArchiveTask reports it archived for its scheduler and executor. Remove can
                // find it because the replace or add above just stored this same message object.
                if ((message.Task.executor == UserId) && !IsArchiveVisible && message.Task.IsArchiveTask(message.Task.scheduler, message.Task.executor))
                {
                    _tasks.Remove(message.Task);
                }
            }

            RefreshItems();
        }

        public int NotificationsCounter
        {
            get { return _notificationsCounter; }
            set
            {
                _notificationsCounter = value;
                RaisePropertyChanged(() => NotificationsCounter);
            }
        }

        private int _notificationsCounter;

        /// <summary>
        /// UpdateTitle runs first. It can set _userId to the profile id or close the screen for a
        /// missing contact or group before FullRefresh shows progress and loads tasks.
        /// </summary>
        public override async void Start()
        {
            base.Start();
            await UpdateTitle();
            await FullRefresh(true);
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; RaisePropertyChanged(() => IsLoading); }
        }

        private string _avatarUrl;

        /// <summary>
        /// Fills UserName, AvatarUrl and, for groups, the subtitle. The source depends on the case:
        /// the profile for the current user, the local database for a group, and the sync service
        /// for a contact.
        /// </summary>
        public async Task UpdateTitle()
        {
            // A null id and the profile's own id both mean the current user's screen; the null
            // case is normalised to the profile id here.
            if (UserId == null || _userId == GaltetecSingletone.Profile.id)
            {
                _userId = GaltetecSingletone.Profile.id;
                UserName = GaltetecSingletone.Profile.profile.name;
            }
            else if (IsGroup)
            {
                // The group is read with its child records loaded, which supplies group.contacts
                // for the member-name subtitle below.
                var db = await Mvx.Resolve<IDatabaseService>().GetConnection();
                var group = await db.FindWithChildrenAsync<Group>(_userId);

                if (group != null)
                {
                    UserName = group.Title;
                    AvatarUrl = group.AvatarUrl;
                    // Groups show member names instead of a last-seen time. FullRefresh skips
                    // UpdateLastActivity for groups, so this text is not overwritten.
                    _lastActivity = string.Join(", ", group.contacts.Select(c => c.Name).ToArray());
                    RaisePropertyChanged(() => LastActivity);
                }
                else
                {
                    // A group that is not in the local database closes the screen.
                    Close(this);
                }
            }
            else
            {
                var contact = await _syncService.GetUserById(UserId);

                if (contact == null)
                {
                    Close(this);
                    return;
                }

                UserName = contact.Name;
                AvatarUrl = contact.Avatar;
            }
        }

        /// <summary>
        /// The finally block clears IsLoading even when reloading throws, whether or not
        /// showProgress turned it on. The last-activity step is reached only after a successful
        /// reload.
        /// </summary>
        public async Task FullRefresh(bool showProgress)
        {
            try
            {
                var watch = new Stopwatch();

                watch.Start();

                if (showProgress)
                {
                    IsLoading = true;
                }

                await ReloadItems();
                RefreshItems();
                watch.Stop();
            }
            finally
            {
                IsLoading = false;
            }

            if (!IsGroup)
            {
                await UpdateLastActivity();
            }
        }

        /// <summary>
        /// Shows the cached last-seen time first, then asks the server for a newer value and stores
        /// it on the contact. On the current user's own screen it does nothing.
        /// </summary>
        private async Task UpdateLastActivity()
        {
            if (_userId != GaltetecSingletone.Profile.id)
            {
                var contact = await _syncService.GetUserById(_userId);

                if (contact == null)
                {
                    Close(this);
                    return;
                }

                var seen = contact.last_activity;

                // A last_activity of 0 means no timestamp; activityTime holds the same Unix time
                // as text and is parsed instead. If parsing fails, seen stays 0 and no time is shown.
                if (seen.Equals(0) && !String.IsNullOrEmpty(contact.activityTime))
                {
                    double.TryParse(contact.activityTime, out seen);
                }

                if (!seen.Equals(0))
                {
                    UpdateLastActivity(seen.UnixTimeStampToDateTime().ToLocalTime());
                }

                // Any failure of the server call is caught here, which leaves the cached time on
                // screen and the database unchanged.
                try
                { 
                    var lastActivityResult = await Mvx.Resolve<IGaltetecService>().GetLastActivity(_userId);

                    // A server value of 0 is treated as no data. Only a non-zero value overwrites
                    // the cached time and is saved back to the contact record.
                    if (!lastActivityResult.last_activity.Equals(0))
                    {
                        seen = lastActivityResult.last_activity;
                        contact.last_activity = seen;
                        await Mvx.Resolve<IDatabaseService>().InsertOrUpdateContact(contact);
                    }
                }
                catch(Exception) {}

                // Redraws with the server time. With no server value this repeats the earlier call
                // using the same cached time.
                if (!seen.Equals(0))
                {
                    UpdateLastActivity(seen.UnixTimeStampToDateTime().ToLocalTime());
                }
            }
        }

        /// <summary>
        /// Groups always get an empty string. A blank stored path gives null, and any other path is
        /// prefixed with GaltetecService.ApiUrl; for example, "/a.png" becomes ApiUrl followed by
        /// "/a.png".
        /// </summary>
        public string AvatarUrl
        {
            get
            {
                return IsGroup ? "" : string.IsNullOrWhiteSpace(_avatarUrl) ? null : GaltetecService.ApiUrl + _avatarUrl;
            }
            set
            {
                _avatarUrl = value;
                RaisePropertyChanged(() => AvatarUrl);
            }
        }

        /// <summary>
        /// Resource name of the fallback image, chosen by IsGroup.
        /// </summary>
        public string DefaultAvatar
        {
            get
            {
                return IsGroup ? "group_icon" : "avatar";
            }
        }

        /// <summary>
        /// Rebuilds the views from whatever _tasks already holds, without calling the sync service.
        /// </summary>
        protected override async void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);
            RefreshItems();
        }

        /// <summary>
        /// Makes three sequential service calls. _allTasksCount is the user's total count, which
        /// takes no archive flag; RefreshItems compares it with the loaded count to decide whether
        /// to offer the load-archive row.
        /// </summary>
        public async Task ReloadItems()
        {
            if (UserId == null)
            {
                _userId = GaltetecSingletone.Profile.id;
            }

            _tasks = await _syncService.GetUserTasks(UserId, IsArchiveVisible);
            _allTasksCount = await _syncService.GetUserTasksCount(UserId);
            _users = await _syncService.GetContacts();
        }

        /// <summary>
        /// Rebuilds GroupedList and MyTasks from _tasks in section order: new, active, periodic,
        /// completed. It then sets section headings and the notification counter, so every change
        /// to _tasks needs this call to become visible.
        /// </summary>
        public void RefreshItems()
        {
            IEnumerable<TaskEventData> newTasks;
            IEnumerable<TaskEventData> activeTasks;
            IEnumerable<TaskEventData> compTasks;

            if (IsGroup)
            {
                // For groups, the section comes from the members' statuses. Any member still new
                // places the task in New; otherwise any member at work places it in Active;
                // otherwise it goes to Completed. For example, [work, compl] gives Active and
                // [compl, dis_app] gives Completed. Tasks with null users fall in none of these
                // three.
                newTasks = _tasks.Where(t => t.users != null && t.users.Any(u => u.status == TaskStatus.@new));
                activeTasks = _tasks.Where(t => t.users != null && t.users.All(u => !u.status.Equals(TaskStatus.@new)) && t.users.Any(u => u.status == TaskStatus.work));
                compTasks = _tasks.Where(t => t.users != null && t.users.All(u => !u.status.Equals(TaskStatus.@new))
                                              && t.users.All(u => u.status != TaskStatus.work));
            }
            else
            {
                // For a person, Active takes work or repeat tasks that have no recurrence, and
                // those with one go to Periodic below. Statuses outside these lists appear in no
                // section.
                newTasks = _tasks.Where(t => t.status == TaskStatus.@new);
                activeTasks = _tasks.Where(t => (t.status == TaskStatus.work || t.status == TaskStatus.repeat) && String.IsNullOrWhiteSpace(t.recurrence));
                compTasks = _tasks.Where(t => t.status == TaskStatus.compl || t.status == TaskStatus.un_compl || t.status == TaskStatus.dis_app);
            }
            // Periodic uses the task's own status in both modes, so a group task can appear here
            // as well as in a member-based section.
            var periodicTasks = _tasks.Where(t => (t.status == TaskStatus.work || t.status == TaskStatus.repeat) && !String.IsNullOrWhiteSpace(t.recurrence));

            // A b_work setting of "time.begin" sorts every section ascending by time_begin. Any
            // other value, or no sort settings at all, sorts newest first.
            if (GaltetecSingletone.Profile.tasksSort != null && GaltetecSingletone.Profile.tasksSort.b_work == "time.begin")
            {
                newTasks = newTasks.OrderBy(t => t.time_begin);
                activeTasks = activeTasks.OrderBy(t => t.time_begin);
                periodicTasks = periodicTasks.OrderBy(t => t.time_begin);
                compTasks = compTasks.OrderBy(t => t.time_begin);
            }
            else
            {
                newTasks = newTasks.OrderByDescending(t => t.time_begin);
                activeTasks = activeTasks.OrderByDescending(t => t.time_begin);
                periodicTasks = periodicTasks.OrderByDescending(t => t.time_begin);
                compTasks = compTasks.OrderByDescending(t => t.time_begin);
            }

            // A new list is built on every call. The property setter raises nothing, so the
            // explicit RaisePropertyChanged below announces the change.
            GroupedList = new List<TasksGroup>();

            // The sorted query is materialised once, and each task is wrapped with its scheduler's
            // display name from GetUserName and the status that the wrapper should show.
            var viewmodelNew = newTasks.ToList().Select(s => new TaskWrapper(s, this, GetUserName(s.scheduler), TaskStatus.@new)).ToList();

            if (viewmodelNew.Count > 0)
            {
                // On the current user's own screen new tasks are titled Incoming; on a contact's
                // or group's screen they are titled Outgoing.
                if (UserId == GaltetecSingletone.Profile.id)
                {
                    GroupedList.Add(new TasksGroup(Strings.Incoming, viewmodelNew));
                }
                else
                {
                    GroupedList.Add(new TasksGroup(Strings.Outgoing, viewmodelNew));
                }
            }

            var viewmodelActive = activeTasks.ToList().Select(s => new TaskWrapper(s, this, GetUserName(s.scheduler), TaskStatus.work)).ToList();
            if (viewmodelActive.Count > 0)
                GroupedList.Add(new TasksGroup(Strings.Active, viewmodelActive));

            var viewmodelPeriodicTasks = periodicTasks.ToList().Select(s => new TaskWrapper(s, this, GetUserName(s.scheduler), TaskStatus.periodic)).ToList();
            if (viewmodelPeriodicTasks.Count > 0)
            {
                GroupedList.Add(new TasksGroup(Strings.Periodic, viewmodelPeriodicTasks));
            }

            // A completed wrapper shows compl only when there are no members or every member
            // completed. Any other member status shows disapprove; for example, [compl, un_compl]
            // gives disapprove.
            var viewmodelCompleted = compTasks.ToList().Select(s => new TaskWrapper(s, this, GetUserName(s.scheduler)
                            , s.users == null || s.users.All(u => u.status == TaskStatus.compl) ? TaskStatus.compl : TaskStatus.disapprove)).ToList();

            // Appends a load-archive row, which is an empty placeholder task flagged
            // IsLoadArchiveButton. It is added while the archive is hidden and fewer tasks are
            // loaded than exist, for example 25 loaded out of 40.
            if (!IsArchiveVisible && _allTasksCount > _tasks.Count)
            {
                viewmodelCompleted.Add(new TaskWrapper(new TaskEventData(), this, "", TaskStatus.work) { IsLoadArchiveButton = true }); 
            }

            // While the archive is shown, a hide row is appended instead. DoEditCommand handles
            // both rows when they are selected.
            if (IsArchiveVisible)
            {
                viewmodelCompleted.Add(new TaskWrapper(new TaskEventData(), this, "", TaskStatus.work) { IsHideArchiveButton = true });
            }

            // The completed section can exist even when it holds only one of these button rows.
            if (viewmodelCompleted.Count > 0)
                GroupedList.Add(new TasksGroup(Strings.Completed, viewmodelCompleted));

            RaisePropertyChanged(() => GroupedList);

            // viewmodelNew is reused as the flat list; GroupedList's new section is a copy made by
            // TasksGroup, so the appended items stay out of it.
            var tasks = viewmodelNew;
            tasks.AddRange(viewmodelActive);
            tasks.AddRange(viewmodelPeriodicTasks);
            tasks.AddRange(viewmodelCompleted);

            // Assigning a new collection raises MyTasks' change notice. FindSections then heads
            // the first row of each section type.
            MyTasks = new ObservableCollection<TaskWrapper>(tasks);
            FindSections();

            UpdateNotificationsCounter();
        }

        /// <summary>
        /// Counts rows scheduled by the current user that carry a task or comment notification
        /// flag. On any exception the counter keeps its old value, and IReportService receives the
        /// error plus serialized MyTasks and profile data.
        /// </summary>
        private void UpdateNotificationsCounter()
        {
            try
            {
                NotificationsCounter =
                    MyTasks.Count(t =>
                                  t.TaskEventData.scheduler == GaltetecSingletone.Profile.id && t.TaskEventData.notifications_sTask ||
                                  t.TaskEventData.scheduler == GaltetecSingletone.Profile.id && t.TaskEventData.notifications_sComment);
            }
            catch (Exception e)
            {
                var sender = Mvx.Resolve<IReportService>();
                if (sender != null)
                {
                    sender.SendReport(
                        "UpdateNotificationsCounter" +
                        "\r\n" + e.Message + "\nStackTrace:" + e.StackTrace, "");
                    sender.SendReport(
                        "UpdateNotificationsCounter" +
                        "\r\n" + Newtonsoft.Json.JsonConvert.SerializeObject(MyTasks) + "; Profile: "+ Newtonsoft.Json.JsonConvert.SerializeObject(GaltetecSingletone.Profile), "");
                }
            }
            
        }

        /// <summary>
        /// Returns the Me string for the current user, the contact's name when found, or an empty
        /// string when the scheduler is unknown.
        /// </summary>
        private string GetUserName(string scheduler)
        {
            if (scheduler == GaltetecSingletone.Profile.id)
            {
                return Strings.Me;
            }

            // SingleOrDefault throws if two contacts share the same id.
            Contact contact = _users.SingleOrDefault(u => u.id.Equals(scheduler));
            return contact == null ? "" : contact.Name;
        }

        private void ClearSections()
        {
            var former = MyTasks.Where(t => !String.IsNullOrEmpty(t.SectionText)).ToList();

            foreach (var taskWrapper in MyTasks)
            {
                taskWrapper.SectionText = "";
            }
        }

        /// <summary>
        /// Sets a heading only on the first row of each SectionType; other rows keep whatever
        /// SectionText they already had.
        /// </summary>
        public virtual void FindSections()
        {
            var newTask = MyTasks.FirstOrDefault(p => p.SectionType == SectionType.New);
            if (newTask != null)
            {
                // The first New row is always headed Incoming, even on screens where GroupedList
                // titles that section Outgoing.
                newTask.SectionText = Strings.Incoming;
            }

            var inWorkTask = MyTasks.FirstOrDefault(p => p.SectionType == SectionType.InWork);
            if (inWorkTask != null)
            {
                inWorkTask.SectionText = Strings.Active;
            }

            var periodicTask = MyTasks.FirstOrDefault(p => p.SectionType == SectionType.Periodic);
            if (periodicTask != null)
            {
                periodicTask.SectionText = Strings.Periodic;
            }

            var completedTask = MyTasks.FirstOrDefault(p => p.SectionType == SectionType.Completed);
            if (completedTask != null)
            {
                completedTask.SectionText = Strings.Completed;
            }

        }

        private ObservableCollection<TaskWrapper> _myTasks = new ObservableCollection<TaskWrapper>();
        private List<TasksGroup> _groupedList = new List<TasksGroup>();

        public ObservableCollection<TaskWrapper> MyTasks
        {
            get { return _myTasks; }
            set { _myTasks = value; RaisePropertyChanged(() => MyTasks); }
        }

        public List<TasksGroup> GroupedList
        {
            get { return _groupedList; }
            set { _groupedList = value; ; }
        }

        private TaskWrapper _selectedItem;
        public TaskWrapper SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        private string _userName;
        private string _userId;
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; RaisePropertyChanged(() => UserName); }
        }

        private int _allTasksCount;

        /// <summary>
        /// Created lazily and cached, so every read returns the same command instance.
        /// </summary>
        private MvxCommand _startCommand;
        public MvxCommand StartCommand
        {
            get
            {
                _startCommand = _startCommand ?? new MvxCommand(DoStartCommand);
                return _startCommand;
            }
        }

        /// <summary>
        /// Finds the row by reference to the given task object, so another object with the same id
        /// does not match. SingleOrDefault throws if that object is wrapped twice.
        /// </summary>
        public async Task MarkAsRead(TaskEventData taskEventData)
        {
            TaskWrapper selectedTask = MyTasks.SingleOrDefault(tw => tw.TaskEventData == taskEventData);

            if (selectedTask != null)
            {
                // Only a set eTask flag leads to any work: the flag is cleared, a
                // remove-notification event for the task id is queued, and then the task is saved.
                if (selectedTask.eTask)
                {
                    selectedTask.eTask = false;
                    var notificationEvent = PostRemoveNotificationEvent.CreateRemoveNotificationPostEvent(new NotificationEventData() {type = "task", id = selectedTask.TaskEventData.id});
                    await _syncService.AddEvent(new PostData() { @event = notificationEvent, token = GaltetecSingletone.Token });
                    await _syncService.UpdateOrInsertTask(selectedTask.TaskEventData, true);
                }
            }
        }

        private void DoStartCommand()
        {
            var selectedTask = SelectedItem;
            if (selectedTask == null)
            {
                return;
            }
        }

        /// <summary>
        /// Removes the task from view first. It then posts a delete when the current user scheduled
        /// the task, or a reject that marks it dis_app otherwise, and finally deletes it locally.
        /// </summary>
        public async void DoDeleteOrRejectCommand(TaskEventData task)
        {
            var loadedTask = _tasks.FirstOrDefault(t => t.id == task.id);
            if (loadedTask != null)
            {
                _tasks.Remove(loadedTask);
            }
            RefreshItems();
            // The activity time is stamped as a Unix timestamp before the event is built, so the
            // event carries it.
            task.time_activityTime = DateTime.UtcNow.ConvertToUnixTimestamp();

            PostTaskEvent postEvent;

            // Only the scheduler deletes; any other user, such as the executor, rejects.
            if (task.scheduler == GaltetecSingletone.Profile.id)
            {
                postEvent = PostTaskEvent.CreateDeletePostTaskEvent(task);
            }
            else
            {
                task.status = Models.TaskStatus.dis_app;
                postEvent = PostTaskEvent.CreateRejectPostTaskEvent(task);
            }

            await _syncService.AddEvent(new PostData() { @event = postEvent, token = GaltetecSingletone.Token });

            await _syncService.DeleteTask(task, false);
        }

        /// <summary>
        /// un_compl counts as completed in personal mode, so the task stays in the Completed
        /// section after this redraw. It is then posted and saved.
        /// </summary>
        public async void DoUncompleteCommand(TaskEventData task)
        {
            task.status = TaskStatus.un_compl;
            task.time_activityTime = DateTime.UtcNow.ConvertToUnixTimestamp();
            RefreshItems();
            PostTaskEvent postEvent = PostTaskEvent.CreateUncompletePostTaskEvent(task);
            await _syncService.AddEvent(new PostData() { @event = postEvent, token = GaltetecSingletone.Token });

            await _syncService.UpdateOrInsertTask(task, true);
        }

        public async void DoCompleteCommand(TaskEventData task)
        {
            task.status = TaskStatus.compl;
            task.time_activityTime = DateTime.UtcNow.ConvertToUnixTimestamp();
            RefreshItems();
            PostTaskEvent postEvent = PostTaskEvent.CreateCompletePostTaskEvent(task);
            await _syncService.AddEvent(new PostData() { @event = postEvent, token = GaltetecSingletone.Token });

            await _syncService.UpdateOrInsertTask(task, true);
        }

        /// <summary>
        /// This action neither calls RefreshItems nor passes true when saving, unlike complete and
        /// uncomplete, so this method does not redraw the list.
        /// </summary>
        public async void DoAcceptCommand(TaskEventData task)
        {
            task.status = TaskStatus.work;
            task.time_activityTime = DateTime.UtcNow.ConvertToUnixTimestamp();
            PostTaskEvent postEvent = PostTaskEvent.CreateAcceptPostTaskEvent(task);
            await _syncService.AddEvent(new PostData() { @event = postEvent, token = GaltetecSingletone.Token });

            await _syncService.UpdateOrInsertTask(task, false);
        }

        /// <summary>
        /// Sets archive flags by role. A self-assigned task is archived for both sides; otherwise
        /// only the current user's side is set. For example, with scheduler A, executor B and
        /// current user A, only archive_scheduler is set.
        /// </summary>
        public async void DoArchiveCommand(TaskEventData task)
        {
            // RefreshItems filters by status only, so the redraw after this does not by itself
            // remove the task from the list.
            if (task.executor == task.scheduler)
            {
                task.archive_executor = true;
                task.archive_scheduler = true;
            }
            else
            {
                if (task.executor == GaltetecSingletone.Profile.id)
                {
                    task.archive_executor = true;
                }
                else
                {
                    task.archive_scheduler = true;
                }
            }

            RefreshItems();
            PostArchiveEvent postEvent = PostArchiveEvent.CreateTaskToArchivePostEvent(new ArchiveEventData() { id = task.id });
            postEvent.eventType = EventType.taskToArchiveEvent;

            await _syncService.AddEvent(new PostData() { @event = postEvent, token = GaltetecSingletone.Token });
            await _syncService.UpdateOrInsertTask(task, true);
        }

        public async void DoRepeatCommand(TaskEventData task)
        {
            // Group tasks only get a redraw and an alert, and nothing is sent or saved.
            if (!String.IsNullOrEmpty(task.friend_group_id))
            {
                RefreshItems();
                Mvx.Resolve<IAlertDialogService>().ShowAlert("Galtetec", Strings.NotImplementedForGroupTasks);
                return;
            }

            // Restarting as new with both archive flags cleared moves the task back into the New
            // section and out of archive filtering.
            task.status = Models.TaskStatus.@new;
            task.time_activityTime = DateTime.UtcNow.ConvertToUnixTimestamp();
            task.archive_executor = false;
            task.archive_scheduler = false;

            RefreshItems();

            PostTaskEvent postEvent = PostTaskEvent.CreateRepeatPostTaskEvent(task, null);
            await _syncService.AddEvent(new PostData() { @event = postEvent, token = GaltetecSingletone.Token });

            await _syncService.UpdateOrInsertTask(task, true);
        }

        public async void DoResendCommand(TaskEventData task)
        {
            if (!String.IsNullOrEmpty(task.friend_group_id))
            {
                RefreshItems();
                Mvx.Resolve<IAlertDialogService>().ShowAlert("Galtetec", Strings.NotImplementedForGroupTasks);
                return;
            }

            // Resend puts the task straight back to work instead of new, clears the archive flags,
            // and saves with false like accept.
            task.status = TaskStatus.work;
            task.time_activityTime = DateTime.UtcNow.ConvertToUnixTimestamp();
            task.archive_executor = false;
            task.archive_scheduler = false;
            RefreshItems();

            PostTaskEvent postEvent = PostTaskEvent.CreateResendPostTaskEvent(task);
            await _syncService.AddEvent(new PostData() { @event = postEvent, token = GaltetecSingletone.Token });

            await _syncService.UpdateOrInsertTask(task, false);
        }

        private MvxCommand _editCommand;
        public MvxCommand EditCommand
        {
            get
            {
                _editCommand = _editCommand ?? new MvxCommand(DoEditCommand);
                return _editCommand;
            }
        }

        /// <summary>
        /// Dispatches on the selected row. Archive rows toggle the archive, and real tasks open a
        /// screen chosen by status, with the My variants when scheduler equals executor. Other
        /// statuses open nothing.
        /// </summary>
        public virtual async void DoEditCommand()
        {
            if (SelectedItem != null)
            {
                if (SelectedItem.IsLoadArchiveButton)
                {
                    await ShowArchive();
                }
                else if (SelectedItem.IsHideArchiveButton)
                {
                    await HideArchive();
                }
                else if (SelectedItem.TaskEventData.status == TaskStatus.@new)
                {
                    ShowViewModel<NewTaskViewModel>(new { taskId = SelectedItem.TaskEventData.id });
                }
                else if (SelectedItem.TaskEventData.status == TaskStatus.work)
                {
                    // A self-assigned task, where scheduler equals executor, opens the My screen
                    // variant.
                    if (SelectedItem.TaskEventData.scheduler == SelectedItem.TaskEventData.executor)
                    {
                        ShowViewModel<MyWorkTaskViewModel>(new { taskId = SelectedItem.TaskEventData.id });
                    }
                    else
                    {
                        ShowViewModel<WorkTaskViewModel>(new { taskId = SelectedItem.TaskEventData.id });
                    }
                }
                else if (SelectedItem.TaskEventData.status == TaskStatus.compl || SelectedItem.TaskEventData.status == TaskStatus.un_compl)
                {
                    if (SelectedItem.TaskEventData.scheduler == SelectedItem.TaskEventData.executor)
                    {
                        ShowViewModel<CompleteMyTaskViewModel>(new { taskId = SelectedItem.TaskEventData.id });
                    }
                    else
                    {
                        ShowViewModel<CompleteTaskViewModel>(new { taskId = SelectedItem.TaskEventData.id });
                    }
                }
                else if (SelectedItem.TaskEventData.status == TaskStatus.dis_app)
                {
                    ShowViewModel<RejectTaskViewModel>(new { taskId = SelectedItem.TaskEventData.id });
                }
            }
        }

        /// <summary>
        /// Removes the button row at once so it disappears before the reload. FullRefresh then
        /// rebuilds MyTasks, which now ends with the hide row.
        /// </summary>
        public async Task ShowArchive()
        {
            var loadArchiveButton = MyTasks.SingleOrDefault(t => t.IsLoadArchiveButton);
            if (loadArchiveButton != null)
            {
                MyTasks.Remove(loadArchiveButton);
            }

            IsArchiveVisible = true;
            RaisePropertyChanged(() => IsArchiveVisible);

            await FullRefresh(true);
        }

        public async Task HideArchive()
        {
            var hideArchiveButton = MyTasks.SingleOrDefault(t => t.IsHideArchiveButton);
            if (hideArchiveButton != null)
            {
                MyTasks.Remove(hideArchiveButton);
            }

            IsArchiveVisible = false;
            RaisePropertyChanged(() => IsArchiveVisible);

            await FullRefresh(true);
        }

        /// <summary>
        /// Applies the same status dispatch as the parameterless overload to a task passed in
        /// directly, without handling archive rows.
        /// </summary>
        public virtual void DoEditCommand(TaskEventData task)
        {
            if (task != null)
            {
                if (task.status == TaskStatus.@new)
                {
                    ShowViewModel<NewTaskViewModel>(new { taskId = task.id });
                }
                else if (task.status == TaskStatus.work)
                {
                    if (task.scheduler == task.executor)
                    {
                        ShowViewModel<MyWorkTaskViewModel>(new { taskId = task.id });
                    }
                    else
                    {
                        ShowViewModel<WorkTaskViewModel>(new { taskId = task.id });
                    }
                }
                else if (task.status == TaskStatus.compl || task.status == TaskStatus.un_compl)
                {
                    if (task.scheduler == task.executor)
                    {
                        ShowViewModel<CompleteMyTaskViewModel>(new { taskId = task.id });
                    }
                    else
                    {
                        ShowViewModel<CompleteTaskViewModel>(new { taskId = task.id });
                    }
                }
                else if (task.status == TaskStatus.dis_app)
                {
                    ShowViewModel<RejectTaskViewModel>(new { taskId = task.id });
                }
            }
        }

        private MvxCommand<bool> _addTaskCommand;

        /// <summary>
        /// Its bool parameter is forwarded as showExecutors to AddTaskViewModel.
        /// </summary>
        public ICommand AddTaskCommand
        {
            get
            {
                _addTaskCommand = _addTaskCommand ?? new MvxCommand<bool>(DoAddTaskCommand);
                return _addTaskCommand;
            }
        }

        /// <summary>
        /// Read-only from outside; Init, UpdateTitle and ReloadItems write _userId.
        /// </summary>
        public string UserId
        {
            get { return _userId; }
        }

        private IMvxMessenger _messenger;
        private MvxCommand _openProfileCommand;

        private void DoAddTaskCommand(bool showExecutors = false)
        {
            ShowViewModel<ViewModels.Tasks.AddTaskViewModel>(new { showExecutors = showExecutors });
        }

        public ICommand OpenProfileCommand
        {
            get
            {
                this._openProfileCommand = this._openProfileCommand ?? new MvxCommand(this.DoOpenProfileCommand);
                return this._openProfileCommand;
            }
        }

        /// <summary>
        /// A group screen opens member selection for the group id, and a person screen opens that
        /// contact's profile.
        /// </summary>
        private void DoOpenProfileCommand()
        {
            if (IsGroup)
            {
                ShowViewModel<Contacts.SelectUsersViewModel>(new { groupId = _userId });
            }
            else
            {
                ShowViewModel<ContactProfileViewModel>(new { userId = _userId });
            }
        }

        /// <summary>
        /// Closes when the shown contact itself is deleted. For groups the title is refreshed,
        /// which rebuilds the member list and closes the screen if the group is gone.
        /// </summary>
        private async void ContactDeleted(ContactDeletedMessage message)
        {
            if (message.Contact.id == UserId)
            {
                Close(this);
                NeedClose = true;
            }

            if (IsGroup)
            {
                await UpdateTitle();
            }
        }

        /// <summary>
        /// Ends each of the seven messenger subscriptions created in the constructor.
        /// </summary>
        public void Dispose()
        {
            _collectionChangeSubscriptionToken.Dispose();
            _notificationsChangeSubscriptionToken.Dispose();
            _taskDeletedSubscriptionToken.Dispose();

            _contactChangeSubscriptionToken?.Dispose();
            _contactDeletedMvxSubscriptionToken?.Dispose();
            _synchronizedSubscriptionToken?.Dispose();
            _tasksSortOrderChangedToken?.Dispose();
        }


        private bool _hasRemain = false;

        public bool HasRemain
        {
            get { return _hasRemain; }
            set { _hasRemain = value; RaisePropertyChanged(() => HasRemain); }
        }

        private bool _isBusy = false;

        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; RaisePropertyChanged(() => IsBusy); }
        }

        public async Task<bool> LoadAndAddTasks()
        {
            try
            {
                IsBusy = true;
                await Task.Delay(2000);
                
                for (int i = 0; i < 30; i++)
                {
                    var taskEventData = new TaskEventData();
                    taskEventData.title = "Archive task #" + MyTasks.Count;
                    MyTasks.Add(new TaskWrapper(taskEventData, this, "test", TaskStatus.work));
                }

                return (MyTasks.Count < 200);
            }
            catch (Exception e)
            {
                MvxTrace.TaggedError("Galtetec", e.Message);
            }
            finally
            {
                IsBusy = false;
            }

            return HasRemain;
        }


        /// <summary>
        /// Assigned in the constructor and released in Dispose, like the other subscription tokens.
        /// </summary>
        private MvxSubscriptionToken _tasksSortOrderChangedToken;
    }
}
