/*
 * A TaskViewModel marked ISavableTask. It passes the sync service to its base and keeps its own
 * reference in a private field.
 */
using Galtetec.Core.Services;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Galtetec.Core.ViewModels
{
    public class UserTaskViewModel : TaskViewModel, ISavableTask
    {
		private readonly ISyncService _syncService;

		public UserTaskViewModel(ISyncService syncService) : base(syncService)
        {
			_syncService = syncService;
		}
	}
}
