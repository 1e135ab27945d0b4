/*
 * Wraps one TaskUser record, together with the user's display name, as a list item for an executor
 * of a group task. Id and Status write straight through to the wrapped TaskUser. A Status change
 * also notifies ImageResource so the icon refreshes. Delete actions go back to the parent
 * IGroupTask's DeleteUser. DeleteCommand first refuses when the parent's task data holds one user
 * or fewer, then asks for confirmation. ReplyCommand opens a text dialog and sends the entered
 * text through the parent as a comment addressed to this user's id.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Galtetec.Core.Helpers;
using Galtetec.Core.Models;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels.Tasks;
using Galtetec.Core.Properties;
using TaskStatus = Galtetec.Core.Models.TaskStatus;

namespace Galtetec.Core.ViewModels
{
    public class TaskUserViewModel : MvxViewModel
    {
        private readonly TaskUser _taskUser;
        private string _title;
        private string _taskName = "";
        public string TaskName {get { return _taskName; }}
        private IGroupTask _parentTask;
        private string _userName;
        private bool _isBusy;

        public TaskUserViewModel(TaskUser taskUser, String userName, IGroupTask parent)
        {
            _taskUser = taskUser;
            _parentTask = parent;
            _userName = userName;
        }

        public override string ToString()
        {
            return _userName;
        }

        /// <summary>
        /// Title and Author both read _userName. Setting Title therefore also changes Author and
        /// ToString, but only Title raises a change notification.
        /// </summary>
        public string Title
        {
            get { return _userName; }
            set
            {
                _userName = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string Id
        {
            get { return _taskUser.id; }
            set
            {
                _taskUser.id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        public TaskStatus Status
        {
            get { return _taskUser.status; }
            set
            {
                _taskUser.status = value;
                RaisePropertyChanged(() => Status);
                RaisePropertyChanged(() => ImageResource);
            }
        }

        /// <summary>
        /// activityTime is a Unix timestamp. It is converted to a DateTime and then to the device's
        /// local time zone.
        /// </summary>
        public DateTime ActivityTime
        {
            get { return _taskUser.activityTime.UnixTimeStampToDateTime().ToLocalTime(); }
        }

        public TaskUser TaskUser
        {
            get { return _taskUser; }
        }

        public string Author
        {
            get { return _userName; }
        }

        /// <summary>
        /// Maps the status to an icon. new shows the new icon, work and repeat share the ok icon,
        /// and compl shows completed. Every other status falls back to the uncompleted icon.
        /// </summary>
        public string ImageResource
        {
            get
            {
                long fineDate = DateTime.UtcNow.ConvertToUnixTimestamp();

                if (_taskUser.status == TaskStatus.@new)
                {
                    return "res:task_new_icon";
                }
                else if (_taskUser.status == TaskStatus.work || _taskUser.status == TaskStatus.repeat)
                {
                    return "res:task_ok";
                }
                else if (_taskUser.status == TaskStatus.compl)
                {
                    return "res:contact_task_completed";
                }
                else
                {
                    return "res:contact_task_uncompleted";
                }
            }
        }

        public bool IsDeleteButtonVisible
        {
            get { return true; }
        }

        /// <summary>
        /// A new command is built on each read. With two users in the parent's task data, the
        /// yes/no dialog appears and "yes" calls DeleteUser. With one user, an alert is shown and
        /// no one is removed.
        /// </summary>
        public IMvxCommand DeleteCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    var dialogService = Mvx.Resolve<IAlertDialogService>();
                    if (_parentTask.TaskEventData.users.Count <= 1)
                    {
                        dialogService.ShowAlert("Galtetec",Strings.UnableRemoveUserFromExecutors);
                        return;
                    }
                    dialogService.ShowYesNoDialog("Galtetec", string.Format(Strings.RemoveUserAreYouSure, _userName),
                        () => { _parentTask.DeleteUser(this); });
                });
            }
        }

        public IMvxCommand OpenCommand
        {
            get
            {
                return new MvxCommand(() => DoOpenCommand());
            }
        }

        public async Task<String> DoOpenCommand()
        {
            return "";
        }

        public CancellationTokenSource CancellationTokenSource { get; set; }

        /// <summary>
        /// Removes the user directly, without the count check or confirmation that DeleteCommand
        /// applies.
        /// </summary>
        public void Delete()
        {
            _parentTask.DeleteUser(this);
        }

        /// <summary>
        /// Replying is hidden when the parent is an AddUserTaskViewModel or an AddTaskViewModel.
        /// </summary>
        public bool IsReplyButtonVisible
        {
            get { return !(_parentTask is AddUserTaskViewModel) && !(_parentTask is AddTaskViewModel); }
        }

        public IMvxCommand ReplyCommand
        {
            get
            {
                return new MvxCommand(() => DoReplyCommand());
            }
        }

        /// <summary>
        /// The dialog callback casts the parent to TaskViewModel and passes TaskUser.id, so the
        /// comment is sent to this user.
        /// </summary>
        public async Task DoReplyCommand()
        {
            Mvx.Resolve<IAlertDialogService>().ShowEditTextDialog(string.Format(Strings.CommentToUser, _userName), text =>
            {
                (_parentTask as TaskViewModel).SendComment(text, TaskUser.id);
            });
            ;
        }
    }
}
