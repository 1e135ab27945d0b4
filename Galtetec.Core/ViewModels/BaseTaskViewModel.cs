/*
 * Holds the editable state shared by the task screens. A single TaskEventData record is the model:
 * properties such as Title, BeginDate, RepeatTask and the executor read and write its fields
 * directly, and they set Modified so that Validated can enable saving. The observable collections
 * for subclauses, files and task users copy every add, remove and reset into the matching
 * TaskEventData list, through CollectionChanged handlers attached in their setters. Adding or
 * deleting a file and adding a group member post a sync event and update the stored task, except
 * when the instance is one of the add-task view models named in those checks; in that case only
 * local state changes. The constructor builds a default task and subscribes to executor-change
 * messages, and Dispose releases the subscriptions and cancels uploads still running.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;
using SQLiteNetExtensionsAsync.Extensions;
using Galtetec.Core.Exceptions;
using Galtetec.Core.Helpers;
using Galtetec.Core.Models;
using Galtetec.Core.Properties;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels.Contacts;
using Galtetec.Core.ViewModels.Files;
using Galtetec.Core.ViewModels.Tasks;

#endregion

namespace Galtetec.Core.ViewModels
{
    /// <summary>
    /// The class is abstract, and some members cast this to IGroupTask when they build a
    /// TaskUserViewModel. A concrete subclass therefore has to implement IGroupTask, or those casts
    /// throw InvalidCastException.
    /// </summary>
    public abstract class BaseTaskViewModel : MvxViewModel, IDisposable, IFilesViewModel
    {
        /// <summary>
        /// True when the task is linked to a friend group and the current user is not its executor.
        /// While TaskEventData is null, the null-conditional makes the first test fail, so the
        /// result is false. Example: friend_group_id "g1", executor "u2" and profile id "u1" give
        /// true; the same task with executor "u1" gives false.
        /// </summary>
        public bool IsGroupTask
        {
            get { return !string.IsNullOrEmpty(TaskEventData?.friend_group_id) && (TaskEventData.executor != GaltetecSingletone.Profile.id); }
        }

        public bool IsFilesVisible
        {
            get { return !IsGroupTask; }
        }

        private TaskEventData _taskEventData;

        public bool ShowExecutorsAfterLoading;

        /// <summary>
        /// Moving the start keeps the task's length: the current span is measured first, then both
        /// ends are rewritten in UTC. Example: 10:00–11:00 moved to 14:00 becomes 14:00–15:00.
        /// </summary>
        public DateTime BeginDate
        {
            get { return GaltetecUtils.UnixTimeStampToDateTime(TaskEventData.time_begin); }
            set
            {
                // This must be read before time_begin is written, because afterwards the old span
                // can no longer be computed.
                var diff = EndDate - BeginDate;
                TaskEventData.time_begin = GaltetecUtils.ConvertToUnixTimestamp(value.ToUniversalTime());
                TaskEventData.time_end = GaltetecUtils.ConvertToUnixTimestamp((value.ToUniversalTime()).Add(diff));
                RaisePropertyChanged(() => BeginDate);
                RaisePropertyChanged(() => EndDate);
                Modified = true;
            }
        }

        private string _newComment = "";

        public string NewComment
        {
            get
            {
                return _newComment;
            }

            set
            {
                _newComment = value;
                RaisePropertyChanged(() => NewComment);
            }
        }

        /// <summary>
        /// Setting the end moves the start only when the start would fall after the new end; the
        /// start is then placed the old span earlier. Example: with 10:00–11:00, setting the end to
        /// 09:00 gives 08:00–09:00, while setting it to 12:00 gives 10:00–12:00.
        /// </summary>
        public DateTime EndDate
        {
            get
            {
                return GaltetecUtils.UnixTimeStampToDateTime(TaskEventData.time_end);
            }
            set
            {
                // The span is taken before time_end changes, so it is the length the task had
                // before this edit.
                var diff = EndDate - BeginDate;
                TaskEventData.time_end = GaltetecUtils.ConvertToUnixTimestamp(value.ToUniversalTime());
                if (BeginDate > EndDate)
                {
                    TaskEventData.time_begin = GaltetecUtils.ConvertToUnixTimestamp(value.ToUniversalTime().Subtract(diff));
                    RaisePropertyChanged(() => BeginDate);
                }
                RaisePropertyChanged(() => EndDate);
                Modified = true;
            }
        }

        /// <summary>
        /// The getter matches the stored recurrence string against the option list. An unknown or
        /// custom rule falls back to entry 0, which the constructor makes the Never option.
        /// </summary>
        public RepeatTaskValue RepeatTask
        {
            get
            {
                var value = RepeatTaskValues.FirstOrDefault(t => t.Recurrence == TaskEventData.recurrence);
                if (value == null)
                {
                    return RepeatTaskValues[0];
                }
                return value;
            }
            // The setter stores the iCalendar RRULE frequency string for the chosen interval.
            // These strings are the same ones held in the option list, so the getter finds the
            // same entry again. Never, and any value not listed, store an empty string.
            set
            {
                switch (value.Value)
                {
                    case RepeatIntervals.Never:
                        _taskEventData.recurrence = "";
                        break;
                    case RepeatIntervals.Daily:
                        _taskEventData.recurrence = "RRULE:FREQ=DAILY";
                        break;
                    case RepeatIntervals.Weekly:
                        _taskEventData.recurrence = "RRULE:FREQ=WEEKLY";
                        break;
                    case RepeatIntervals.Monthly:
                        _taskEventData.recurrence = "RRULE:FREQ=MONTHLY";
                        break;
                    case RepeatIntervals.Yearly:
                        _taskEventData.recurrence = "RRULE:FREQ=YEARLY";
                        break;
                    default:
                        _taskEventData.recurrence = "";
                        break;
                }
                RaisePropertyChanged(() => RepeatTask);
                Modified = true;
            }
        }

        /// <summary>
        /// The control is hidden only when no repeat is set and premium has lapsed (PremiumTill
        /// earlier than now, in UTC). A task that already repeats keeps the control visible even
        /// without premium.
        /// </summary>
        public bool IsTaskRepeatVisible
        {
            get
            {
                if (RepeatTask != null && RepeatTask.Value == RepeatIntervals.Never && GaltetecSingletone.PremiumTill < DateTime.UtcNow)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Author, Executor and Scheduler are display strings built by UpdateAuthor. UpdateAuthor
        /// writes these backing fields directly and raises the three change events once at the end.
        /// </summary>
        private string _author;

        public string Author
        {
            get
            {
                return _author;
            }

            set
            {
                _author = value;
                RaisePropertyChanged(() => Author);
            }
        }


        private string _executor;

        public string Executor
        {
            get
            {
                return _executor;
            }

            set
            {
                _executor = value;
                RaisePropertyChanged(() => Executor);
            }
        }


        private string _scheduler;

        public string Scheduler
        {
            get
            {
                return _scheduler;
            }

            set
            {
                _scheduler = value;
                RaisePropertyChanged(() => Scheduler);
            }
        }

        /// <summary>
        /// Unlike the date and title setters, this setter does not set Modified, so changing the
        /// activity time alone does not make the task valid for saving.
        /// </summary>
        public DateTime ActivityTime
        {
            get
            {
                return GaltetecUtils.UnixTimeStampToDateTime(TaskEventData.time_activityTime);
            }
            set
            {
                TaskEventData.time_activityTime = GaltetecUtils.ConvertToUnixTimestamp(value.ToUniversalTime());
                RaisePropertyChanged(() => ActivityTime);
            }
        }

        /// <summary>
        /// Setting Modified raises a change only for Validated, the bound value that depends on it;
        /// no event is raised for Modified itself.
        /// </summary>
        private bool _modified;

        public bool Modified
        {
            get
            {
                return _modified;
            }
            set
            {
                _modified = value;
                RaisePropertyChanged(() => Validated);
            }
        }

        /// <summary>
        /// Called from the ExecutorChangedMessage subscription made in the constructor, and it has
        /// two modes. With addUser set, it appends one member to an existing group task. Otherwise
        /// the contact replaces the executor and the member list is rebuilt from scratch.
        /// </summary>
        public virtual async Task ChangeExecutor(IContact contact, bool addUser = false)
        {
            if (addUser)
            {
                // Members can be added only to a group task; for any other task the request is
                // ignored.
                if (!IsGroupTask)
                {
                    return;
                }

                // A contact that is already a member is refused with an alert instead of being
                // added a second time.
                if (TaskUsers.Any(u => u.Id == contact.id))
                {
                    IAlertDialogService alert = Mvx.Resolve<IAlertDialogService>();
                    alert?.ShowAlert("DEBUG", Strings.UserAlreadyExists);
                    return;
                }

                // The activity time is set to now and copied into the new member, so the task and
                // the member carry the same timestamp.
                TaskEventData.time_activityTime = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow);

                var taskUser = new TaskUser { id = contact.id, status = Models.TaskStatus.@new, activityTime = TaskEventData.time_activityTime };


                // Adding to TaskUsers also appends taskUser to TaskEventData.users through
                // UsersOnCollectionChanged, so users is not updated by hand here.
                TaskUsers.Add(new TaskUserViewModel(taskUser, contact.Title, (IGroupTask)this));
                // A task that is still being created has nothing stored on the server yet, so only
                // the local collections change.
                if (this is AddTaskViewModel)
                {
                    return;
                }

                // For a stored task, the new member is posted as a sync event first, and the local
                // task record is updated afterwards.
                var evt = PostTaskUserEvent.AddUserToGroupTaskPostEvent(new TaskUserEventData
                {
                    executor = contact.id,
                    scheduler = GaltetecSingletone.Profile.id,
                    id = TaskEventData.id,
                    activityTime = TaskEventData.time_activityTime
                });

                var service = Mvx.Resolve<ISyncService>();
                await service.AddEvent(new PostData { @event = evt, token = GaltetecSingletone.Token });
                await service.UpdateOrInsertTask(TaskEventData);
                return;
            }


            // Replacing the executor: a group contact sets both executor and friend_group_id, and
            // any other contact clears the group link.
            TaskEventData.executor = contact.id;
            if (contact.ContactType == ContactType.Group)
            {
                TaskEventData.friend_group_id = contact.id;
            }
            else
            {
                TaskEventData.friend_group_id = null;
            }

            // IsGroupTask is read after the fields change, so it already reflects the new
            // executor.
            if (IsGroupTask)
            {
                // The member list is rebuilt from the group's contacts in the local database. If
                // the group is not found, the method returns with users empty, and without
                // refreshing the author labels or setting Modified.
                TaskEventData.users = new List<TaskUser>();

                var db = await Mvx.Resolve<IDatabaseService>().GetConnection();
                var group = await db.GetWithChildrenAsync<Group>(TaskEventData.friend_group_id);

                if (group == null)
                {
                    return;
                }


                foreach (var c in group.contacts)
                {
                    TaskEventData.users.Add(new TaskUser { id = c.id, status = Models.TaskStatus.@new, activityTime = TaskEventData.time_activityTime, UserName = c.Name });
                }

                // Because users was filled directly above, creating the collection from it raises
                // no Add events and does not append every member a second time. The TaskUsers
                // setter then attaches UsersOnCollectionChanged to the new collection.
                TaskUsers = new ObservableCollection<TaskUserViewModel>(TaskEventData.users.Select(s => new TaskUserViewModel(s, s.UserName, (IGroupTask)this)));
            }
            else
            {
                TaskEventData.users = new List<TaskUser>();
                TaskUsers = new ObservableCollection<TaskUserViewModel>();
            }
            RaisePropertyChanged(() => IsGroupTask);

            // For a group task, UpdateAuthor puts the contact title after the arrow in Author.
            await UpdateAuthor(contact.Title);
            Modified = true;
        }
        

        /// <summary>
        /// A relative avatar path is joined to the API base URL. With no avatar, a bundled resource
        /// name is returned instead.
        /// </summary>
        public string AvatarUrl
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(GaltetecSingletone.Profile.profile.avatar))
                {
                    return GaltetecService.ApiUrl + GaltetecSingletone.Profile.profile.avatar;
                }
                return "res:avatar.png";
            }
        }

        /// <summary>
        /// Builds the Author line as "scheduler → executor", along with separate Scheduler and
        /// Executor labels. For group tasks the scheduler comes from the local database and the
        /// executor is the group title; for other tasks both names come from the sync service.
        /// Example: a task the current user gave to contact X gives Author Strings.Me + " → " + X
        /// and Scheduler Strings.Me + " →".
        /// </summary>
        public async Task UpdateAuthor(string name = "")
		{
            if (IsGroupTask)
            {
                var db = Mvx.Resolve<IDatabaseService>();
                var conn = await db.GetConnection();
                if (TaskEventData.scheduler == GaltetecSingletone.Profile.id)
                {
                    _author = Strings.Me;
                    _scheduler = Strings.Me + " →";
                }
                else
                {
                    // If this lookup returns null, _author and _scheduler keep their previous
                    // values, and the arrow text below is appended to whatever was there.
                    var scheduler = await db.GetContactById(TaskEventData.scheduler);
                    if (scheduler != null)
                    {
                        _author = scheduler.Name;
                        _scheduler = scheduler.Name + " →";
                    }
                }
                // For a group task, the name argument, not a lookup, is appended after the arrow.
                // If the group is missing from the database, the screen closes and no change
                // events are raised.
                var group = await conn.GetWithChildrenAsync<Group>(TaskEventData.friend_group_id);
                if (group != null)
                {
                    _author = _author + " → " + name;
                    _executor = group.title;
                }
                else
                {
                    Close(this);
                    return;
                }
            }
            else
            {
                // Non-group tasks resolve both scheduler and executor through the sync service,
                // and use Strings.ToMe when the current user is the executor.
                var service = Mvx.Resolve<ISyncService>();

                if (TaskEventData.scheduler == GaltetecSingletone.Profile.id)
                {
                    _author = Strings.Me;
                    _scheduler = Strings.Me + " →";
                }
                else
                {
                    var scheduler = await service.GetUserById(TaskEventData.scheduler);
                    if (scheduler != null)
                    {
                        _author = scheduler.Name;
                        _scheduler = scheduler.Name + " →";
                    }
                }
                if (TaskEventData.executor == GaltetecSingletone.Profile.id)
                {
                    _author = _author + " → " + Strings.ToMe;
                    _executor = Strings.ToMe;
                }
                else
                {
                    var executor = await service.GetUserById(TaskEventData.executor);
                    if (executor != null)
                    {
                        _author = _author + " → " + executor.Name;
                        _executor = executor.Name;
                    }
                }
                
            }
            
			RaisePropertyChanged(() => Author);
			RaisePropertyChanged(() => Executor);
			RaisePropertyChanged(() => Scheduler);
		}

        /// <summary>
        /// True only after an edit and with a non-blank title. The constructor resets Modified to
        /// false, so a fresh task starts out invalid even though it has a title.
        /// </summary>
        public bool Validated
        {
            get { return Modified && !string.IsNullOrWhiteSpace(Title); }
        }

        public string Title
        {
            get { return TaskEventData.title; }
            set
            {
                TaskEventData.title = value;
                RaisePropertyChanged(() => Title);
                Modified = true;
            }
        }

        public string Description
        {
            get { return TaskEventData.description; }
            set
            {
                TaskEventData.description = value;
                RaisePropertyChanged(() => Description);
                Modified = true;
            }
        }

        /// <summary>
        /// Computed from Comments.Count on each read; nothing in this class raises a change event
        /// for it.
        /// </summary>
        public string CommentsCount
        {
            get { return $"{Strings.CommentsCount}: {Comments.Count}"; }
        }

        /// <summary>
        /// The setter attaches the handler only when the reference changes, so assigning the same
        /// collection again does not subscribe twice. Assigning null throws NullReferenceException
        /// at the subscription.
        /// </summary>
        private ObservableCollection<SubclauseViewModel> _subclauses;

        public ObservableCollection<SubclauseViewModel> Subclauses
        {
            get
            {
                return _subclauses;
            }
            set
            {
                if (_subclauses != value)
                {
                    _subclauses = value;
                    _subclauses.CollectionChanged += Subclauses_CollectionChanged;
                }
                RaisePropertyChanged(() => Subclauses);
            }
        }

        /// <summary>
        /// Every property in this class reads and writes this shared record. Replacing it raises no
        /// change events for the properties that depend on it.
        /// </summary>
        public TaskEventData TaskEventData
        {
            get { return _taskEventData; }
            set { _taskEventData = value; }
        }


        private ObservableCollection<CommentViewModel> _comments;

        /// <summary>
        /// Unlike Files, Subclauses and TaskUsers, this setter attaches no CollectionChanged
        /// handler to the collection.
        /// </summary>
        public ObservableCollection<CommentViewModel> Comments
        {
            get
            {
                return _comments;
            }
            set
            {
                if (_comments != value)
                {
                    _comments = value;
                }
                RaisePropertyChanged(() => Comments);
            }
        }

      

        private ObservableCollection<FileViewModel> _files;

        /// <summary>
        /// The handler is attached only when a different collection is assigned, and that handler
        /// is what keeps TaskEventData.files in step with Files.
        /// </summary>
        public ObservableCollection<FileViewModel> Files
        {
            get
            {
                return _files;
            }
            set
            {
                if (_files != value)
                {
                    _files = value;
                    _files.CollectionChanged += FilesOnCollectionChanged;
                }
                RaisePropertyChanged(() => Files);
            }
        }

        /// <summary>
        /// Keeps TaskEventData.files in step with Files. Added view models append their FileObj,
        /// removed ones delete every model entry with the same id, and Reset clears the list; Move
        /// and Replace leave it unchanged. The handler relies on TaskEventData.files being
        /// non-null.
        /// </summary>
        private void FilesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            switch (notifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    foreach (FileViewModel vm in new List<FileViewModel>(notifyCollectionChangedEventArgs.NewItems.Cast<FileViewModel>()))
                    {
                        TaskEventData.files.Add(vm.FileObj);
                    }
                    break;
                }
                case NotifyCollectionChangedAction.Remove:
                {
                    foreach (
                        FileViewModel vm in new List<FileViewModel>(notifyCollectionChangedEventArgs.OldItems.Cast<FileViewModel>())
                        )
                    {
                        var fileViewModel = vm;
                        // Removal matches by id rather than by reference, so every entry carrying
                        // that id is dropped.
                        TaskEventData.files.RemoveAll(s => s.id.Equals(fileViewModel.Id));
                    }
                    break;
                }
                case NotifyCollectionChangedAction.Reset:
                {
                    TaskEventData.files.Clear();
                    break;
                }
                default:
                {
                    break;
                }
            }
        }


        private ObservableCollection<TaskUserViewModel> _taskUsers;

        /// <summary>
        /// The setter attaches UsersOnCollectionChanged, which writes member changes into
        /// TaskEventData.users.
        /// </summary>
        public ObservableCollection<TaskUserViewModel> TaskUsers
        {
            get
            {
                return _taskUsers;
            }
            set
            {
                if (_taskUsers != value)
                {
                    _taskUsers = value;
                    _taskUsers.CollectionChanged += UsersOnCollectionChanged;
                }
                RaisePropertyChanged(() => TaskUsers);
            }
        }

        /// <summary>
        /// Same pattern as the file handler, but for members: it keeps TaskEventData.users in step
        /// with TaskUsers, and removal matches by id. It relies on users being non-null.
        /// </summary>
        private void UsersOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            switch (notifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        foreach (TaskUserViewModel vm in new List<TaskUserViewModel>(notifyCollectionChangedEventArgs.NewItems.Cast<TaskUserViewModel>()))
                        {
                            TaskEventData.users.Add(vm.TaskUser);
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (TaskUserViewModel vm in new List<TaskUserViewModel>(notifyCollectionChangedEventArgs.OldItems.Cast<TaskUserViewModel>()))
                        {
                            TaskUserViewModel taskUserViewModel = vm;
                            TaskEventData.users.RemoveAll(s => s.id.Equals(taskUserViewModel.Id));
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Reset:
                    {
                        TaskEventData.users.Clear();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        private MvxCommand _okCommand;

        /// <summary>
        /// The command object is created on first read and reused after that; the same lazy pattern
        /// is used for the other commands below.
        /// </summary>
        public virtual IMvxCommand OkCommand
        {
            get
            {
                _okCommand = _okCommand ?? new MvxCommand(DoOkCommand);
                return _okCommand;
            }
        }

        /// <summary>
        /// _subscriptionToken holds the executor-change subscription made in the constructor. The
        /// protected tokens are not assigned in this class. Dispose releases every one of them that
        /// is set.
        /// </summary>
        private IDisposable _subscriptionToken;
        protected MvxSubscriptionToken _newCommentAddedToken;
        protected MvxSubscriptionToken _newFileAddedToken;
        protected MvxSubscriptionToken _newFileDeletedToken;
        protected MvxSubscriptionToken _taskUserStatusChangedToken;
        protected MvxSubscriptionToken _taskUserDeletedToken;
        /// <summary>
        /// OK only closes the screen; unlike CloseCommand, it does not call Dispose.
        /// </summary>
        private async void DoOkCommand()
        {
            Close(this);
        }

        public ICommand CloseCommand
        {
            get
            {
                _closeCommand = _closeCommand ?? new MvxCommand(DoCloseCommand);
                return _closeCommand;
            }
        }

        private MvxCommand _closeCommand;

        /// <summary>
        /// Closes the screen and then disposes, which drops the message subscriptions and cancels
        /// uploads in progress.
        /// </summary>
        void DoCloseCommand()
        {
            base.Close(this);
            Dispose();
        }

        /// <summary>
        /// Finds the view model that wraps this exact SubClausesObj (a reference comparison).
        /// Removing it also removes the object from TaskEventData.subclauses through the collection
        /// handler. SingleOrDefault throws if two view models wrap the same object.
        /// </summary>
        public void DoDeleteSubclauseCommand(SubClausesObj subClausesObj)
        {
            SubclauseViewModel subclauseViewModel =
            Subclauses.SingleOrDefault(t => t.SubClausesObj == subClausesObj);
            if (subclauseViewModel != null)
            {
                Subclauses.Remove(subclauseViewModel);
            }
        }

        /// <summary>
        /// A file that is still uploading is not removed here; its upload is cancelled instead. If
        /// that cancellation surfaces as TaskCanceledException, DoAddFileCommand's handler removes
        /// the view model.
        /// </summary>
        public async void DoDeleteFileCommand(FileViewModel fileViewModel)
        {
            if (fileViewModel.IsBusy)
            {
                fileViewModel.CancellationTokenSource.Cancel();
                return;
            }

            // The lookup compares FileObj by reference. Removing the item also deletes the entry
            // from TaskEventData.files through FilesOnCollectionChanged.
            FileViewModel item = Files.SingleOrDefault(t => t.FileObj == fileViewModel.FileObj);
            if (item != null)
            {
                Files.Remove(item);

                // Tasks still being created have no server copy, so only the local list changes.
                if (this is AddUserTaskViewModel || this is AddTaskViewModel)
                {
                    return;
                }

                // For a stored task, the steps are: post a delete event, delete the local file
                // record, save the task, then publish UpdateFilesMessage from this view model.
                var evt = PostDeleteFileEvent.CreatePostDeleteFileEvent(new DeleteFileEventData
                {
                    task_id = TaskEventData.id,
                    id = fileViewModel.Id,
                    author = fileViewModel.Author,
                    name = fileViewModel.Title,
                    type = fileViewModel.FileObj.type
                }, TaskEventData);

                var service = Mvx.Resolve<ISyncService>();
                await service.AddEvent(new PostData { @event = evt, token = GaltetecSingletone.Token });
                await Mvx.Resolve<IDatabaseService>().DeleteFileById(fileViewModel.Id);
                await service.UpdateOrInsertTask(TaskEventData);
                Mvx.Resolve<IMvxMessenger>().Publish(new UpdateFilesMessage(this));
                return;
            }
        }

        /// <summary>
        /// Returns an empty string on success or cancellation, and an error text for any other
        /// failure, so an empty result means there is nothing to report.
        /// </summary>
        public async Task<string> DoAddFileCommand(string path, byte[] byteArray = null, string fileType = "file")
        {
            FileObj fileObj = new FileObj();
            fileObj.author = GaltetecSingletone.Profile.id;
            // The id is a GUID with its dashes removed (32 hex digits). The href is the API URL +
            // "/media/files/" + id + "/" + name.
            fileObj.id = Guid.NewGuid().ToString().Replace("-", "");
            fileObj.date = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow);
            fileObj.name = System.IO.Path.GetFileName(path);
            fileObj.href =
                String.Format(GaltetecService.ApiUrl + "/media/files/{0}/{1}", fileObj.id,
                fileObj.name);
            fileObj.ready = true;
            fileObj.task_id = TaskEventData.id;
            fileObj.type = fileType;

            // The view model is added before the upload starts. The Add handler appends its
            // FileObj, and files is then rebuilt from Files, so each file appears once in the
            // model.
            var vm = new FileViewModel(fileObj, GaltetecSingletone.Profile.profile.name, this, null);
            Files.Add(vm);

            TaskEventData.files = Files.Select(c => c.FileObj).ToList();
            // While IsBusy is true, DoDeleteFileCommand and Dispose cancel the upload instead of
            // removing the file; the finally block clears the flag.
            vm.IsBusy = true;
            try
            {
                var fileService = Mvx.Resolve<IFileService>();
                // Without bytes, the file is read from path. With bytes, path only supplies the
                // file name.
                if (byteArray == null)
                {
                    await fileService.UploadFile(path, vm);
                }
                else
                {
                    await fileService.UploadFile(byteArray, vm);
                }

                // On the add-task screens the upload is all that happens; no event is posted and
                // the task is not saved.
                if (this is AddUserTaskViewModel || this is AddTaskViewModel)
                {
                    return "";
                }

                var evt = PostAddFileEvent.CreatePostAddFileEvent(vm.FileObj, TaskEventData);

                var service = Mvx.Resolve<ISyncService>();
                await service.AddEvent(new PostData { @event = evt, token = GaltetecSingletone.Token });
                await service.UpdateOrInsertTask(TaskEventData);
                Mvx.Resolve<IMvxMessenger>().Publish(new UpdateFilesMessage(this));
                return "";
            }
            catch (FileIsTooLargeException)
            {
                Files.Remove(vm);
                return Strings.AttachSizeErrorMessage;
            }
            catch (NotEnoughStorageException)
            {
                Files.Remove(vm);
                return Strings.NotEnoughStorage;
            }
            catch (System.Net.WebException wex)
            {
                Files.Remove(vm);
                return wex.Message;
            }
            catch (TaskCanceledException)
            {
                Files.Remove(vm);
                return "";
            }
            catch (Exception ee)
            {
                Files.Remove(vm);
                return ee.Message;
            }
            finally
            {
                vm.IsBusy = false;
            }
        }

        /// <summary>
        /// Builds a blank task: creates the nested objects, starts the task at the current hour
        /// with rounded minutes, sets the end one hour after now, and creates empty collections
        /// with their handlers attached. Any exception is reported and then rethrown.
        /// </summary>
        public BaseTaskViewModel()
        {
            try
            {
                // TaskEventData has to exist first, because the property setters below write into
                // it.
                TaskEventData = new TaskEventData();

                // These setters mark the task as modified; Modified is reset to false further
                // down.
                Title = "";
                Description = "";
                TaskEventData.time = new Time();
                ActivityTime = DateTime.Now.ToLocalTime();
                TaskEventData.subclauses = new List<SubClausesObj>();
                TaskEventData.notifications = new Notifications();
                TaskEventData.archive = new Archive();
                BeginDate = DateTime.Now;
                // The second assignment keeps the date and hour, rounds the minutes with
                // GetRoundedMinute, and drops seconds and milliseconds.
                BeginDate = new DateTime(BeginDate.Year, BeginDate.Month, BeginDate.Day, BeginDate.Hour,
                    GaltetecUtils.GetRoundedMinute(BeginDate.Minute), 0, 0);
                // The end is set from the clock, one hour after now, and is not rounded like the
                // start.
                EndDate = DateTime.Now.AddHours(1);
                TaskEventData.comments = new List<CommentObj>();
                // Built from the empty subclause list, so it starts with no items; the setter
                // attaches Subclauses_CollectionChanged.
                Subclauses =
                    new ObservableCollection<SubclauseViewModel>(
                        TaskEventData.subclauses.Select(s => new SubclauseViewModel(s, this)));
                Files = new ObservableCollection<FileViewModel>();
                // MvxObservableCollection derives from ObservableCollection, so the property
                // accepts it and the setter attaches the member handler.
                TaskUsers = new MvxObservableCollection<TaskUserViewModel>();

                Comments = new ObservableCollection<CommentViewModel>();

                // Cleared after all the initial assignments, so Validated stays false until the
                // user makes an edit.
                Modified = false;

                var messenger = Mvx.Resolve<IMvxMessenger>();
                // MvvmCross keeps default subscriptions only through weak references, so the token
                // is stored to keep this handler alive until Dispose.
                _subscriptionToken = messenger.Subscribe<ExecutorChangedMessage>(async message =>
                {
                    await ChangeExecutor(message.Contact, message.AddUser);
                });

                // Never has to stay at index 0, because the RepeatTask getter falls back to that
                // index. The list is created last, so RepeatTask cannot be read until the
                // constructor reaches this point.
                _repeatTaskValues = new List<RepeatTaskValue>
                {
                    new RepeatTaskValue(RepeatIntervals.Never, Strings.RepeatTask_Never, ""),
                    new RepeatTaskValue(RepeatIntervals.Daily, Strings.RepeatTask_Daily, "RRULE:FREQ=DAILY"),
                    new RepeatTaskValue(RepeatIntervals.Weekly, Strings.RepeatTask_Weekly, "RRULE:FREQ=WEEKLY"),
                    new RepeatTaskValue(RepeatIntervals.Monthly, Strings.RepeatTask_Monthly, "RRULE:FREQ=MONTHLY"),
                    new RepeatTaskValue(RepeatIntervals.Yearly, Strings.RepeatTask_Yearly, "RRULE:FREQ=YEARLY")
                };
            }
            catch (Exception ex)
            {
                var rep = Mvx.GetSingleton<IReportService>();
                rep?.SendReport(ex.Message + "\nStackTrace:" + ex.StackTrace);
                // The exception is rethrown after reporting, so construction still fails.
                throw;
            }
        }

        /// <summary>
        /// Trims the title and description in place on the model, without raising change events. A
        /// title that becomes blank is replaced with Strings.NonameTask through the Title setter,
        /// which raises a change and sets Modified. Example: "   " becomes NonameTask, while a null
        /// title stays null.
        /// </summary>
        public void Trim()
        {
            if (TaskEventData.title != null)
            {
                TaskEventData.title = TaskEventData.title.Trim();
                if (String.IsNullOrWhiteSpace(Title))
                {
                    Title = Strings.NonameTask;
                }
            }
            if (TaskEventData.description != null)
            {
                TaskEventData.description = TaskEventData.description.Trim();
            }
        }

        /// <summary>
        /// Same pattern for comments: keeps TaskEventData.comments in step with a collection it is
        /// attached to, removing entries by id and clearing the list on Reset.
        /// </summary>
        protected void Comments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        foreach (CommentViewModel vm in new List<CommentViewModel>(e.NewItems.Cast<CommentViewModel>()))
                        {
                            TaskEventData.comments.Add(vm.CommentObj);
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (CommentViewModel vm in new List<CommentViewModel>(e.OldItems.Cast<CommentViewModel>()))
                        {
                            var commentViewModel = vm;
                            TaskEventData.comments.RemoveAll(s => s.id.Equals(commentViewModel.Id));
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Reset:
                    {
                        TaskEventData.comments.Clear();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Keeps TaskEventData.subclauses in step with Subclauses. Added view models append their
        /// object, removed ones drop every entry with the same id, and Reset clears the list.
        /// </summary>
        private void Subclauses_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        foreach (SubclauseViewModel vm in new List<SubclauseViewModel>(e.NewItems.Cast<SubclauseViewModel>()))
                        {
                            TaskEventData.subclauses.Add(vm.SubClausesObj);
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (SubclauseViewModel vm in new List<SubclauseViewModel>(e.OldItems.Cast<SubclauseViewModel>()))
                        {
                            var subclauseViewModel = vm;
                            TaskEventData.subclauses.RemoveAll(s => s.id.Equals(subclauseViewModel.Id));
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Reset:
                    {
                        TaskEventData.subclauses.Clear();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        #region Implementation of ICommand

        private MvxCommand _cancelCommand;


        /// <summary>
        /// Cancel closes the screen without calling Dispose.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                _cancelCommand = _cancelCommand ?? new MvxCommand(DoCancelCommand);
                return _cancelCommand;
            }
        }

        private MvxAsyncCommand _deleteFilesCommand;

        /// <summary>
        /// Cancel from the menu of a new task: files still uploading are deleted as DoDeleteFileCommand
        /// does (their upload is cancelled), then the screen closes.
        /// </summary>
        public IMvxAsyncCommand DeleteFilesCommand
        {
            get
            {
                _deleteFilesCommand = _deleteFilesCommand ?? new MvxAsyncCommand(() =>
                {
                    foreach (var file in Files.Where(f => f.IsBusy).ToList())
                        DoDeleteFileCommand(file);
                    DoCancelCommand();
                    return Task.CompletedTask;
                });
                return _deleteFilesCommand;
            }
        }

        private MvxCommand _addSubclauseCommand;

        /// <summary>
        /// Adds a blank subclause; the collection handler then appends its SubClausesObj to the
        /// model.
        /// </summary>
        public ICommand AddSubclauseCommand
        {
            get
            {
                _addSubclauseCommand = _addSubclauseCommand ?? new MvxCommand(DoAddSublcauseCommand);
                return _addSubclauseCommand;
            }
        }

        void DoAddSublcauseCommand()
        {
            Subclauses.Add(new SubclauseViewModel(new SubClausesObj(), this));
        }


        private List<RepeatTaskValue> _repeatTaskValues;

        public List<RepeatTaskValue> RepeatTaskValues
        {
            get { return _repeatTaskValues; }
            set
            {
                _repeatTaskValues = value;
                RaisePropertyChanged(() => RepeatTaskValues);
            }
        }

        private MvxCommand _openExecutorsListCommand;

        public IMvxCommand OpenExecutorsListCommand
        {
            get
            {
                _openExecutorsListCommand = _openExecutorsListCommand ?? new MvxCommand(DoOpenExecutorsListCommand);
                return _openExecutorsListCommand;
            }
        }

        /// <summary>
        /// Only the task's scheduler may reassign it, and only while its status is new, repeat or
        /// work.
        /// </summary>
        public bool CanChangeExecutor
        {
            get
            {
                return (TaskEventData.status == Models.TaskStatus.@new
                    || TaskEventData.status == Models.TaskStatus.repeat
                    || TaskEventData.status == Models.TaskStatus.work)
                    && TaskEventData.scheduler == GaltetecSingletone.Profile.id;
            }
        }

        private void DoOpenExecutorsListCommand()
        {
            // Without that permission, the command does nothing.
            if (CanChangeExecutor)
            {
                // Screens that create a task open the list with groups shown, in add mode for a group task.
                if (this is AddTaskViewModel || this is AddUserTaskViewModel)
                {
                    ShowViewModel<ExecutorsViewModel>(new { showGroups = true, addUser = IsGroupTask });
                }
                else
                {
                    // For a stored group task, the list shows groups in replace mode; for a plain
                    // stored task, it opens with its default parameters.
                    if (IsGroupTask)
                    {
                        ShowViewModel<ExecutorsViewModel>(new { showGroups = true, addUser = false });
                    }
                    else
                    {
                        ShowViewModel<ExecutorsViewModel>();
                    }
                }
            }
        }

        private MvxCommand _addUserCommand;

        public IMvxCommand AddUserCommand
        {
            get
            {
                _addUserCommand = _addUserCommand ?? new MvxCommand(DoAddUserCommand);
                return _addUserCommand;
            }
        }


        /// <summary>
        /// Only group tasks can add members; the list then opens showing people only, with addUser
        /// set.
        /// </summary>
        private void DoAddUserCommand()
        {
            if (IsGroupTask)
            {
                ShowViewModel<ExecutorsViewModel>(new { showGroups = false, showPeople = true, addUser = true });
            }
        }

        void DoCancelCommand()
        {
            Close(this);
        }

        #endregion

        /// <summary>
        /// Disposes every subscription token that is set and cancels uploads that are still
        /// running; DoAddFileCommand then removes the cancelled files. Files must be non-null here.
        /// </summary>
        public void Dispose()
        {
            _subscriptionToken?.Dispose();
            _newCommentAddedToken?.Dispose();
            _newFileAddedToken?.Dispose();
            _newFileDeletedToken?.Dispose();
            _taskUserStatusChangedToken?.Dispose();
            _taskUserDeletedToken?.Dispose();

            foreach (var file in Files)
            {
                if (file.IsBusy)
                {
                    file.CancellationTokenSource.Cancel();
                }
            }
        }
    }
}
