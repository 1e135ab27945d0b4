/*
 * Builds a new task for a user. The constructor fills TaskEventData with defaults, and Init can
 * assign a different executor. The OK command then closes the screen, posts a creation event and
 * stores the task through the sync service.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using Galtetec.Core.Helpers;
using Galtetec.Core.Models;
using Galtetec.Core.Services;

namespace Galtetec.Core.ViewModels
{
	public class AddUserTaskViewModel : BaseTaskViewModel, ISavableTask
    {
		private readonly ISyncService _syncService;
		private MvxCommand _okCommand;

        public async void Init(string userId)
        {
            if (!string.IsNullOrEmpty(userId))
            {
                TaskEventData.executor = userId;
            }

            await UpdateAuthor("");
            RaisePropertyChanged(() => IsGroupTask);
        }

        public AddUserTaskViewModel(ISyncService syncService)
        {
            _syncService = syncService;

            TaskEventData.id = Guid.NewGuid().ToString().Replace("-", "");
            // Requires a restored GaltetecSingletone.Profile; both scheduler and executor start as
            // the current user.
            TaskEventData.scheduler = GaltetecSingletone.Profile.id;
            TaskEventData.executor = GaltetecSingletone.Profile.id;
            // The start time is the current UTC time passed through GaltetecUtils.RoundUp with a
            // five-minute step. The end is one hour later, and both are stored as Unix timestamps.
            var beginTime = GaltetecUtils.RoundUp(DateTime.Now.ToUniversalTime(), TimeSpan.FromMinutes(5));
            TaskEventData.time_begin = beginTime.ConvertToUnixTimestamp();
            TaskEventData.time_end = beginTime.AddHours(1).ConvertToUnixTimestamp();
            RepeatTask = RepeatTaskValues[0];
        }

        public override IMvxCommand OkCommand
        {
            get
            {
				_okCommand = _okCommand ?? new MvxCommand(DoOkCommand);
                return _okCommand;
            }
        }

        private async void DoOkCommand()
        {
            Close(this);

            Trim();

            // A task given to someone else starts as new; a task the user gives themself starts as
            // work.
            if (TaskEventData.executor != GaltetecSingletone.Profile.id)
            {
                TaskEventData.status = Models.TaskStatus.@new;
            }
            else
            {
                TaskEventData.status = Models.TaskStatus.work;
            }

            var taskEvent = PostTaskEvent.CreateNewTaskPostTaskEvent(TaskEventData);
            
			// The creation event is awaited before UpdateOrInsertTask runs.
			await _syncService.AddEvent(new PostData {@event = taskEvent, token = GaltetecSingletone.Token});

            await _syncService.UpdateOrInsertTask(TaskEventData, false);
        }
    }
}
