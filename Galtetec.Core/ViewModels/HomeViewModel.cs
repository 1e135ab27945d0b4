/*
 * Drives the home screen and its navigation drawer. It builds the drawer's menu entries, turns a
 * menu choice into a shown view model, and routes incoming notification events to the screen that
 * matches a task's status and the user's role on it. Badge counts for the tasks and contacts
 * entries are recounted from the local task table whenever sync or notification messages arrive,
 * under one static semaphore shared by all instances. A busy flag follows static start and finish
 * events from the SQL sync service. Static helpers save the profile, add a contact by phone, and
 * find or create a group; each posts an event through the sync service and then updates local
 * storage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using static MvvmCross.Platform.Mvx;
using MvvmCross.Platform.Exceptions;
using MvvmCross.Plugins.Messenger;
using Galtetec.Core.Models;
using Group = Galtetec.Core.Models.Group;
using Galtetec.Core.Properties;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels.Base;
using Galtetec.Core.ViewModels.Contacts;
using Galtetec.Core.ViewModels.Feed;
using Galtetec.Core.ViewModels.Files;
using Galtetec.Core.ViewModels.Tasks;

namespace Galtetec.Core.ViewModels
{
    /// <summary>
    /// Section child view models are exposed as properties so one view can host them. MyTasks and
    /// Contacts are built on first read on every platform; the others are built only on iOS, in the
    /// constructor.
    /// </summary>
    public class HomeViewModel:BaseViewModel
    {
        private TasksViewModel _myTasks;
        public TasksViewModel MyTasks
        {
            get
            {
				if (_myTasks == null)
				{
					// Created on first access and then reused, so every binding shares one
					// instance.
					_myTasks = new TasksViewModel(_syncService, _messenger);	
				}
                return _myTasks;
            }
        }

        private ContactsViewModel _contacts;
        public ContactsViewModel Contacts
        {
            get
            {
                if (_contacts == null)
                {
                    _contacts = new ContactsViewModel(_syncService, _messenger);
                }
                return _contacts;
            }
        }

        /// <summary>
        /// Set only by the constructor on iOS, like Profile, Files, Feedback and Telegram below; on
        /// other platforms these stay null.
        /// </summary>
        public FeedViewModel Feed { get; private set; }

        public ProfileViewModel Profile { get; private set; }

        public FilesViewModel Files { get; private set; }

        public FeedbackViewModel Feedback { get; private set; }

        public TelegramViewModel Telegram { get; private set; }

        private readonly IGaltetecService _galtetecService;
        private readonly ISyncService _syncService;


        private ISharedPreferenceManager _sharedPreferenceManager;

		/// <summary>
		/// Filled by Init when it is called with an event type, holding the navigation parameters;
		/// it stays null otherwise.
		/// </summary>
		public StartIntent StartIntent;
                
        /// <summary>
        /// Static, so UpdateCounters calls from every HomeViewModel instance run one at a time; an
        /// initial count of 1 makes it a mutual-exclusion lock.
        /// </summary>
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);

        /// <summary>
        /// Parameters arrive as strings from the navigation request, so self is the text "false"
        /// rather than a bool. When eventType is present the parameters are kept in StartIntent and
        /// no sync runs here; otherwise iOS runs a sync first. Counters are refreshed in both
        /// cases.
        /// </summary>
        public async void Init(string self = "false", string eventType = null, string id = null, string addinfo = "")
        {
            Resolve<ILogService>().Log("HomeViewModel Init(): " + eventType);

            if (!string.IsNullOrEmpty(eventType))
            {
				StartIntent = new StartIntent();
				StartIntent.EventType = eventType;
				StartIntent.Id = id;
				StartIntent.Addinfo = addinfo;
				StartIntent.Self = self;
            }
            else if(_isIos)
            {
                await _syncService.Sync(true, true);
            }

            await UpdateCounters();
        }

        /// <summary>
        /// Opens the new-task screen for the given id without looking at the task's status, unlike
        /// NavigateTo.
        /// </summary>
        public async Task NavigateToTask(string id)
        {
            ShowViewModel<NewTaskViewModel>(new { taskId = id });
        }

        /// <summary>
        /// Maps a notification's event type and task id to a task screen. A type that does not
        /// parse as an EventType, a type not listed below, or an id with no stored task ends with
        /// no navigation; addinfo is not read here.
        /// </summary>
        public async Task NavigateTo(string type, string id, string addinfo)
        {

            // Syncing first when the global flag asks for it makes the lookup below run against
            // freshly synced data.
            if (GaltetecSingletone.NeedSync)
            {
                await _syncService.Sync(false, true);
            }
            
            
            EventType eventType = EventType.unknown;
            // Enum.TryParse is case-sensitive here, so "alarm" parses but "Alarm" does not.
            if (Enum.TryParse(type, out eventType))
            {
                switch (eventType)
                {
                    case EventType.createNewTaskEvent:
                    case EventType.acceptTaskEvent:
                    case EventType.modifyTaskEvent:
                    case EventType.rejectTaskEvent:
                    case EventType.completeTaskEvent:
                    case EventType.incompleteTaskEvent:
                    case EventType.repeatTaskEvent:
                    case EventType.resendTaskEvent:
                    case EventType.createNewCommentEvent:
                    case EventType.deleteFileEvent:
                    case EventType.addNewFileEvent:
                    case EventType.alarm:
                        var task = await _syncService.GetTaskById(id);
                        if (task != null)
                        {
                            // This branch handles tasks the signed-in user executes; the else
                            // branch handles tasks where someone else is the executor.
                            if(task.executor == GaltetecSingletone.Profile.id)
                            {
                                // Statuses other than new, work, compl, un_compl and dis_app open
                                // nothing in either branch.
                                if (task.status == Models.TaskStatus.@new)
                                {
                                    // new
                                    ShowViewModel<NewTaskViewModel>(new { taskId = task.id });
                                }else if (task.status == Models.TaskStatus.work)
                                {
                                    // A scheduler equal to the executor, here the user, means a
                                    // self-assigned task, which has its own work screen.
                                    if(task.scheduler == task.executor)
                                    {
                                        ShowViewModel<MyWorkTaskViewModel>(new { taskId = task.id });
                                    }
                                    else
                                    {
                                        ShowViewModel<WorkTaskViewModel>(new { taskId = task.id });
                                    }
                                }
                                else if (task.status == Models.TaskStatus.compl || task.status == Models.TaskStatus.un_compl)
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
                                else if (task.status == Models.TaskStatus.dis_app)
                                {
                                    ShowViewModel<RejectTaskViewModel>(new { taskId = task.id });
                                }
                            }
                            else
                            {
                                // A group id takes priority: any task with a non-empty
                                // friend_group_id opens the group screen whatever its status.
                                if (!string.IsNullOrEmpty(task.friend_group_id))
                                {
                                    ShowViewModel<GroupTaskViewModel>(new { taskId = task.id });
                                }else if (task.status == Models.TaskStatus.@new)
                                {
                                    // new
                                    ShowViewModel<UserTaskViewModel>(new { taskId = task.id });
                                }
                                else if (task.status == Models.TaskStatus.work)
                                {
                                    // New and work tasks share the same user-task screen on this
                                    // side.
                                    ShowViewModel<UserTaskViewModel>(new { taskId = task.id });
                                }
                                else if (task.status == Models.TaskStatus.compl || task.status == Models.TaskStatus.un_compl)
                                {
                                    ShowViewModel<CompleteUserTaskViewModel>(new { taskId = task.id });
                                }
                                else if (task.status == Models.TaskStatus.dis_app)
                                {
                                    ShowViewModel<RejectTaskViewModel>(new { taskId = task.id });
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Total of the per-section counts from UpdateCounters. Each counter setter raises a change
        /// even when the value is unchanged.
        /// </summary>
        private int _notificationsCounter;
        public int NotificationsCounter
        {
            get { return _notificationsCounter; }
            set
            {
                _notificationsCounter = value;
                RaisePropertyChanged(() => NotificationsCounter);
            }
        }

        private int _contactsNotificationsCounter;
        public int ContactsNotificationsCounter
        {
            get { return _contactsNotificationsCounter; }
            set
            {
                _contactsNotificationsCounter = value;
                RaisePropertyChanged(() => ContactsNotificationsCounter);
            }
        }


        private int _myTasksNotificationsCounter;
        public int MyTasksNotificationsCounter
        {
            get { return _myTasksNotificationsCounter; }
            set
            {
                _myTasksNotificationsCounter = value;
                RaisePropertyChanged(() => MyTasksNotificationsCounter);
            }
        }



        /// <summary>
        /// Tokens are held in fields because the MvvmCross messenger keeps subscriptions weakly by
        /// default; dropping a token lets its subscription be collected.
        /// </summary>
        private MvxSubscriptionToken _notificationsChangeSubscriptionToken;
        private MvxSubscriptionToken _notificationReceiveSubscriptionToken;
        private MvxSubscriptionToken _synchronizedSubscriptionToken;

        private IMvxMessenger _messenger;
        private List<MenuViewModel> m_MenuItems;
        private MvxCommand<MenuViewModel> m_SelectMenuItemCommand;
        private MenuViewModel _selectedItem;

        MvxCommand _refreshCommand;

        MvxCommand _addTaskCommand;

        MvxCommand _addUserCommand;


        private MvxSubscriptionToken _subscriptionToken;

        private MvxSubscriptionToken _avatarUpdatedSubscriptionToken;
        private MvxSubscriptionToken _loadingSubscriptionToken;

        /// <summary>
        /// Copies the current global profile name and avatar into the drawer's profile entry; the
        /// message itself is not read.
        /// </summary>
        private void OnProfileChanged(ProfileChangedMessage profileChangedMessage, MenuViewModel section)
        {
            section.Title = GaltetecSingletone.Profile.profile.name;
            section.NormalStateImageResource = GaltetecSingletone.AvatarUrl;
            section.CheckedStateImageResource = GaltetecSingletone.AvatarUrl;
            section.ImageResource = GaltetecSingletone.AvatarUrl;
        }

        /// <summary>
        /// Starts at None because the enum's default value, 0, is Profile. It is set on each menu
        /// navigation.
        /// </summary>
        public Section CurrentSection { get; set; } = Section.None;

        /// <summary>
        /// Starts true, so a busy indicator shows until the first SyncFinished event or refresh
        /// clears it.
        /// </summary>
        bool _isSynchronizing = true;
        bool _isIos;

        

        /// <summary>
        /// Builds the profile entry from the global profile, lists seven menu entries, and
        /// subscribes to profile, avatar, notification, sync and notifications-changed messages.
        /// </summary>
        public HomeViewModel(IGaltetecService galtetecService, ISyncService syncService, ISharedPreferenceManager sharedPreferenceManager, IMvxMessenger messenger)
        {
            _galtetecService = galtetecService;
            _syncService = syncService;
            _sharedPreferenceManager = sharedPreferenceManager;

            _messenger = messenger;

            // On iOS the section view models are created up front; elsewhere Feed, Profile, Files,
            // Feedback and Telegram stay null.
            var platform = Resolve<IDeviceInfoService>().GetPlatform();
            if (platform == "ios")
            {
                _isIos = true;
                Feed = new FeedViewModel(_galtetecService, _syncService);
                Profile = new ProfileViewModel(_syncService, _galtetecService);
                Files = new FilesViewModel(_syncService, _messenger);
                Feedback = new FeedbackViewModel();
                Telegram = new TelegramViewModel();
            }

            // Falls back to the plain title "Profile" when no profile is loaded yet; the avatar
            // URL is read from global state either way.
            string title = "Profile";
            if (GaltetecSingletone.Profile != null && GaltetecSingletone.Profile.profile != null)
            {
                title = GaltetecSingletone.Profile.profile.name;
            }
            var profileSection = new MenuViewModel { Section = Section.Profile, Title = title, NormalStateImageResource = GaltetecSingletone.AvatarUrl, CheckedStateImageResource = GaltetecSingletone.AvatarUrl, ImageResource = GaltetecSingletone.AvatarUrl };
            _subscriptionToken = _messenger.Subscribe<ProfileChangedMessage>(message => {
                OnProfileChanged(message, profileSection);
            });

            // Order matters: index 0 is the profile entry and index 1 is the tasks entry, and
            // SaveProfile uses both indexes directly.
            m_MenuItems = new List<MenuViewModel>
            {
                profileSection,
                new MenuViewModel{Section = Section.Main, Title = Strings.MyTasks, NormalStateImageResource = "res:drawer_home", CheckedStateImageResource = "res:drawer_home_white", ImageResource = "res:drawer_home"},
                new MenuViewModel{Section = Section.Contacts, Title = Strings.Contacts, NormalStateImageResource = "res:drawer_contacts", CheckedStateImageResource = "res:drawer_contacts_white", ImageResource = "res:drawer_contacts"},
                new MenuViewModel{Section = Section.Feed, Title = Strings.Feed, NormalStateImageResource = "res:drawer_feed", CheckedStateImageResource = "res:drawer_feed_white", ImageResource = "res:drawer_feed" },
                new MenuViewModel{Section = Section.Files, Title = Strings.Files, NormalStateImageResource = "res:drawer_files", CheckedStateImageResource = "res:drawer_files_white", ImageResource = "res:drawer_feed" },
               
                new MenuViewModel{Section = Section.Feedback, Title = Strings.Feedback, NormalStateImageResource = "res:drawer_feedback", CheckedStateImageResource = "res:drawer_feedback_white", ImageResource = "res:drawer_feedback" },
                new MenuViewModel{Section = Section.Telegram, Title = Strings.Telegram, NormalStateImageResource = "res:drawer_telegram", CheckedStateImageResource = "res:drawer_telegram_white", ImageResource = "res:drawer_telegram" },
            };


            _notificationReceiveSubscriptionToken = messenger.Subscribe<NotificationReceivedMessage>(OnLocalNotification);
            // Both messages only trigger a recount. The returned task is not awaited, so errors
            // are handled inside UpdateCounters rather than here.
            _synchronizedSubscriptionToken = messenger.Subscribe<SynchronizedMessage>(message => UpdateCounters());
            _notificationsChangeSubscriptionToken = messenger.Subscribe<NotificationsChangedMessage>(message => UpdateCounters());
            // Unlike OnProfileChanged, this handler raises change notifications for the three
            // image properties itself.
            _avatarUpdatedSubscriptionToken = messenger.Subscribe<AvatarUpdatedMessage>(message => {
                profileSection.NormalStateImageResource = GaltetecSingletone.AvatarUrl;
                profileSection.CheckedStateImageResource = GaltetecSingletone.AvatarUrl;
                profileSection.ImageResource = GaltetecSingletone.AvatarUrl;
                profileSection.RaisePropertyChanged(() => profileSection.ImageResource);
                profileSection.RaisePropertyChanged(() => profileSection.NormalStateImageResource);
                profileSection.RaisePropertyChanged(() => profileSection.CheckedStateImageResource);
            });

            
            // These are static events, so the sync service keeps a reference to this instance for
            // as long as the handlers stay attached.
            SqlSyncService.SyncStarted += SyncServiceOnSyncStarted;
            SqlSyncService.SyncFinished += SyncServiceOnSyncFinished;
        }

        /// <summary>
        /// Paired with SyncServiceOnSyncStarted below to mirror the sync lifecycle in
        /// IsSynchronizing; the event argument is not read.
        /// </summary>
        private void SyncServiceOnSyncFinished(object sender, SyncService syncEventArgs)
        {
            IsSynchronizing = false;
        }

        private void SyncServiceOnSyncStarted(object sender, EventArgs eventArgs)
        {
            IsSynchronizing = true;
        }

        /// <summary>
        /// Routes a received notification through NavigateTo and ignores messages without an Id. An
        /// MvxException whose HResult equals the constant below is swallowed; any other
        /// MvxException is rethrown, and other exception types are not caught here.
        /// </summary>
        private async void OnLocalNotification(NotificationReceivedMessage notificationReceivedMessage)
        {
            try
            {
                if (notificationReceivedMessage.Id != null)
                {
                    await NavigateTo(notificationReceivedMessage.EventType, notificationReceivedMessage.Id,
                        notificationReceivedMessage.AddInfo);
                }
            }
            catch (MvxException ex)
            {
                if (ex.HResult != -2146233088)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Recounts badge numbers from the local TaskEventData table. The approved set holds
        /// contacts whose request is None plus the user's own id, so tasks whose counterpart is
        /// approved, or is the user, are never counted. For example, with contact A (None) and
        /// contact B (Outgoing), a task the user executes with eTask set counts only if B, or
        /// someone outside the contacts, scheduled it.
        /// </summary>
        private async Task UpdateCounters()
        {
            // Waiting here serialises overlapping refreshes when several messages arrive together.
            await _semaphore.WaitAsync();
            try
            {


                var tasksDatabaseConnection = await Resolve<IDatabaseService>().GetConnection();

                List<string> approvedUsers = (from u in await _syncService.GetContacts() where u.request == RequestType.None select u.id).ToList();

                // With no profile loaded this line throws. The exception is caught and reported
                // below, and the counters stay unchanged.
                approvedUsers.Add(GaltetecSingletone.Profile.id);

                int counter = 0;
                foreach (var section in MenuItems)
                {
                    if (section.Section == Section.Main)
                    {
                        // The two OR branches differ only in the flag, so a task counts once
                        // whether eTask, eComment or both are set, seen from the executor side.
                        var count = await tasksDatabaseConnection.Table<TaskEventData>()
                            .Where(t =>
                                (t.executor == GaltetecSingletone.Profile.id &&
                                 t.notifications_eTask &&
                                 !approvedUsers.Contains(t.scheduler))
                                ||
                                (t.executor == GaltetecSingletone.Profile.id &&
                                 t.notifications_eComment &&
                                 !approvedUsers.Contains(t.scheduler)))
                            .CountAsync();

                        section.NotificationsCounter = count;
                        MyTasksNotificationsCounter = count;
                        counter += count;
                    }
                    else if (section.Section == Section.Contacts)
                    {
                        // Mirrors the tasks count from the scheduler side: tasks the user
                        // scheduled whose executor is not approved, with sTask or sComment set.
                        var count = await tasksDatabaseConnection.Table<TaskEventData>()
                             .Where(t =>
                                 (t.scheduler == GaltetecSingletone.Profile.id &&
                                  t.notifications_sTask &&
                                  !approvedUsers.Contains(t.executor))
                                 ||
                                 (t.scheduler == GaltetecSingletone.Profile.id &&
                                  t.notifications_sComment &&
                                  !approvedUsers.Contains(t.executor)))
                             .CountAsync();

                        section.NotificationsCounter = count;
                        ContactsNotificationsCounter = count;
                        counter += count;
                    }
                }

                // Only the Main and Contacts entries contribute; for example, counts of 3 and 2
                // give a total of 5.
                NotificationsCounter = counter;
            }
            catch (Exception e)
            {
                // Failures are reported rather than rethrown, so message handlers calling this
                // never see them; the ?. only guards against a null result from GetSingleton.
                Mvx.GetSingleton<IReportService>()?.SendReport($"SyncServiceOnSynchronized()\r\n{e.Message}", "");
            }
            finally
            {
                // Released in finally so a failed count cannot block later refreshes.
                _semaphore.Release();
            }
        }


        /// <summary>
        /// Replacing the list raises a change, but the constructor's subscriptions still update the
        /// original profile entry they captured.
        /// </summary>
        public List<MenuViewModel> MenuItems
        {
            get { return m_MenuItems; }
            set
            {
                m_MenuItems = value;

                RaisePropertyChanged(() => MenuItems);
            }
        }

        /// <summary>
        /// Created once and cached; each execution awaits the drawer handling in
        /// ExecuteSelectMenuItemCommand.
        /// </summary>
        public ICommand SelectMenuItemCommand
        {
            get
            {
                return m_SelectMenuItemCommand ?? (
                    m_SelectMenuItemCommand = new MvxCommand<MenuViewModel>(async model =>
                    {
                        await ExecuteSelectMenuItemCommand(model);
                    }));
            }
        }

        /// <summary>
        /// Feedback and Telegram entries are never stored as the selection, because they trigger an
        /// action instead of a screen. The value must be non-null, since its Section is read first.
        /// Each accepted value recomputes the checked flags.
        /// </summary>
        public MenuViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (value.Section == Section.Feedback || value.Section == Section.Telegram)
                    return;

                _selectedItem = value;
                RaisePropertyChanged(() => SelectedItem);
                UpdateCheckedStates();
            }
        }

        /// <summary>
        /// Set by the sync start and finish events and by the refresh command.
        /// </summary>
        public bool IsSynchronizing {
            get { return _isSynchronizing; }
            set
            {
                _isSynchronizing = value;
                RaisePropertyChanged(()=>IsSynchronizing);
            }
        }

        /// <summary>
        /// The check uses reference equality: one entry is checked when SelectedItem is in
        /// MenuItems, and none when it is null.
        /// </summary>
        private void UpdateCheckedStates()
        {
            foreach (var menuItem in MenuItems)
            {
                if (SelectedItem == menuItem)
                {
                    menuItem.Checked = true;
                }
                else
                {
                    menuItem.Checked = false;
                }
            }
        }

        private void UpdateMenuCounters()
        {
            foreach (var menuItem in MenuItems)
            {
                if (menuItem.Section == Section.Main)
                {
                    menuItem.NotificationsCounter = new Random().Next(0, 99);
                }
                else if (menuItem.Section == Section.Contacts)
                {
                    menuItem.NotificationsCounter = new Random().Next(0, 99);
                }
            }
        }

        public MvxCommand RefreshCommand
        {
            get { return _refreshCommand ?? (_refreshCommand = new MvxCommand(ExecuteRefreshCommand)); }
        }

        /// <summary>
        /// Sets the busy flag itself around a sync with arguments true, false; the static sync
        /// events may also toggle it while the sync runs.
        /// </summary>
        private async void ExecuteRefreshCommand()
        {
            IsSynchronizing = true;
            await _syncService.Sync(true, false);
            IsSynchronizing = false;
        }

        public ICommand AddTaskCommand
        {
            get
            {
                _addTaskCommand = _addTaskCommand ?? new MvxCommand(DoAddTaskCommand);
                return _addTaskCommand;
            }
        }

        private void DoAddTaskCommand()
        {
            ShowViewModel<AddTaskViewModel>();
        }

        /// <summary>
        /// Publishes the global profile as an edit event addressed to every stored contact plus the
        /// user, then saves it locally and reschedules the daily report alarm. The steps run in
        /// this order, and an exception at any step stops the rest.
        /// </summary>
        public static async Task SubmitProfile()
        {
            var syncService = Resolve<ISyncService>();
            PostProfileEvent ev = PostProfileEvent.CreateEditProfilePostEvent(GaltetecSingletone.Profile);
            ev.eventData.token = "";
            ev.eventData.id = GaltetecSingletone.Profile.id;
            ev.eventData.phone = GaltetecSingletone.Profile.phone;

            // Participants include every contact whatever its request state, unlike the approved
            // set in UpdateCounters.
            ev.eventParticipants = (await syncService.GetContacts()).Select(c => c.id).ToList();
            ev.eventParticipants.Add(GaltetecSingletone.Profile.id);

            await syncService.AddEvent(new PostData() {@event = ev, token = GaltetecSingletone.Token});
            await syncService.SaveProfile(GaltetecSingletone.Profile);
            await syncService.SetDailyReportAlarm();
        }

        /// <summary>
        /// Switches the drawer to the tasks entry (index 1) before submitting, then copies the
        /// saved name onto the profile entry (index 0). Any exception is sent to the report service
        /// with messages and stack traces instead of being rethrown.
        /// </summary>
        public async Task SaveProfile()
        {
            
            try
            {
                SelectMenuItemCommand.Execute(MenuItems[1]);
                await SubmitProfile();
                MenuItems[0].Title = GaltetecSingletone.Profile.profile.name;
            }
            catch (Exception e)
            {
                Resolve<IReportService>().SendReport("SaveProfile()\r\n" + e.Message +
                                    "\r\nStacktrace:" + e.StackTrace +
                                    "\r\nInnerException: " + (e.InnerException?.Message ?? "") +
                                    "\r\nInnerException Stacktrace: " + (e.InnerException?.StackTrace ?? "") +
                                    "\r\nRawData:" ?? "", "");
            }
        }


        /// <summary>
        /// Adds a contact by phone number. Nothing happens if the number equals the user's own
        /// phone or a stored contact's phone. Otherwise an add-contact event is posted and a local
        /// contact marked Outgoing is stored.
        /// </summary>
        public static async Task AddUser(AddedUser addedUser)
        {
            var syncService = Resolve<ISyncService>();
            var contacts = (await syncService.GetContacts());

            // Strips every non-digit, so "+1 (555) 010-2030" becomes "15550102030"; the
            // comparisons below use this digits-only form.
            addedUser.Phone = Regex.Replace(addedUser.Phone, @"\D", "");

            if (addedUser.Phone == GaltetecSingletone.Profile.phone)
            {
                return;
            }

            // Stored phones are compared exactly as stored, so a stored number that still contains
            // punctuation will not match.
            if (contacts.Any(u => u.phone!= null && u.phone.Equals(addedUser.Phone)))
            {
                return;
            }

            var deviceInfoService = Resolve<IDeviceInfoService>();
            // event data
            AddContactRequestFrom requesterInfo = new AddContactRequestFrom()
            {
                id = GaltetecSingletone.Profile.id,
                
                profile = GaltetecSingletone.Profile.profile,
                phone = GaltetecSingletone.Profile.phone,
                lang = deviceInfoService.GetLanguage()

            };

            var ev = PostContactEvent.CreateAddContactPostEvent(new AddContactEventData() { title = addedUser.Name, phone = addedUser.Phone, requestFrom = requesterInfo });

            
            await syncService.AddEvent(new PostData { @event = ev, token = GaltetecSingletone.Token });

            

            // The local id is a new GUID with its dashes removed, giving 32 hex characters.
            var newContact = new Contact { id = Guid.NewGuid().ToString().Replace("-",""), 
                phone = addedUser.Phone, 
                request = RequestType.Outgoing, 
                Name = addedUser.Name, 
                Avatar = "" };


            await syncService.UpdateOrInsertContact(newContact, false);
        }


        /// <summary>
        /// Finds a group by its trimmed title, ignoring case under the current culture, or creates
        /// one and posts an add-group event. A null or blank name returns null without touching
        /// storage. Otherwise the id of the found or new group is returned, whether or not the
        /// user-selection screen is shown.
        /// </summary>
        public static async Task<string> AddGroup(string name, bool showUsersForSelection = true, bool shouldSelectOnBackButton = false)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            var syncService = Resolve<ISyncService>();
            name = name.Trim();
            var groups = (await syncService.GetGroups());
            var group = groups.FirstOrDefault(u => u.title != null && u.title.Equals(name, StringComparison.CurrentCultureIgnoreCase));
            if (group == null)
            {
                group = new Group();
                group.title = name;
                // The event carries the id the new Group object already holds, so the local record
                // and the posted event share it.
                var ev = PostGroupEvent.CreateAddGroupPostEvent(new GroupEventData() { title = name, id = group.id });
                await syncService.AddEvent(new PostData { @event = ev, token = GaltetecSingletone.Token });
                await syncService.UpdateOrInsertGroup(group, false);
            }

            if (showUsersForSelection)
            {
                var dispatcher = Resolve<IMvxViewDispatcher>();

                // The bundle carries only strings, so the flag travels as "true" or "false".
                var shouldSelectRaw = "true";
                if (!shouldSelectOnBackButton)
                {
                    shouldSelectRaw = "false";
                }
                var bundle =
                    new MvxBundle(new Dictionary<string, string> {
                        { "groupId", group.id },
                        { "shouldSelectOnBackButton", shouldSelectRaw }
                    });
                // Uses the view dispatcher directly because this method is static and has no
                // instance ShowViewModel to call.
                dispatcher.ShowViewModel(new MvxViewModelRequest(typeof(SelectUsersViewModel), bundle, new MvxBundle(), MvxRequestedBy.UserAction));
            }

            return group.id;
        }

        public INavigationDrawerView NavigationDrawerView { get; set; }

        /// <summary>
        /// Closes the drawer first when a drawer view is attached. Feedback starts an email and
        /// Telegram opens a link chosen by device language; both then fall back to the current
        /// selection, so the previous section is shown again.
        /// </summary>
        public async Task ExecuteSelectMenuItemCommand(MenuViewModel item)
        {
            if (NavigationDrawerView != null)
            {
                await NavigationDrawerView.CloseDrawers();
            }

            if (item.Section == Section.Feedback)
            {
                Resolve<IMvxSendEmailTask>().SendEmail("support@taskplanner.example");
                item = SelectedItem;
            }else if (item.Section == Section.Telegram)
            {
                IOpenUrlTask openUrlTask = Resolve<IOpenUrlTask>();
                var deviceInfoService = Resolve<IDeviceInfoService>();
                // The lower-cased language code is matched by substring, so values such as "ru-RU"
                // or "uk" pick the first link.
                if (deviceInfoService.GetLanguage().ToLower().Contains("ru") || deviceInfoService.GetLanguage().ToLower().Contains("uk") || deviceInfoService.GetLanguage().ToLower().Contains("be"))
                {
                    openUrlTask.OpenUrl("https://telegram.me/example_channel_ru");
                }
                else
                {
                    openUrlTask.OpenUrl("https://telegram.me/example_channel");
                }
                item = SelectedItem;
            }

            // With nothing selected yet there is no previous selection to restore.
            if (item == null)
                return;
            SelectedItem = item;
            CurrentSection = item.Section;
            // Telegram and Feedback never reach this switch as themselves: item was replaced
            // above, and SelectedItem never holds them.
            switch (item.Section)
            {
                case Section.Main:
                    ShowViewModel<TasksViewModel>();
                    break;
                case Section.Contacts:
                    ShowViewModel<ContactsViewModel>();
                    break;
                case Section.Feed:
                    ShowViewModel<FeedViewModel>();
                    break;
                case Section.Files:
                    ShowViewModel<FilesViewModel>();
                    break;
                case Section.Profile:
                    ShowViewModel<ProfileViewModel>();
                    break;
                case Section.Telegram:
                    break;
                case Section.Feedback:

                    break;
            }
        }

        /// <summary>
        /// Reverses the switch above for the five screen sections; any other type, null included,
        /// maps to Main.
        /// </summary>
        public Section GetSectionForViewModelType(Type type)
        {
            if (type == typeof(TasksViewModel))
            {
                return Section.Main;
            }

            if (type == typeof(ContactsViewModel))
            {
                return Section.Contacts;
            }

            if (type == typeof(FeedViewModel))
            {
                return Section.Feed;
            }

            if (type == typeof(FilesViewModel))
            {
                return Section.Files;
            }

            if (type == typeof(ProfileViewModel))
            {
                return Section.Profile;
            }

            return Section.Main;
        }

        /// <summary>
        /// Values count up from Profile = 0 to Notifications = 8, with None set apart at 10.
        /// </summary>
        public enum Section
        {
            Profile,
            Main,
            Contacts,
            Feed,
            Feedback,
            Files,
            Telegram,
            Groups,
            Notifications,
            None = 10
        }

    }
}
