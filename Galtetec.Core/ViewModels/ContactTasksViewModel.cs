/*
 * Drives the task list shown for one contact or group: it labels section headers, opens the screen
 * that fits a tapped task, and starts task creation for that contact. MyTasks, SelectedItem,
 * UserId, IsGroup, UserName and the navigation call ShowViewModel are inherited rather than
 * declared here. The parameterless edit handler checks archive rows first, then group tasks, then
 * status; the overload taking a task checks status only.
 */
using System;
using System.Linq;
using System.Windows.Input;
using MvvmCross.Plugins.Messenger;
using Newtonsoft.Json;
using Galtetec.Core.Models;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels.Tasks;
using TaskStatus = Galtetec.Core.Models.TaskStatus;

namespace Galtetec.Core.ViewModels
{
    public class ContactTasksViewModel : TasksViewModel
    {
        private MvvmCross.Core.ViewModels.MvxCommand _addUserTaskCommand;
        private MvxSubscriptionToken _contactDeletedMvxSubscriptionToken;
        private MvxSubscriptionToken _loadingSubscriptionToken;
        private bool _needClose;

        public ContactTasksViewModel(ISyncService syncService, IMvxMessenger messenger)
            : base(syncService, messenger)
        {
        }

        /// <summary>
        /// Only the first item of each section type gets its SectionText set. A section type with
        /// no items is skipped.
        /// </summary>
        public override void FindSections()
        {
            var newTask = MyTasks.FirstOrDefault(p => p.SectionType == SectionType.New);
            if (newTask != null)
                newTask.SectionText = Properties.Strings.Outgoing;

            var inWorkTask = MyTasks.FirstOrDefault(p => p.SectionType == SectionType.InWork);
            if (inWorkTask != null)
                inWorkTask.SectionText = Properties.Strings.Active;

            var periodicTask = MyTasks.FirstOrDefault(p => p.SectionType == SectionType.Periodic);
            if (periodicTask != null)
                periodicTask.SectionText = Properties.Strings.Periodic;

            var completedTask = MyTasks.FirstOrDefault(p => p.SectionType == SectionType.Completed);
            if (completedTask != null)
                completedTask.SectionText = Properties.Strings.Completed;
        }

        /// <summary>
        /// Archive toggle rows are tested before TaskEventData is read. A non-empty friend_group_id
        /// opens GroupTaskViewModel whatever the status. Both new and work open UserTaskViewModel,
        /// compl and un_compl open CompleteUserTaskViewModel, and dis_app opens
        /// RejectTaskViewModel. A null selection or any other status opens nothing.
        /// </summary>
        public override async void DoEditCommand()
        {
            if (SelectedItem != null)
            {
                if (SelectedItem.IsLoadArchiveButton)
                    await ShowArchive();
                else if (SelectedItem.IsHideArchiveButton)
                    await HideArchive();
                else if (!string.IsNullOrEmpty(SelectedItem.TaskEventData.friend_group_id))
                    ShowViewModel<GroupTaskViewModel>(new {taskId = SelectedItem.TaskEventData.id});
                else if (SelectedItem.TaskEventData.status == TaskStatus.@new)
                    ShowViewModel<UserTaskViewModel>(new {taskId = SelectedItem.TaskEventData.id});
                else if (SelectedItem.TaskEventData.status == TaskStatus.work)
                    ShowViewModel<UserTaskViewModel>(new {taskId = SelectedItem.TaskEventData.id});
                else if (SelectedItem.TaskEventData.status == TaskStatus.compl ||
                         SelectedItem.TaskEventData.status == TaskStatus.un_compl)
                    ShowViewModel<CompleteUserTaskViewModel>(new {taskId = SelectedItem.TaskEventData.id});
                else if (SelectedItem.TaskEventData.status == TaskStatus.dis_app)
                    ShowViewModel<RejectTaskViewModel>(new {taskId = SelectedItem.TaskEventData.id});
            }
        }

        /// <summary>
        /// Routes by status alone, with no archive or group check, so a task carrying
        /// friend_group_id still opens the user-task screens here. A null task is ignored.
        /// </summary>
        public override void DoEditCommand(TaskEventData task)
        {
            if (task != null)
            {
                if (task.status == TaskStatus.@new)
                    ShowViewModel<UserTaskViewModel>(new {taskId = task.id});
                else if (task.status == TaskStatus.work)
                    ShowViewModel<UserTaskViewModel>(new {taskId = task.id});
                else if (task.status == TaskStatus.compl || task.status == TaskStatus.un_compl)
                    ShowViewModel<CompleteUserTaskViewModel>(new {taskId = task.id});
                else if (task.status == TaskStatus.dis_app)
                    ShowViewModel<RejectTaskViewModel>(new {taskId = task.id});
            }
        }

        public ICommand AddUserTaskCommand
        {
            get
            {
                // Created on the first get, then the same instance is returned each time after.
                _addUserTaskCommand = _addUserTaskCommand ?? new MvvmCross.Core.ViewModels.MvxCommand(DoAddUserTaskCommand);
                return _addUserTaskCommand;
            }
        }

        private void DoAddUserTaskCommand()
        {
            // Passes the current contact's id, group flag and name as navigation parameters.
            ShowViewModel<AddTaskViewModel>(new {userId = UserId, isGroupTask = IsGroup, name = UserName});
        }
    }
}
