/*
 * An archivable TaskViewModel variant whose OK command dismisses the view. It then queues an
 * edit-task event carrying the current TaskEventData and saves that task through the sync service.
 */
using System;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Galtetec.Core.Helpers;
using Galtetec.Core.Models;
using Galtetec.Core.Services;
using TaskStatus = Galtetec.Core.Models.TaskStatus;

namespace Galtetec.Core.ViewModels
{
	public class CompleteUserTaskViewModel : TaskViewModel, IArchivableViewModel
    {
        private readonly ISyncService _syncService;

        public CompleteUserTaskViewModel(ISyncService syncService)
            :base(syncService)
        {
            _syncService = syncService;
        }

        
        private MvxCommand _okCommand;
        public ICommand OkCommand
        {
            get
            {

                // The command is created on first read, and the same instance is returned
                // afterwards.
                _okCommand = _okCommand ?? new MvxCommand(DoOkCommand);
                return _okCommand;
            }
        }

        private async void DoOkCommand()
        {
            // Closing first dismisses the view without waiting for the event to be queued and the
            // task to be stored, which happen in that order afterwards.
            Close(this);

            var ev = PostTaskEvent.CreateEditTaskPostTaskEvent(TaskEventData);
            await _syncService.AddEvent(new PostData() { @event = ev, token = GaltetecSingletone.Token });
            await _syncService.UpdateOrInsertTask(TaskEventData, false);
        }
    }
}
