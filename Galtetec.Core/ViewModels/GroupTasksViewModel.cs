/*
 * Adds group-specific behaviour on top of TasksViewModel and works on its MyTasks, SelectedItem
 * and UserId. FindSections picks the first task of each section type in MyTasks and sets its
 * heading text. The two DoEditCommand overloads turn a task's status into navigation to a matching
 * screen, passing only the task id. The SelectedItem overload first handles the archive show and
 * hide rows. AddUserTaskCommand opens the add-task screen for the current UserId.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TaskStatus = Galtetec.Core.Models.TaskStatus;
using Galtetec.Core.Models;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using Galtetec.Core.Properties;
using Galtetec.Core.Services;

namespace Galtetec.Core.ViewModels
{
    public class GroupTasksViewModel : TasksViewModel
    {

        private MvxCommand _addUserTaskCommand;
        MvxSubscriptionToken _contactDeletedMvxSubscriptionToken, _loadingSubscriptionToken;
        bool _needClose;

        /// <summary>
        /// Both services go straight to the base class; this type does no setup of its own, so all
        /// shared state comes from TasksViewModel.
        /// </summary>
        public GroupTasksViewModel(ISyncService syncService, IMvxMessenger messenger) : base(syncService, messenger)
        {
            
        }

        /// <summary>
        /// Only the first task of each section type gets the heading; a section with no tasks is
        /// skipped.
        /// </summary>
        public override void FindSections()
        {
            // FirstOrDefault follows MyTasks order, so if tasks at positions 3 and 5 are both New,
            // only position 3 gets the Outgoing heading. SectionText is only set here and is never
            // cleared on other tasks.
            var newTask = MyTasks.FirstOrDefault(p => p.SectionType == SectionType.New);
            if (newTask != null)
            {
                newTask.SectionText = Strings.Outgoing;
            }

            var inWorkTask = MyTasks.FirstOrDefault(p => p.SectionType == SectionType.InWork);
            if (inWorkTask != null)
            {
                inWorkTask.SectionText = Strings.Active;
            }

            // Periodic tasks are looked up by SectionType like the others, so which section a task
            // falls in depends only on SectionType, not on its status.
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

        /// <summary>
        /// Archive toggle rows are handled first, so only other rows reach the status dispatch.
        /// Statuses not listed open nothing.
        /// </summary>
        public override async void DoEditCommand()
        {
            // Being async void, this method cannot be awaited by callers, so ShowArchive or
            // HideArchive may still be running after the command returns.
            if (SelectedItem != null)
            {
                // The archive button rows are tested before TaskEventData is read, so the status
                // checks only run for ordinary task rows.
                if(SelectedItem.IsLoadArchiveButton)
                {
                    await ShowArchive();
                }
                else
                    if (SelectedItem.IsHideArchiveButton)
                    {
                         await HideArchive();
                    }
                else if (SelectedItem.TaskEventData.status == TaskStatus.@new)
                {
                    // New and in-work tasks open the same screen; the anonymous object passes only
                    // taskId.
                    ShowViewModel<UserTaskViewModel>(new { taskId = SelectedItem.TaskEventData.id });
                }
                else if (SelectedItem.TaskEventData.status == TaskStatus.work)
                {
                    ShowViewModel<UserTaskViewModel>(new { taskId = SelectedItem.TaskEventData.id });
                }
                else if (SelectedItem.TaskEventData.status == TaskStatus.compl || SelectedItem.TaskEventData.status == TaskStatus.un_compl)
                {
                    // Completed and not-completed statuses share the completion screen.
                    ShowViewModel<CompleteUserTaskViewModel>(new { taskId = SelectedItem.TaskEventData.id });
                }
                else if (SelectedItem.TaskEventData.status == TaskStatus.dis_app)
                {
                    // Only the dis_app status leads to the reject screen.
                    ShowViewModel<RejectTaskViewModel>(new { taskId = SelectedItem.TaskEventData.id });
                }
            }
        }

        /// <summary>
        /// Same status-to-screen mapping as the SelectedItem overload; change both together. A null
        /// task is ignored.
        /// </summary>
        public override void DoEditCommand(TaskEventData task)
        {
            if (task != null)
            {
                if (task.status == TaskStatus.@new)
                {
                    ShowViewModel<UserTaskViewModel>(new { taskId = task.id });
                }
                else if (task.status == TaskStatus.work)
                {
                    ShowViewModel<UserTaskViewModel>(new { taskId = task.id });
                }
                else if (task.status == TaskStatus.compl || task.status == TaskStatus.un_compl)
                {
                    ShowViewModel<CompleteUserTaskViewModel>(new { taskId = task.id });
                }
                else if (task.status == TaskStatus.dis_app)
                {
                    ShowViewModel<RejectTaskViewModel>(new { taskId = task.id });
                }
            }
        }

        public ICommand AddUserTaskCommand
        {
            get
            {
                // Created once on first read and reused after that.
                _addUserTaskCommand = _addUserTaskCommand ?? new MvxCommand(DoAddUserTaskCommand);
                return _addUserTaskCommand;
            }
        }

        /// <summary>
        /// Runs through the cached AddUserTaskCommand; UserId is read at call time, not when the
        /// command was built.
        /// </summary>
        private void DoAddUserTaskCommand()
        {
            // The new task is created for this view's UserId.
            ShowViewModel<AddUserTaskViewModel>(new { userId = UserId });
        }
    }
}
