/*
 * Presents one task fetched from the sync service and turns the user's actions on it into posted
 * events followed by a local save or delete. Init stores the id, LoadData fetches the task record
 * and the contacts and builds the bound collections of subclauses, comments, files and task users,
 * and MarkAsRead then clears this user's task notification. Most actions exist twice: a command
 * handler that closes the view before posting, and a public awaitable method used by
 * DoAsyncAction, most of which first clear the task notification. Every event is wrapped in
 * PostData with GaltetecSingletone.Token and passed to AddEvent. In the action paths, the stored
 * task is updated or deleted only after AddEvent returns. Messenger subscriptions keep comments,
 * files and task users in step with messages carrying the same task id, and collection changes are
 * dispatched to the main thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Core;
using MvvmCross.Plugins.Messenger;
using Newtonsoft.Json;
using Task = System.Threading.Tasks.Task;
using TaskStatus = Galtetec.Core.Models.TaskStatus;
using Galtetec.Core.Helpers;
using Galtetec.Core.Models;
using Galtetec.Core.Properties;
using Galtetec.Core.Services;

namespace Galtetec.Core.ViewModels
{
    public abstract class TaskViewModel : BaseTaskViewModel, ILoadingStatus, IGroupTask
    {
        /// <summary>
        /// Task id given to Init. LoadData fetches by it, the messenger handlers drop messages
        /// whose TaskId differs, and both notification helpers post nothing while it is null or
        /// empty.
        /// </summary>
        private string _id;
        private bool _isLoading;

        /// <summary>
        /// The order matters: LoadData must fill TaskEventData before MarkAsRead reads its
        /// notification flags. If the task was not found, TaskEventData is null and MarkAsRead's
        /// null check turns it into a no-op.
        /// </summary>
        public async Task Init(String taskId)
        {
			
            _id = taskId;
            await LoadData();
            await MarkAsRead();
        }

        /// <summary>
        /// Hides the base IsLoading. The setter refreshes CanExecute on every command whose guard
        /// reads the loading state, so those buttons are disabled while LoadData runs. Commands
        /// built without a guard (Ok, SendComment, ExtractFromArchive, DeleteSubclause) are not
        /// refreshed here.
        /// </summary>
        public new bool IsLoading
        {
            get { return _isLoading; }
            set
            {
				_isLoading = value;
                RaisePropertyChanged(() => IsLoading);
                DeleteCommand.RaiseCanExecuteChanged();
                CompleteCommand.RaiseCanExecuteChanged();
                AcceptCommand.RaiseCanExecuteChanged();
                ArchiveCommand.RaiseCanExecuteChanged();
                OpenCommentsCommand.RaiseCanExecuteChanged();
                RejectCommand.RaiseCanExecuteChanged();
                HideCommentsCommand.RaiseCanExecuteChanged();
                RepeatCommand.RaiseCanExecuteChanged();
                ResendCommand.RaiseCanExecuteChanged();
                ShowCommentsCommand.RaiseCanExecuteChanged();
                UncompleteCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Fetches the task by _id and rebuilds every bound collection from it. It is then followed
        /// by a batch of property-change notifications, because Title, dates, counts and visibility
        /// flags are all read from TaskEventData rather than stored.
        /// </summary>
        public async Task LoadData()
        {
            IsLoading = true;
            TaskEventData = await _syncService.GetTaskById(_id);

            // A missing task closes the view and returns before any collection is built, so the
            // remaining members stay as they were.
            if (TaskEventData == null)
            {
                Close(this);
                return;
            }
            else
            {
                // Snapshot of the assignee as loaded; DoOkCommand compares against it to detect
                // that the executor was changed in the editor.
                _oldExecutor = TaskEventData.executor;
            }

            Subclauses = new ObservableCollection<SubclauseViewModel>(TaskEventData.subclauses.Select(s => new SubclauseViewModel(s, this)));

            // Contacts must be in _users before the next three lines run, because GetUserName
            // resolves every author, recipient and task-user name from that list.
            _users = await _syncService.GetContacts();
            // Comments are sorted by their time stamp, oldest first. The recipient name stays an
            // empty string when the comment has no recipient, so GetUserName is not asked to
            // resolve a null recipient as "Me".
            Comments = new ObservableCollection<CommentViewModel>(TaskEventData.comments.Select(s => new CommentViewModel(s, GetUserName(s.userId), this, String.IsNullOrEmpty(s.recipient) ? "" : GetUserName(s.recipient))).OrderBy(s => s.CommentObj.time));
            Files = new ObservableCollection<FileViewModel>(TaskEventData.files.Select(s => new FileViewModel(s, GetUserName(s.author), this)));
            TaskUsers = new ObservableCollection<TaskUserViewModel>(TaskEventData.users.Select(s => new TaskUserViewModel(s, GetUserName(s.id), this)));
            await UpdateAuthor();

            // Loading is cleared before the notifications below, so bindings that re-read command
            // state see them enabled.
            IsLoading = false;
            this.RaisePropertyChanged(() => Title);
            this.RaisePropertyChanged(() => Description);
            this.RaisePropertyChanged(() => Subclauses);
            this.RaisePropertyChanged(() => BeginDate);
            this.RaisePropertyChanged(() => EndDate);
            this.RaisePropertyChanged(() => ActivityTime);
            this.RaisePropertyChanged(() => RepeatTask);
            this.RaisePropertyChanged(() => IsTaskRepeatVisible);
            this.RaisePropertyChanged(() => Comments);
            this.RaisePropertyChanged(() => CommentsCount);
            this.RaisePropertyChanged(() => eComment);
            this.RaisePropertyChanged(() => CanChangeExecutor);
            this.RaisePropertyChanged(() => IsFilesVisible);
            this.RaisePropertyChanged(() => IsGroupTask);
        }
        private IMvxCommand _deleteSubclauseCommand;
        public IMvxCommand DeleteSubclauseCommand
        {
            get
            {
                // Created once on first read and cached, so the view binds to the same instance
                // that later receives RaiseCanExecuteChanged; the other command properties follow
                // the same pattern.
                _deleteSubclauseCommand = _deleteSubclauseCommand ?? new MvxCommand(DoDeleteSubclauseCommand);
                return _deleteSubclauseCommand;
            }
        }

        private void DoDeleteSubclauseCommand()
        {
        }
        
		private IMvxCommand _rejectCommand;
        public IMvxCommand RejectCommand
        {
            get
            {
                // Disabled while IsLoading is true; the IsLoading setter re-evaluates this guard.
                _rejectCommand = _rejectCommand ?? new MvxCommand(DoRejectCommand, () => !IsLoading);
                return _rejectCommand;
            }
        }

        /// <summary>
        /// Handler path for the open task view: the view is closed first, then the reject event is
        /// posted and the stored task is deleted. Unlike Reject, it does not call
        /// AddRemoveNotificationEvent beforehand.
        /// </summary>
        private async void DoRejectCommand()
        {
            Close(this);
            await AddRejectEvent();
            await _syncService.DeleteTask(TaskEventData);
        }

        /// <summary>
        /// Status and activity time are written into TaskEventData before the event is built, so
        /// the reject event carries dis_app and the current UTC time as a Unix timestamp.
        /// </summary>
        private async Task AddRejectEvent()
        {
			TaskEventData.status = TaskStatus.dis_app;
            TaskEventData.time_activityTime = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow);
            var taskEvent = PostTaskEvent.CreateRejectPostTaskEvent(TaskEventData);
            await _syncService.AddEvent(new PostData {
                @event = taskEvent,
                token = GaltetecSingletone.Token
            });
        }

        /// <summary>
        /// Awaitable form used by DoAsyncAction for a new task assigned to this user: clears the
        /// task notification, posts the reject event, then deletes the stored task.
        /// </summary>
        private async Task Reject()
		{
            await AddRemoveNotificationEvent();
            await AddRejectEvent();
            await _syncService.DeleteTask(TaskEventData);
        }

        private SubClausesObj _selectedSubclause;

        public SubClausesObj SelectedSubclause
        {
            get { return _selectedSubclause; }
            set
            {
                _selectedSubclause = value;
                RaisePropertyChanged(() => SelectedSubclause);
            }
        }

		private IMvxCommand _acceptCommand;
        public IMvxCommand AcceptCommand
        {
            get
            {
                _acceptCommand = _acceptCommand ?? new MvxCommand(DoAcceptCommand, () => !IsLoading);
                return _acceptCommand;
            }
        }

        private async void DoAcceptCommand()
        {
            // Closing before awaiting means the view is gone while the event is still being
            // posted; the remaining work only uses TaskEventData and the sync service.
            Close(this);
            await AddAcceptEvent();
            await _syncService.UpdateOrInsertTask(TaskEventData);
        }

        /// <summary>
        /// Moves the task to work, stamps the activity time and posts the accept event built from
        /// the updated record.
        /// </summary>
        private async Task AddAcceptEvent()
        {
			TaskEventData.status = TaskStatus.work;
            TaskEventData.time_activityTime = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow);
            var taskEvent = PostTaskEvent.CreateAcceptPostTaskEvent(TaskEventData);
            await _syncService.AddEvent(new PostData
            {
                @event = taskEvent,
                token = GaltetecSingletone.Token
            });
        }

        /// <summary>
        /// Awaitable accept used by DoAsyncAction; it clears the task notification first, so the
        /// saved record no longer shows the task as unread for this user.
        /// </summary>
        public async Task Accept()
        {
            await AddRemoveNotificationEvent();
            await AddAcceptEvent();
            await _syncService.UpdateOrInsertTask(TaskEventData);
        }

        /// <summary>
        /// Assigned in the constructor from the MvvmCross container, and used by every load, event
        /// and save in this class except DeleteUser.
        /// </summary>
        private readonly ISyncService _syncService;
		
        private IMvxCommand _deleteCommand;
        public IMvxCommand DeleteCommand
        {
            get
            {
                // Reads the _isLoading field directly; it holds the same value as IsLoading, so
                // the guard behaves like the others.
                _deleteCommand = _deleteCommand ?? new MvxCommand(DoDeleteCommand, () => !_isLoading);
                return _deleteCommand;
            }
        }

        /// <summary>
        /// Closes the view, posts the delete event, then removes the stored task.
        /// </summary>
        private async void DoDeleteCommand()
        {
            Close(this);
            await AddDeleteEvent();
            await _syncService.DeleteTask(TaskEventData);
        }

        /// <summary>
        /// Unlike the other action helpers, it leaves status and activity time untouched and posts
        /// the record as it is.
        /// </summary>
        private async Task AddDeleteEvent()
        {
            var taskEvent = PostTaskEvent.CreateDeletePostTaskEvent(TaskEventData);
            await _syncService.AddEvent(new PostData
            {
                @event = taskEvent,
                token = GaltetecSingletone.Token
            });
        }

        /// <summary>
        /// Awaitable delete used by DoAsyncAction; unlike the other awaitable actions, it does not
        /// clear the task notification first.
        /// </summary>
        public async Task Delete()
        {
            await AddDeleteEvent();
            await _syncService.DeleteTask(TaskEventData);
        }

        private IMvxCommand _completeCommand;
        public IMvxCommand CompleteCommand
        {
            get
            {
                _completeCommand = _completeCommand ?? new MvxCommand(DoCompleteCommand, () => !_isLoading);
                return _completeCommand;
            }
        }

        private async void DoCompleteCommand()
        {
            Close(this);
            await AddCompleteEvent();
            await _syncService.UpdateOrInsertTask(TaskEventData);
        }

        /// <summary>
        /// Sets status to compl and the activity time to now, then posts the complete event built
        /// from that state.
        /// </summary>
        private async Task AddCompleteEvent()
        {
			TaskEventData.status = TaskStatus.compl;
            TaskEventData.time_activityTime = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow);
            var taskEvent = PostTaskEvent.CreateCompletePostTaskEvent(TaskEventData);
            await _syncService.AddEvent(new PostData
            {
                @event = taskEvent,
                token = GaltetecSingletone.Token
            });
        }

        /// <summary>
        /// Awaitable complete: clears the task notification, posts the event, then saves the
        /// updated record.
        /// </summary>
        public async Task Complete()
        {
            await AddRemoveNotificationEvent();
            await AddCompleteEvent();
            await _syncService.UpdateOrInsertTask(TaskEventData);
        }

        private IMvxCommand _uncompleteCommand;
        public IMvxCommand UncompleteCommand
        {
            get
            {
                _uncompleteCommand = _uncompleteCommand ?? new MvxCommand(DoUncompleteCommand, () => !IsLoading);
                return _uncompleteCommand;
            }
        }

        /// <summary>
        /// Closes the view, posts the uncomplete event, then saves the record with status un_compl.
        /// </summary>
        private async void DoUncompleteCommand()
        {
            Close(this);
            await AddUncompleteEvent();
            await _syncService.UpdateOrInsertTask(TaskEventData);
        }

        private async Task AddUncompleteEvent()
        {
			// un_compl is the status that DoAction and DoAsyncAction group with compl, so after
			// this both offer Resend.
			TaskEventData.status = TaskStatus.un_compl;
            TaskEventData.time_activityTime = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow);
            var taskEvent = PostTaskEvent.CreateUncompletePostTaskEvent(TaskEventData);
            await _syncService.AddEvent(new PostData
            {
                @event = taskEvent,
                token = GaltetecSingletone.Token
            });
        }

        /// <summary>
        /// Awaitable uncomplete used by DoAsyncAction when the executor differs from the scheduler
        /// and the task is in work.
        /// </summary>
        public async Task Uncomplete()
		{
            await AddRemoveNotificationEvent();
            await AddUncompleteEvent();
            await _syncService.UpdateOrInsertTask(TaskEventData);
        }

        private IMvxCommand _resendCommand;
        public IMvxCommand ResendCommand
        {
            get
            {
                _resendCommand = _resendCommand ?? new MvxCommand(DoResendCommand, () => !IsLoading);
                return _resendCommand;
            }
        }

        private async void DoResendCommand()
        {
            Close(this);
            await AddResendEvent();
            await _syncService.UpdateOrInsertTask(TaskEventData);
        }

        /// <summary>
        /// Puts the task back to work and clears both archive flags, so it leaves the archive for
        /// both executor and scheduler before the resend event is built.
        /// </summary>
        private async Task AddResendEvent()
        {
            TaskEventData.status = TaskStatus.work;
            TaskEventData.time_activityTime = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow);

            TaskEventData.archive_executor = false;
            TaskEventData.archive_scheduler = false;

            var taskEvent = PostTaskEvent.CreateResendPostTaskEvent(TaskEventData);
            await _syncService.AddEvent(new PostData
            {
                @event = taskEvent,
                token = GaltetecSingletone.Token
            });
        }

        /// <summary>
        /// Awaitable resend; used for compl and un_compl tasks by DoAsyncAction on both the
        /// executor and the non-executor side.
        /// </summary>
        public async Task Resend()
        {
            await AddRemoveNotificationEvent();
            await AddResendEvent();
            await _syncService.UpdateOrInsertTask(TaskEventData);
        }

        private IMvxCommand _repeatCommand;
        public IMvxCommand RepeatCommand
        {
            get
            {
                _repeatCommand = _repeatCommand ?? new MvxCommand(DoRepeatCommand, () => !IsLoading);
                return _repeatCommand;
            }
        }

        private async void DoRepeatCommand()
        {
            Close(this);
            await AddRepeatEvent();
            await _syncService.UpdateOrInsertTask(TaskEventData);
        }

        private async Task AddRepeatEvent()
        {
            TaskEventData.status = TaskStatus.@new;
            TaskEventData.time_activityTime = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow);
            var taskEvent = PostTaskEvent.CreateRepeatPostTaskEvent(TaskEventData);
            await _syncService.AddEvent(new PostData
            {
                @event = taskEvent,
                token = GaltetecSingletone.Token
            });
        }

        /// <summary>
        /// Awaitable repeat, chosen by DoAsyncAction only when the current user is not the executor
        /// and the task was rejected (dis_app).
        /// </summary>
        public async Task Repeat()
        {
            await AddRemoveNotificationEvent();
            await AddRepeatEvent();
            await _syncService.UpdateOrInsertTask(TaskEventData);
        }

        private IMvxCommand _archiveCommand;
        public IMvxCommand ArchiveCommand
        {
            get
            {
                _archiveCommand = _archiveCommand ?? new MvxCommand(DoArchiveCommand, () => !IsLoading);
                return _archiveCommand;
            }
        }

        private async void DoArchiveCommand()
        {
            Close(this);
            await AddArchiveEvent();
            await _syncService.UpdateOrInsertTask(TaskEventData);
        }

        /// <summary>
        /// Archives only for the current user's side. Example: with executor "A", scheduler "B" and
        /// profile "B", the executor test fails, so only archive_scheduler becomes true. When
        /// executor equals scheduler, both flags are set. The stored record keeps the flags, while
        /// the event itself carries only the task id.
        /// </summary>
        private async Task AddArchiveEvent()
        {
            TaskEventData.time_activityTime = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow);
            if (TaskEventData.executor == TaskEventData.scheduler)
            {
                TaskEventData.archive_executor = true;
                TaskEventData.archive_scheduler = true;
            }
            else if (TaskEventData.executor == GaltetecSingletone.Profile.id)
            {
                TaskEventData.archive_executor = true;
            }
            else
            {
                TaskEventData.archive_scheduler = true;
            }
            // The factory receives only the id. eventType is then overwritten;
            // AddExtractFromArchiveEvent uses the same factory and sets taskFromArchiveEvent
            // instead.
            var taskEvent = PostArchiveEvent.CreateTaskToArchivePostEvent(new ArchiveEventData { id = TaskEventData.id });
            taskEvent.eventType = EventType.taskToArchiveEvent;
            await _syncService.AddEvent(new PostData
            {
                @event = taskEvent,
                token = GaltetecSingletone.Token
            });
        }

        public async Task Archive()
        {
            await AddArchiveEvent();
            await _syncService.UpdateOrInsertTask(TaskEventData);
        }

        private IMvxCommand _exctractCommand;
        public IMvxCommand ExtractFromArchiveCommand
        {
            get
            {
                // Built without a guard, so it stays executable while loading and is not refreshed
                // by the IsLoading setter.
                _exctractCommand = _exctractCommand ?? new MvxCommand(DoExtractFromArchiveCommand);
                return _exctractCommand;
            }
        }

        private async void DoExtractFromArchiveCommand()
        {
            Close(this);
            await AddExtractFromArchiveEvent();
            await _syncService.UpdateOrInsertTask(TaskEventData);
        }
        /// <summary>
        /// Mirror of AddArchiveEvent: it clears the flags that archiving would have set, using the
        /// same executor, scheduler and profile test.
        /// </summary>
        private async Task AddExtractFromArchiveEvent()
        {
            TaskEventData.time_activityTime = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow);
            if (TaskEventData.executor == TaskEventData.scheduler)
            {
                TaskEventData.archive_executor = false;
                TaskEventData.archive_scheduler = false;
            }
            else if (TaskEventData.executor == GaltetecSingletone.Profile.id)
            {
                TaskEventData.archive_executor = false;
            }
            else
            {
                TaskEventData.archive_scheduler = false;
            }
            var taskEvent = PostArchiveEvent.CreateTaskToArchivePostEvent(new ArchiveEventData { id = TaskEventData.id });
            taskEvent.eventType = EventType.taskFromArchiveEvent;
            await _syncService.AddEvent(new PostData
            {
                @event = taskEvent,
                token = GaltetecSingletone.Token
            });
        }

        /// <summary>
        /// Awaitable extract: posts the event first, then saves the record with the cleared flags.
        /// </summary>
        public async Task ExtractFromArchive()
        {
            await AddExtractFromArchiveEvent();
            await _syncService.UpdateOrInsertTask(TaskEventData);
        }

        /// <summary>
        /// Saves via UpdateTask only when a notification flag was actually cleared, so opening an
        /// already-read task writes nothing.
        /// </summary>
        public async Task MarkAsRead()
        {
            var needAddEvent = await AddRemoveNotificationEvent();
            if (needAddEvent)
                await _syncService.UpdateTask(TaskEventData);
        }

        /// <summary>
        /// Clears at most one task notification per call and reports whether it did. Example: if
        /// the profile is both executor and scheduler and both flags are true, only
        /// notifications_eTask is cleared; a second call would clear notifications_sTask.
        /// </summary>
        private async Task<bool> AddRemoveNotificationEvent()
        {
            var needAddEvent = false;
            // Nothing is posted before Init has set an id or while no task is loaded.
            if (!String.IsNullOrEmpty(_id) && TaskEventData != null)
            {
                if (TaskEventData.notifications_eTask && TaskEventData.executor == GaltetecSingletone.Profile.id)
                {
                    TaskEventData.notifications_eTask = false;
                    needAddEvent = true;

                }
                else if (TaskEventData.notifications_sTask && TaskEventData.scheduler == GaltetecSingletone.Profile.id)
                {
                    TaskEventData.notifications_sTask = false;
                    needAddEvent = true;
                }
            }

            if (needAddEvent)
            {
                // Only the type "task" and the task id are sent; which flag was cleared travels
                // only in the saved record.
                var notificationEvent = PostRemoveNotificationEvent.CreateRemoveNotificationPostEvent(new NotificationEventData { type = "task", id = _id });
                await _syncService.AddEvent(new PostData
                {
                    @event = notificationEvent,
                    token = GaltetecSingletone.Token
                });
            }

            return needAddEvent;
        }

        /// <summary>
        /// Comment counterpart of MarkAsRead; it saves only if a comment notification flag was
        /// cleared.
        /// </summary>
        public async Task MarkCommentsAsRead()
        {
            var needAddEvent = await AddRemoveCommentNotificationEvent();
            if (needAddEvent)
                await _syncService.UpdateTask(TaskEventData);
        }

        /// <summary>
        /// Same one-flag-per-call rule as AddRemoveNotificationEvent, applied to the eComment and
        /// sComment flags.
        /// </summary>
        private async Task<bool> AddRemoveCommentNotificationEvent()
        {
            var needAddEvent = false;
            if (!String.IsNullOrEmpty(_id) && TaskEventData != null)
            {
                if (TaskEventData.notifications_eComment && TaskEventData.executor == GaltetecSingletone.Profile.id)
                {
                    TaskEventData.notifications_eComment = false;
                    needAddEvent = true;

                }
                else if (TaskEventData.notifications_sComment && TaskEventData.scheduler == GaltetecSingletone.Profile.id)
                {
                    TaskEventData.notifications_sComment = false;
                    needAddEvent = true;
                }
            }

            if (needAddEvent)
            {
                // Same event shape as the task notification, with type "comment".
                var notificationEvent = PostRemoveNotificationEvent.CreateRemoveNotificationPostEvent(new NotificationEventData { type = "comment", id = _id });
                await _syncService.AddEvent(new PostData
                {
                    @event = notificationEvent,
                    token = GaltetecSingletone.Token
                });
            }

            return needAddEvent;
        }

        private IMvxCommand _hideCommentsCommand;
        public IMvxCommand HideCommentsCommand
        {
            get
            {
                _hideCommentsCommand = _hideCommentsCommand ?? new MvxCommand(DoHideCommentsCommand, () => !IsLoading);
                return _hideCommentsCommand;
            }
        }

        private void DoHideCommentsCommand()
        {
            ShowComments = false;
        }

        private IMvxCommand _openCommentsCommand;
        public IMvxCommand OpenCommentsCommand
        {
            get
            {
                _openCommentsCommand = _openCommentsCommand ?? new MvxCommand(DoOpenCommentsCommand, () => !IsLoading);
                return _openCommentsCommand;
            }
        }

        public async void DoOpenCommentsCommand()
        {
            ShowComments = true;
        }

        private bool _showComments;
        /// <summary>
        /// Besides driving the comments panel, NewCommentAdded reads this flag: incoming comments
        /// are marked read only while it is true.
        /// </summary>
        public bool ShowComments
        {
            get { return _showComments; }
            set
            {
                _showComments = value;
                RaisePropertyChanged(() => ShowComments);
            }
        }

        private IMvxCommand _sendCommentCommand;

        public IMvxCommand SendCommentCommand
        {
            get
            {
                _sendCommentCommand = _sendCommentCommand ?? new MvxCommand(DoSendCommentCommand);
                return _sendCommentCommand;
            }
        }
        /// <summary>
        /// Handler for the comment box. It adds the comment locally, copies the full comment list
        /// into TaskEventData, and then stores just the new comment.
        /// </summary>
        private async void DoSendCommentCommand()
        {
            // The trimmed text is written back, so text made only of spaces ends up as an empty
            // string and nothing is sent.
            NewComment = NewComment.Trim();
            if (!String.IsNullOrWhiteSpace(NewComment))
            {
                CommentObj commentObj = await AddSendComentEvent();
                UpdateTaskComments();
                await _syncService.UpdateOrInsertComment(commentObj);
            }
        }

        /// <summary>
        /// Awaitable send that takes its text as an argument and may target a recipient. It also
        /// clears both the task and the comment notifications before posting, which the command
        /// handler does not do.
        /// </summary>
        public async Task SendComment(string text, string recipient = null)
        {
            NewComment = text.Trim();
            if (!String.IsNullOrWhiteSpace(NewComment))
            {
                await AddRemoveNotificationEvent();
                await AddRemoveCommentNotificationEvent();
                CommentObj commentObj = await AddSendComentEvent(recipient);
                await _syncService.UpdateOrInsertComment(commentObj);
            }
        }

        /// <summary>
        /// Builds the comment from NewComment and the current profile, shows it at once, then posts
        /// the create event. The id is a new GUID without hyphens, which gives 32 hexadecimal
        /// characters. The caller decides whether to store the comment or the whole task.
        /// </summary>
        private async Task<CommentObj> AddSendComentEvent(string recipient = null)
        {
            var comment = new CommentObj
            {
                id = Guid.NewGuid().ToString().Replace("-", ""),
                taskId = TaskEventData.id,
				time = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow),
                text = NewComment,
                userId = GaltetecSingletone.Profile.id,
                title = Title,
                recipient = recipient
            };
            // On a group task, a comment without a recipient is flagged as a group comment; a
            // comment with a recipient is never flagged.
            if (IsGroupTask && string.IsNullOrEmpty(recipient))
            {
                comment.group_comment = true;
            }
            // The comment appears in the list before the event is posted, so the UI does not wait
            // for AddEvent.
            Comments.Add(new CommentViewModel(comment, GetUserName(comment.userId), this, String.IsNullOrEmpty(comment.recipient) ? "" : GetUserName(comment.recipient)));
            // Clearing NewComment here is what lets DoOkCommand's later IsNullOrEmpty checks see
            // an empty box after sending.
            NewComment = "";
            RaisePropertyChanged(() => CommentsCount);

            var commentEvent = PostCreateNewCommentEvent.CreatePostCreateNewCommentEvent(comment, TaskEventData);
            await _syncService.AddEvent(new PostData
            {
                @event = commentEvent,
                token = GaltetecSingletone.Token
            });

            return comment;
        }

        /// <summary>
        /// Starts as an empty string until LoadData copies the loaded executor in.
        /// </summary>
        private string _oldExecutor = "";

        /// <summary>
        /// True when the comment notification belonging to the current user's role is set. The
        /// setter writes the executor flag if the profile is the executor, otherwise the scheduler
        /// flag, and otherwise nothing.
        /// </summary>
        public bool eComment
        {
            get 
            { 
                return (TaskEventData.executor == GaltetecSingletone.Profile.id && TaskEventData.notifications_eComment) || (TaskEventData.scheduler == GaltetecSingletone.Profile.id && TaskEventData.notifications_sComment);
            }
            set
            {
				if (TaskEventData.executor == GaltetecSingletone.Profile.id)
				{
                    TaskEventData.notifications_eComment = value;
				}
                else if (TaskEventData.scheduler == GaltetecSingletone.Profile.id)
                {
                    TaskEventData.notifications_sComment = value;
                }

                RaisePropertyChanged(() => eComment);
            }
        }

        /// <summary>
        /// False while no task is loaded; otherwise the task decides from its own scheduler and
        /// executor.
        /// </summary>
        public bool IsArchive
        {
            get
            {
                return TaskEventData != null ? TaskEventData.IsArchiveTask(TaskEventData.scheduler, TaskEventData.executor) : false;
            }
        }
		/// <summary>
		/// Starts empty, so GetUserName returns "" for anyone other than the current user until
		/// LoadData replaces the list with the contacts.
		/// </summary>
		List<Contact> _users = new List<Contact>();

        /// <summary>
        /// A null id and the current profile id both map to Strings.Me. An id not found among the
        /// contacts gives an empty string.
        /// </summary>
        private string GetUserName(string userId)
        {
            if (userId == null || userId == GaltetecSingletone.Profile.id)
            {
                return Strings.Me;
            }
            // SingleOrDefault throws InvalidOperationException if two contacts share the id.
            var contact = _users.SingleOrDefault(u => u.id.Equals(userId));
            if (contact == null)
            {
                return "";
            }
            return contact.Name;
        }

        private IMvxCommand _okCommand;
        /// <summary>
        /// Virtual so derived view models can supply their own save command.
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
        /// Saves edits made in the view. If the executor changed, the task is re-created for the
        /// new assignee: a delete event goes out under the old executor, then a new-task event
        /// under the new one. Otherwise a single edit event is posted. A non-empty NewComment is
        /// sent afterwards in either branch, and the record is saved last.
        /// </summary>
        private async void DoOkCommand()
        {
            Close(this);
            // Trim is inherited; the title check runs after it, so an all-space title also gets
            // the Strings.NewTask default.
            Trim();
            if (String.IsNullOrWhiteSpace(Title))
            {
                Title = Strings.NewTask;
            }
            TaskEventData.time_activityTime = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow);

            // меняем исполнителя
            if (_oldExecutor != TaskEventData.executor)
            {
                // The new executor is held aside while the old one is restored, so the delete
                // event is addressed to the previous assignee.
                var newExecutor = TaskEventData.executor;
                TaskEventData.executor = _oldExecutor;
                var postTaskEvent = PostTaskEvent.CreateDeletePostTaskEvent(TaskEventData);
                await _syncService.AddEvent(new PostData
                {
                    @event = postTaskEvent,
                    token = GaltetecSingletone.Token
                });

                // Existing comments are dropped from both the record and the bound list, so the
                // re-created task starts with no comments.
                TaskEventData.comments = new List<CommentObj>();
                Comments = new ObservableCollection<CommentViewModel>();
                TaskEventData.executor = newExecutor;
                // A task assigned to oneself starts in work; a task assigned to someone else
                // starts as @new and waits for acceptance.
                if (TaskEventData.executor == GaltetecSingletone.Profile.id)
                {
                    TaskEventData.status = TaskStatus.work;
                }
                else
                {
                    TaskEventData.status = TaskStatus.@new;
                }
                // Updating the snapshot keeps a second save from treating the same executor as
                // another change.
                _oldExecutor = newExecutor;

                postTaskEvent = PostTaskEvent.CreateNewTaskPostTaskEvent(TaskEventData);
                await _syncService.AddEvent(new PostData
                {
                    @event = postTaskEvent,
                    token = GaltetecSingletone.Token
                });

                // A pending comment is sent only after the new-task event, so it attaches to the
                // re-created task; UpdateTaskComments then copies it into the record before the
                // save.
                if (!String.IsNullOrEmpty(NewComment))
                {
                    await AddSendComentEvent();
                    UpdateTaskComments();
                }

                await _syncService.UpdateOrInsertTask(TaskEventData);
            }
            else
            {
                // On a group task with at least one user, the record's EventType is set to
                // modifyTaskEvent before the edit event is built.
                if (IsGroupTask && TaskEventData.users.Count > 0)
                {
                    TaskEventData.EventType = EventType.modifyTaskEvent;
                }
                // The record's comment list is rebuilt from the bound list, so comments that
                // arrived while the view was open are included in the edit event.
                TaskEventData.comments = Comments.Select(c => c.CommentObj).ToList();

                var taskEvent = PostTaskEvent.CreateEditTaskPostTaskEvent(TaskEventData);
                await _syncService.AddEvent(new PostData
                {
                    @event = taskEvent,
                    token = GaltetecSingletone.Token
                });

                if (!String.IsNullOrEmpty(NewComment))
                {
                    await AddSendComentEvent();
                    UpdateTaskComments();
                }

                await _syncService.UpdateOrInsertTask(TaskEventData);
            }
        }

        /// <summary>
        /// Unlike OpenCommentsCommand, which only flips ShowComments, this navigates to
        /// TaskCommentsViewModel and passes the task id.
        /// </summary>
        public IMvxCommand ShowCommentsCommand
        {
            get
            {
                _showCommentsCommand = _showCommentsCommand ?? new MvxCommand(DoShowCommentsCommand, () => !IsLoading);
                return _showCommentsCommand;
            }
        }

        private IMvxCommand _showCommentsCommand;
        private void DoShowCommentsCommand()
        {
            ShowViewModel<TaskCommentsViewModel>(new { id = _id });
        }

        /// <summary>
        /// Picks a main and an additional command from the user's role and the task status, then
        /// executes one of them. The command handlers are async void, so Execute returns once the
        /// handler reaches its first await, after it has closed the view. A null command means the
        /// action has no meaning for that state, and nothing runs.
        /// </summary>
        public async Task DoAction(TaskActions action)
        {
            var task = TaskEventData;
            IMvxCommand mainCommand = null;
            IMvxCommand additionalCommand = null;
            // Executor side: @new gives Accept/Reject; work gives Complete with Delete
            // (self-assigned) or Uncomplete; compl and un_compl give only Resend; dis_app gives
            // nothing.
            if (task.executor == GaltetecSingletone.Profile.id)
            {
                if (task.status == TaskStatus.@new)
                {
                    // accept, reject
                    mainCommand = AcceptCommand;
                    additionalCommand = RejectCommand;
                }
                else if (task.status == TaskStatus.work)
                {
                    if (task.scheduler == task.executor)
                    {
                        // complete, delete
                        mainCommand = CompleteCommand;
                        additionalCommand = DeleteCommand;
                    }
                    else
                    {
                        // complete, uncomplete
                        mainCommand = CompleteCommand;
                        additionalCommand = UncompleteCommand;
                    }
                }
                else if (task.status == TaskStatus.compl || task.status == TaskStatus.un_compl)
                {
                    // Both branches pick Resend, so for a finished task the scheduler/executor
                    // test does not change the result.
                    if (task.scheduler == task.executor)
                    {
                        // resend, --
                        mainCommand = ResendCommand;
                    }
                    else
                    {
                        // resend, --
                        mainCommand = ResendCommand;
                    }
                }
                else if (task.status == TaskStatus.dis_app)
                {
                    // --, --
                }
            }
            else
            {
                // Non-executor side: @new gives nothing; work gives only Delete; compl and
                // un_compl give Resend/Delete; dis_app gives Repeat/Delete.
                if (task.status == TaskStatus.@new)
                {
                    // --, --
                }
                else if (task.status == TaskStatus.work)
                {
                    // --, delete
                    additionalCommand = DeleteCommand;
                }
                else if (task.status == TaskStatus.compl || task.status == TaskStatus.un_compl)
                {
                    // resend, delete
                    mainCommand = ResendCommand;
                    additionalCommand = DeleteCommand;
                }
                else if (task.status == TaskStatus.dis_app)
                {
                    // repeat, delete
                    mainCommand = RepeatCommand;
                    additionalCommand = DeleteCommand;
                }
            }

            if (action == TaskActions.Main)
            {
                if (mainCommand != null)
                    mainCommand.Execute();
            }
            else
            {
                if (additionalCommand != null)
                    additionalCommand.Execute();
            }


        }

        /// <summary>
        /// Awaitable version of DoAction built on the public methods, which keep the view open and
        /// clear notifications themselves. It does not always match DoAction: for a non-executor
        /// task in work, Main completes it here, while DoAction offers no main command for that
        /// state.
        /// </summary>
        public async Task DoAsyncAction(TaskActions action)
        {
            var task = TaskEventData;

            if (task.executor == GaltetecSingletone.Profile.id)
            {
                if (task.status == TaskStatus.@new)
                {
                    // accept, reject
                    if (action == TaskActions.Main)
                        await Accept();
                    else
                        await Reject();
                }
                else if (task.status == TaskStatus.work)
                {
                    if (task.scheduler == task.executor)
                    {
                        // complete, delete
                        if (action == TaskActions.Main)
                            await Complete();
                        else
                            await Delete();
                    }
                    else
                    {
                        // complete, uncomplete
                        if (action == TaskActions.Main)
                            await Complete();
                        else
                            await Uncomplete();
                    }
                }
                else if (task.status == TaskStatus.compl || task.status == TaskStatus.un_compl)
                {
                    // For a finished task on the executor side, the additional action returns
                    // without doing anything, since deleting requires opening the task.
                    if (task.scheduler == task.executor)
                    {
                        // resend, delete
                        if (action == TaskActions.Main)
                            await Resend();
                        else
                            // для удаления нужно зайти внутрь задачи
                            return;
                    }
                    else
                    {
                        // resend, delete
                        if (action == TaskActions.Main)
                            await Resend();
                        else
                            // для удаления нужно зайти внутрь задачи
                            return;
                    }
                }
                else if (task.status == TaskStatus.dis_app)
                {
                    // для удаления нужно зайти внутрь задачи
                    return;
                }
            }
            else
            {
                // A new task seen by someone other than its executor has no action, so both
                // buttons return at once.
                if (task.status == TaskStatus.@new)
                {
                    // nothing
                    return;
                }
                else if (task.status == TaskStatus.work)
                {
                    // complete, delete
                    if (action == TaskActions.Main)
                        await Complete();
                    else
                        await Delete();
                }
                else if (task.status == TaskStatus.compl || task.status == TaskStatus.un_compl)
                {
                    // resend, delete
                    if (action == TaskActions.Main)
                        await Resend();
                    else
                        await Delete();
                }
                else if (task.status == TaskStatus.dis_app)
                {
                    // repeat, delete
                    if (action == TaskActions.Main)
                        await Repeat();
                    else
                        await Delete();
                }
            }
        }

        /// <summary>
        /// The sync service and the messenger are both resolved from the MvvmCross container. The
        /// subscriptions are made only when a messenger is returned.
        /// </summary>
        public TaskViewModel(ISyncService syncService)
        {
            _syncService = MvvmCross.Platform.Mvx.Resolve<ISyncService>();

            var messenger = MvvmCross.Platform.Mvx.Resolve<IMvxMessenger>();

            if (messenger != null)
            {
                // Each subscription token is kept in a field; MvvmCross subscriptions live only as
                // long as their token is held.
                _newCommentAddedToken = messenger.Subscribe<NewCommentMessage>(NewCommentAdded);
                _newFileAddedToken = messenger.Subscribe<NewFileMessage>(NewFileAdded);
                _newFileDeletedToken = messenger.Subscribe<FileDeletedMessage>(FileDeleted);
                _taskUserStatusChangedToken = messenger.Subscribe<TaskUserStatusChangedMessage>(TaskUserStatusChanged);
                _taskUserDeletedToken = messenger.Subscribe<TaskUserDeletedMessage>(TaskUserDeleted);
            }
        }

        /// <summary>
        /// Removes the matching user on the main thread, since TaskUsers is bound to the view.
        /// MarkAsRead is called after the removal is queued, not after it runs.
        /// </summary>
        private async void TaskUserDeleted(TaskUserDeletedMessage taskUserDeletedMessage)
        {
            MvvmCross.Platform.Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() =>
            {
                if (taskUserDeletedMessage.TaskId == _id)
                {
                    // Users are matched by id; a message for a user no longer in the list is
                    // ignored.
                    var taskUser = TaskUsers.FirstOrDefault(u => u.Id == taskUserDeletedMessage.TaskUser.id);
                    if (taskUser != null)
                    {
                        TaskUsers.Remove(taskUser);
                    }
                }
            });
            await MarkAsRead();

        }

        /// <summary>
        /// Updates the status of a user already listed, or adds the user if absent, so this message
        /// also acts as "user added".
        /// </summary>
        private async void TaskUserStatusChanged(TaskUserStatusChangedMessage taskUserStatusChangedMessage)
        {
            MvvmCross.Platform.Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() =>
            {
                if (taskUserStatusChangedMessage.TaskId == _id)
                {
                    var taskUser = TaskUsers.FirstOrDefault(u => u.Id == taskUserStatusChangedMessage.TaskUser.id);
                    if (taskUser != null)
                    {
                        taskUser.Status = taskUserStatusChangedMessage.TaskUser.status;
                    }
                    else
                    {
                        TaskUsers.Add(new TaskUserViewModel(taskUserStatusChangedMessage.TaskUser, GetUserName(taskUserStatusChangedMessage.TaskUser.id), this));
                    }
                }
            });
            await MarkAsRead();
        }

        /// <summary>
        /// Messages for other tasks are ignored; for this task the notification flags are copied
        /// from the message.
        /// </summary>
        private async void NewCommentAdded(NewCommentMessage newCommentMessage)
        {
            if (newCommentMessage.TaskId != _id)
                return;
            // The notification flags are copied as soon as the message arrives, before the
            // main-thread dispatch, so the eComment notification raised inside it sees the new
            // values.
            TaskEventData.notifications_eComment = newCommentMessage.Notifications.eComment;
            TaskEventData.notifications_sComment = newCommentMessage.Notifications.sComment;
            MvvmCross.Platform.Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() =>
            {
                if (newCommentMessage.TaskId == _id)
                {
                    // The incoming comment is added with the same name and recipient rules as in
                    // LoadData, and the list is then copied back into TaskEventData.
                    Comments.Add(new CommentViewModel(newCommentMessage.Comment, GetUserName(newCommentMessage.Comment.userId), this, String.IsNullOrEmpty(newCommentMessage.Comment.recipient) ? "" : GetUserName(newCommentMessage.Comment.recipient)));
                    UpdateTaskComments();
                    this.RaisePropertyChanged(() => eComment);
                    this.RaisePropertyChanged(() => CommentsCount);
                }
            });
            // Only while the comments panel is shown are the new comment and the task marked read;
            // otherwise the copied flags stay set.
            if (ShowComments)
            {
                await MarkAsRead();
                await MarkCommentsAsRead();
            }
        }

        /// <summary>
        /// Copies the comment objects from the bound list back into the record, keeping
        /// TaskEventData.comments in the same order as the view.
        /// </summary>
        private void UpdateTaskComments()
        {
            TaskEventData.comments = Comments.Select(c => c.CommentObj).ToList();
        }

        /// <summary>
        /// Adds the file on the main thread and mirrors the list into TaskEventData.files. Unlike
        /// the task-user handlers, it does not call MarkAsRead.
        /// </summary>
        private async void NewFileAdded(NewFileMessage newFileMessage)
        {

            MvvmCross.Platform.Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() =>
            {
                if (newFileMessage.TaskId == _id)
                {
                    Files.Add(new FileViewModel(newFileMessage.File, GetUserName(newFileMessage.File.author), this));
                    UpdateTaskFiles();
                }
            });



        }

        /// <summary>
        /// Rebuilds TaskEventData.files from the bound list, so the next save of the record
        /// includes the added file.
        /// </summary>
        private void UpdateTaskFiles()
        {
            TaskEventData.files = Files.Select(c => c.FileObj).ToList();
        }

        private async void FileDeleted(FileDeletedMessage message)
        {
            MvvmCross.Platform.Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() =>
            {
                if (message.TaskId == _id)
                {
                    // Files are matched by FileObj.id; an unknown id leaves the list unchanged.
                    FileViewModel fileViewModel = Files.FirstOrDefault(f => f.FileObj.id == message.FileId);
                    if (fileViewModel != null)
                    {
                        Files.Remove(fileViewModel);
                    }
                }
            });
        }

        public async Task MarkChildTasksAsRead()
        {

        }

        /// <summary>
        /// Removes a user from a group task. The list entry goes at once, then an event naming that
        /// user as executor and the current profile as scheduler is posted, and the record is saved
        /// with a fresh activity time.
        /// </summary>
        public async Task DeleteUser(TaskUserViewModel taskUserViewModel)
        {
            TaskUsers.Remove(taskUserViewModel);

            TaskEventData.time_activityTime = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow);
            // The event carries the same activity time that was just written into TaskEventData,
            // so the event and the saved record agree.
            var taskEvent = PostTaskUserEvent.DeleteUserFromGroupTaskPostEvent(new TaskUserEventData
                                                                                   {
                                                                                       executor = taskUserViewModel.Id,
                                                                                       scheduler = GaltetecSingletone.Profile.id,
                                                                                       id = TaskEventData.id,
                                                                                       activityTime = TaskEventData.time_activityTime
                                                                                   });
            // The sync service is resolved again from the container here instead of using
            // _syncService.
            var service = MvvmCross.Platform.Mvx.Resolve<ISyncService>();
            await service.AddEvent(new PostData
            {
                @event = taskEvent,
                token = GaltetecSingletone.Token
            });
            await service.UpdateOrInsertTask(TaskEventData);
        }
    }
}
