/*
 * Wraps one feed event for display, turning its concrete subtype into a title, an author line, a
 * color, an openable flag and a navigation target. Color, CanOpen and the navigation switch all
 * read the raw event type, while Detail goes through the EventType property. EventType reports
 * file events whose type is "geo" as geolocation events. When a task lookup during navigation
 * finds nothing, the item marks itself missing. From then on it shows the dark color and refuses
 * to open, so later taps do nothing.
 */
namespace Galtetec.Core.ViewModels.Feed
{
    #region Using Directives

    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using MvvmCross.Core.ViewModels;
    using MvvmCross.Platform;
    using MvvmCross.Platform.UI;
    using Galtetec.Core.Models;
    using Galtetec.Core.Services;
    using Galtetec.Core.Helpers;
    using Galtetec.Core.Properties;
    #endregion

    public class EventViewModel : MvxViewModel
    {
        #region Fields
        /// <summary>
        /// Every property reads from this event; the instance never swaps it for another.
        /// </summary>
        private readonly Event _event;

        /// <summary>
        /// Assigned from outside by FeedViewModel.FindSections, and only for the first event of
        /// each calendar day; every other item keeps null.
        /// </summary>
        private string _sectionText;

        /// <summary>
        /// Set only when navigation cannot find the event's task. It forces the (51, 46, 38) color
        /// and makes CanOpen false, and nothing clears it again.
        /// </summary>
        private bool _missing;

        private MvxCommand _navigateToEventCommand;

        private MvxCommand _selectItemCommand;

        /// <summary>
        /// Display name already resolved by the caller: "Me" for the current user, the contact's
        /// name, or an empty string when the author is unknown.
        /// </summary>
        private string _author;

        /// <summary>
        /// Used only to look up the task behind a task, comment or file event when the item is
        /// opened.
        /// </summary>
        private ISyncService _syncService;


        #endregion

        public EventViewModel(Event ev, string authorName, ISyncService syncService)
        {
            _event = ev;
            _author = authorName;
            _syncService = syncService;
        }

        /// <summary>
        /// Picks the text field that each subtype carries. Contact, task and comment events use
        /// eventData.title, both file events use eventData.name, and any other subtype gives an
        /// empty string.
        /// </summary>
        public string Title
        {
            get
            {
                if (_event is ContactEvent)
                {
                    return ((ContactEvent) _event).eventData.title;
                }

                if (_event is TaskEvent)
                {
                    return ((TaskEvent) _event).eventData.title;
                }

                if (_event is CommentEvent)
                {
                    return ((CommentEvent) _event).eventData.title;
                }

                if (_event is AddFileEvent)
                {
                    return ((AddFileEvent) _event).eventData.name;
                }

                if (_event is DeleteFileEvent)
                {
                    return ((DeleteFileEvent) _event).eventData.name;
                }

                return "";
            }
        }

        public string Author
        {
            get { return _author; }
        }

        public string Detail
        {
            get
            {
                // The converter receives the possibly reclassified EventType and gets Title as its
                // parameter, so the wording can include the item's title.
                var converter = new Converters.EventTypeToStringValueConverter();
                var eventType = converter.Convert(EventType, typeof (string), Title, System.Globalization.CultureInfo.CurrentCulture);

        	    // Produces short date, author and event wording separated by spaces, with the date
        	    // in the current culture's "d" format; with an empty author the line has two
        	    // spaces in a row.
        	    return CreateDate.ToString("d") + " " + Author + " " + eventType;
            }
        }

        public MvxColor Color
        {
            get
            {
                // A missing task overrides the per-type color for every event type.
                if (_missing)
                {
                    return new MvxColor(51, 46, 38);
                }

                // Switches on the raw type, so a "geo" file event gets the same color as any other
                // file event.
                switch (_event.eventType)
                {
                    case EventType.createNewTaskEvent:
                    case EventType.acceptTaskEvent:
                    case EventType.modifyTaskEvent:
                    case EventType.rejectTaskEvent:
                    case EventType.createNewCommentEvent:
                    case EventType.task_changed_description_time:
                    case EventType.task_changed_description:
                    case EventType.task_changed_time:
                    case EventType.deleteFileEvent:
                    case EventType.addNewFileEvent:
                        return new MvxColor(136, 194, 51); //#88c233
                    case EventType.deleteTaskEvent:
                        return new MvxColor(51, 46, 38); //#332e26 серый
                    case EventType.completeTaskEvent:
                    case EventType.incompleteTaskEvent:
                        return new MvxColor(136, 194, 51); //#88c233
                    case EventType.repeatTaskEvent:
                        return new MvxColor(136, 194, 51); //#88c233
                    case EventType.resendTaskEvent:
                        return new MvxColor(136, 194, 51); //#88c233
                    case EventType.addContactEvent:
                    case EventType.directAddContactEvent:
                    case EventType.removeUserFromFriendsEvent:
                    case EventType.approveIncomingUserEvent:
                        return new MvxColor(51, 46, 38); //#332e26 серый
                    case EventType.editProfileEvent:
                    case EventType.editContactName:
                    case EventType.createNewMessageEvent:
                    case EventType.deleteMessageEvent:
                    case EventType.transformMessageEvent:
                        return new MvxColor(51, 46, 38); //#332e26 серый
                    default:
                        return new MvxColor(51, 46, 38); //#332e26 серый
                }
            }
        }

        /// <summary>
        /// Follows the same grouping as Color: the types shown in (136, 194, 51) open, the ones in
        /// (51, 46, 38) do not. The exception is the default branch, which keeps the dark color but
        /// still returns true.
        /// </summary>
        public bool CanOpen
        {
            get 
            {
                if (_missing)
                {
                    return false;
                }

                switch (_event.eventType)
                {
                    case EventType.createNewTaskEvent:
                    case EventType.acceptTaskEvent:
                    case EventType.modifyTaskEvent:
                    case EventType.rejectTaskEvent:
                    case EventType.createNewCommentEvent:
                    case EventType.task_changed_description_time:
                    case EventType.task_changed_description:
                    case EventType.task_changed_time:
                    case EventType.deleteFileEvent:
                    case EventType.addNewFileEvent:
                        return true;
                    case EventType.deleteTaskEvent:
                        return false;
                    case EventType.completeTaskEvent:
                    case EventType.incompleteTaskEvent:
                        return true;
                    case EventType.repeatTaskEvent:
                        return true;
                    case EventType.resendTaskEvent:
                        return true;
                    case EventType.addContactEvent:
                    case EventType.directAddContactEvent:
                    case EventType.removeUserFromFriendsEvent:
                    case EventType.approveIncomingUserEvent:
                        return false;
                    case EventType.editProfileEvent:
                    case EventType.editContactName:
                    case EventType.createNewMessageEvent:
                    case EventType.deleteMessageEvent:
                    case EventType.transformMessageEvent:
                        return false;
                    default:
                        return true;
                }
            }
        }

        public DateTime CreateDate
        {
            // Converts the event's Unix timestamp through the shared helper. Sorting into days and
            // the date shown in Detail and SectionText both come from this value.
            get { return GaltetecUtils.UnixTimeStampToDateTime(_event.eventCreated); }
        }

        public int EventId
        {
            get { return _event.eventId; }
        }

        public EventType EventType
        {
            get {
                // A file event whose data type equals "geo", ignoring case, is reported as a
                // geolocation event. For example, an addNewFileEvent with type "GEO" becomes
                // addGeolocationEvent; a null or other type keeps the stored type.
                if (_event.eventType == EventType.deleteFileEvent)
                {
                    var e = (DeleteFileEvent)_event;
                    if (e != null && e.eventData.type != null && e.eventData.type.Equals("geo", StringComparison.OrdinalIgnoreCase))
                    {
                        return EventType.deleteGeolocationEvent;
                    }
                }

                if (_event.eventType == EventType.addNewFileEvent)
                {
                    var e = (AddFileEvent)_event;
                    if (e != null && e.eventData.type != null && e.eventData.type.Equals("geo", StringComparison.OrdinalIgnoreCase))
                    {
                        return EventType.addGeolocationEvent;
                    }
                }

                return _event.eventType; 
            }
        }

        public string SectionText
        {
            get { return _sectionText; }
            // The setter raises no change notification, so a binding only sees the value that was
            // set before it read the property.
            set
            {
                _sectionText = value;
            }
        }

        #region Commands
        public ICommand NavigateToEventCommand
        {
            get
            {
                // Builds the command on first access and hands back the same instance on every
                // later read.
                _navigateToEventCommand = _navigateToEventCommand ?? new MvxCommand(DoNavigateToEventCommand);
                return _navigateToEventCommand;
            }
        }

        /// <summary>
        /// Opens the task behind a task, comment or file event, choosing the screen from who
        /// executes the task, its status and whether it belongs to a friend group. Nothing awaits
        /// this method, and it reports failure only through the missing flag and an alert.
        /// </summary>
        private async void DoNavigateToEventCommand()
        {
            // Stops here for types that never open and for items already marked missing.
            if (!CanOpen)
            {
                return;
            }
            try
            {
                // Switches on the stored type, not the EventType property, so geolocation file
                // events follow the file-event path.
                switch (_event.eventType)
                {
                    // event type tasks
                    case EventType.createNewTaskEvent:
                    case EventType.acceptTaskEvent:
                    case EventType.modifyTaskEvent:
                    case EventType.rejectTaskEvent:
                    case EventType.completeTaskEvent:
                    case EventType.incompleteTaskEvent:
                    case EventType.deleteTaskEvent:
                    case EventType.repeatTaskEvent:
                    case EventType.resendTaskEvent:

                    // event type comments
                    case EventType.createNewCommentEvent:

                    // files event for task
                    case EventType.task_changed_description_time:
                    case EventType.task_changed_description:
                    case EventType.task_changed_time:
                    case EventType.deleteFileEvent:
                    case EventType.addNewFileEvent:
                        TaskEventData taskdata;

                        // Each subtype keeps its task reference in a different field: comments use
                        // taskId, both file events use task_id, and task events use the event
                        // data's own id.
                        if (_event is CommentEvent)
                        {
                            var ce = (CommentEvent)_event;
                            taskdata = await _syncService.GetTaskById(ce.eventData.taskId);
                        }
                        else if (_event is AddFileEvent)
                        {
                            var fe = (AddFileEvent)_event;
                            taskdata = await _syncService.GetTaskById(fe.eventData.task_id);
                        }
                        else if (_event is DeleteFileEvent)
                        {
                            var fe = (DeleteFileEvent)_event;
                            taskdata = await _syncService.GetTaskById(fe.eventData.task_id);
                        }
                        else 
                        {
                            var te = _event as TaskEvent;
                            // Any other subtype under a task type has no task to look up, so the
                            // command ends without showing anything.
                            if (te == null)
                            {
                                return;
                            }
                            taskdata = await _syncService.GetTaskById(te.eventData.id); 
                        }

                        // A task the sync service cannot return flags this item as missing. Color
                        // is raised again so the row redraws in the dark color, and an alert is
                        // shown if an alert service is registered.
                        if (taskdata == null)
                        {
                            _missing = true;
                            RaisePropertyChanged(() => Color);
                            var alertService = Mvx.Resolve<IAlertDialogService>();
                            if (alertService != null)
                            {
                                alertService.ShowAlert(Strings.UnableToOpenTaskTitle, Strings.UnableToOpenTaskMessage);
                            }
                            return;
                        }

                        // Tasks executed by the current profile go to the executor screens. Among
                        // these, a scheduler equal to the executor, meaning a self-assigned task,
                        // selects the "My" variants for work and completed tasks.
                        if (taskdata.executor == GaltetecSingletone.Profile.id)
                        {
                            // A status other than new, work, compl, un_compl or dis_app opens
                            // nothing.
                            if (taskdata.status == Models.TaskStatus.@new)
                            {
                                // The anonymous object's taskId is passed as the navigation
                                // parameter to the target view model; every branch passes only
                                // this value.
                                ShowViewModel<NewTaskViewModel>(new
                                {
                                    taskId = taskdata.id
                                });
                            }
                            else if (taskdata.status == Models.TaskStatus.work)
                            {
                                if (taskdata.scheduler == taskdata.executor)
                                {
                                    ShowViewModel<MyWorkTaskViewModel>(new
                                    {
                                        taskId = taskdata.id
                                    });
                                }
                                else
                                {
                                    ShowViewModel<WorkTaskViewModel>(new
                                    {
                                        taskId = taskdata.id
                                    });
                                }
                            }

                            else if (taskdata.status == Models.TaskStatus.compl || taskdata.status == Models.TaskStatus.un_compl)
                            {
                                if (taskdata.scheduler == taskdata.executor)
                                {
                                    ShowViewModel<CompleteMyTaskViewModel>(new
                                    {
                                        taskId = taskdata.id
                                    });
                                }
                                else
                                {
                                    ShowViewModel<CompleteTaskViewModel>(new
                                    {
                                        taskId = taskdata.id
                                    });
                                }
                            }

                            else if (taskdata.status == Models.TaskStatus.dis_app)
                            {
                                ShowViewModel<RejectTaskViewModel>(new
                                {
                                    taskId = taskdata.id
                                });
                            }
                        }
                        else
                        {
                            // For tasks executed by someone else, a non-empty friend group id
                            // opens the group screen whatever the status. Only tasks without a
                            // group fall through to the status checks.
                            if (!string.IsNullOrEmpty(taskdata.friend_group_id))
                            {
                                ShowViewModel<Galtetec.Core.ViewModels.Tasks.GroupTaskViewModel>(new
                                {
                                    taskId = taskdata.id
                                });
                            }
                            else if (taskdata.status == Models.TaskStatus.@new)
                            {
                                // Other users' tasks use the same screen for new and work.
                                ShowViewModel<UserTaskViewModel>(new
                                {
                                    taskId = taskdata.id
                                });
                            }
                            else if (taskdata.status == Models.TaskStatus.work)
                            {
                                ShowViewModel<UserTaskViewModel>(new
                                {
                                    taskId = taskdata.id
                                });
                            }
                            else if (taskdata.status == Models.TaskStatus.compl || taskdata.status == Models.TaskStatus.un_compl)
                            {
                                ShowViewModel<CompleteUserTaskViewModel>(new
                                {
                                    taskId = taskdata.id
                                });
                            }
                            else if (taskdata.status == Models.TaskStatus.dis_app)
                            {
                                ShowViewModel<RejectTaskViewModel>(new
                                {
                                    taskId = taskdata.id
                                });
                            }
                        }

                        
                        // Unlike the executor branch, no comment covers other statuses here: a
                        // task with any status not tested below opens nothing.
                        break;

                    // event type contacts
                    case EventType.addContactEvent:
                    case EventType.directAddContactEvent:
                    case EventType.editProfileEvent:
                    case EventType.removeUserFromFriendsEvent:
                    case EventType.approveIncomingUserEvent:
                    case EventType.editContactName:

                    // events types message
                    case EventType.createNewMessageEvent:
                    case EventType.deleteMessageEvent:
                    case EventType.transformMessageEvent:

                    // Contact, profile, message and notification events are listed so they end the
                    // switch without navigating; types not listed at all do the same.
                    case EventType.removeNotificationEvent:
                        break;
                }
            }
            catch (Exception) { }
        }

        #endregion Commands
    }
}
