/*
 * Wraps one child task's TaskEventData and its executor Contact as a bindable list item. Section,
 * status icon, highlight flag and background color are all derived from the task's status and from
 * notification flags, read according to the role the current profile holds. The eTask and eComment
 * setters write back into the wrapped task data. Assigning TaskEventData re-raises every property
 * so a row can be reused for another task.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Task = System.Threading.Tasks.Task;
using MvvmCross.Platform.UI;
using System;
using System.Threading.Tasks;
using Galtetec.Core.Helpers;
using Galtetec.Core.Models;
using Galtetec.Core.Properties;
using Galtetec.Core.Services;
using TaskStatus = Galtetec.Core.Models.TaskStatus;

namespace Galtetec.Core.ViewModels
{
	public class ChildTaskWrapper : MvxViewModel
    {
        private TaskEventData _taskEventData;
        private TasksViewModel _parent;
        private string _sectionText;
        private readonly ISyncService _syncService;

        public string SectionText
        {
            get { return _sectionText; }
            set
            {
                _sectionText = value;
                RaisePropertyChanged(() => SectionText);
            }
        }

        public string Title
        {
            get
            {
                // Title and Name read straight from the contact given to the constructor, so a
                // null Executor makes either getter throw.
                return Executor.Title;
            }

        }

        public bool Highlighted
        {
            get
            {
                // True when either the task or the comment notification flag is set for the
                // current user.
                return eTask || eComment;
            }
        }

        public MvxColor Color
        {
            get
            {
                // MvxColor takes red, green, blue and alpha. A highlighted row gets an opaque tint
                // with blue lowered to 167, and any other row gets opaque white.
                if (this.eTask || this.eComment)
                {
                    return new MvxColor(255, 255, 167, 255);
                }
                else
                {
                    return new MvxColor(255, 255, 255, 255);
                }
            }
        }

        

        public bool eTask
        {
            get
            {
                // A task whose executor and scheduler are the same user never reports this flag,
                // whatever is stored.
                if (_taskEventData.executor == _taskEventData.scheduler)
                    return false;
                // The stored flag that counts depends on the current user's role. The executor
                // reads notifications_eTask and the scheduler reads notifications_sTask. Example:
                // profile id "7", executor "7", scheduler "3", notifications_eTask true gives
                // true, and notifications_sTask is ignored.
                return _taskEventData.executor == GaltetecSingletone.Profile.id && _taskEventData.notifications_eTask ||
                        _taskEventData.scheduler == GaltetecSingletone.Profile.id && _taskEventData.notifications_sTask;
            }

            set
            {
                // The executor role is checked first. If the current user is neither executor nor
                // scheduler, nothing is stored, but the change notifications below still fire.
                if (_taskEventData.executor == GaltetecSingletone.Profile.id)
                {
                    _taskEventData.notifications_eTask = value;
                }
                else if (_taskEventData.scheduler == GaltetecSingletone.Profile.id)
                {
                    _taskEventData.notifications_sTask = value;
                }
                RaisePropertyChanged(() => eTask);
                // Color and Highlighted depend on this flag, so they are refreshed here as well.
                RaisePropertyChanged(() => Color);
                RaisePropertyChanged(() => Highlighted);

            }
        }

        public bool eComment
        {
            get
            {
                if (_taskEventData.executor == _taskEventData.scheduler)
                    return false;
                // Same rule as eTask, using the comment flags. TaskEventData returns the same
                // field as _taskEventData.
                return TaskEventData.executor == GaltetecSingletone.Profile.id && TaskEventData.notifications_eComment ||
                    TaskEventData.scheduler == GaltetecSingletone.Profile.id && TaskEventData.notifications_sComment;
            }

            set
            {
                // The executor flag wins when both ids match. A user with no role stores nothing.
                if (TaskEventData.executor == GaltetecSingletone.Profile.id)
                {
                    TaskEventData.notifications_eComment = value;
                }
                else if (TaskEventData.scheduler == GaltetecSingletone.Profile.id)
                {
                    TaskEventData.notifications_sComment = value;
                }
                // As with eTask, Color and Highlighted depend on this flag and are refreshed too.
                RaisePropertyChanged(() => eComment);
                RaisePropertyChanged(() => Color);
                RaisePropertyChanged(() => Highlighted);
            }
        }

        private Contact _executor;

        public Contact Executor
        {
            get { return _executor; }
            set {
                _executor = value;
                RaisePropertyChanged(() => Executor);
            }
        }

        public string Name
        {
            get
            {
                return Executor.Name;
            }
            
        }

        public string AvatarUrl
        {
            get
            {
                // A non-blank avatar is a path appended to the API base URL. A blank or whitespace
                // avatar falls back to the bundled placeholder resource.
                if (!String.IsNullOrWhiteSpace(Executor.Avatar))
                    return GaltetecService.ApiUrl + Executor.Avatar;
                return "res:avatar.png";
            }
            set
            {
                // The value is stored on the contact as given, and the getter prefixes it with
                // ApiUrl on the next read.
                Executor.Avatar = value;
                RaisePropertyChanged(() => AvatarUrl);
            }
        }

        public ChildTaskWrapper(TaskEventData taskEventData, Contact executor)
        {
            // The field is set directly, so no change notifications are raised during
            // construction.
            this._taskEventData = taskEventData;
            Executor = executor;
        }

        public SectionType SectionType
        {
            get
            {
                // new maps to New. work and repeat map to Periodic when recurrence is non-blank,
                // and to InWork otherwise. compl, dis_app and un_compl map to Completed. Any other
                // status falls to InWork. Example: status repeat with a blank recurrence lands in
                // InWork, not Periodic.
                switch (_taskEventData.status)
                {
                    
                    case TaskStatus.@new:
                        return SectionType.New;
                    case TaskStatus.work:
                    case TaskStatus.repeat:
                        if (String.IsNullOrWhiteSpace(_taskEventData.recurrence))
                            return SectionType.InWork;
                        return SectionType.Periodic;
                    case TaskStatus.compl:
                    case TaskStatus.dis_app:
                    case TaskStatus.un_compl:
                        return SectionType.Completed;
                    default:
                        return SectionType.InWork;
                }
            }
        }

        public string TaskStatusImage
        {
            get
            {
                // This follows the same status groups as SectionType, except that compl gets its
                // own icon, separate from dis_app and un_compl.
                switch (_taskEventData.status)
                {
                    case TaskStatus.@new:
                        return "res:Task_inbox";
                    case TaskStatus.work:
                    case TaskStatus.repeat:
                        return "res:task_ok";
                    case TaskStatus.compl:
                        return "res:contact_task_completed";
                    case TaskStatus.dis_app:
                    case TaskStatus.un_compl:
                        return "res:cross";
                    default:
                        return "res:task_ok";
                }
            }
        }

        public IMvxCommand EditCommand
        {
            get
            {
                // A new command object is built on every read of the property.
                return new MvxCommand(() =>
                {
                    _parent.DoEditCommand(TaskEventData);
                });
            }
        }

        public TaskEventData TaskEventData
        {
            get { return _taskEventData; }
            set
            {
                _taskEventData = value;
                // Every derived property depends on the task data, so all of them are re-raised at
                // once.
                RaiseAllPropertiesChanged();
            }
        }
    }
}
