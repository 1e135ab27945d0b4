/*
 * A task view model marked with ISavableTask that keeps its own reference to the sync service
 * besides handing it to the base class.
 */
using MvvmCross.Plugins.Messenger;
using Galtetec.Core.Services;

namespace Galtetec.Core.ViewModels
{
    public class MyWorkTaskViewModel : TaskViewModel, ISavableTask
    {
        private readonly ISyncService _syncService;

        public MyWorkTaskViewModel(ISyncService syncService) : base(syncService)
        {
            _syncService = syncService;
        }
    }
}
