/*
 * Declares an archivable TaskViewModel variant that only forwards the sync service to its base.
 */
using Galtetec.Core.Services;

namespace Galtetec.Core.ViewModels
{
	public class CompleteTaskViewModel : TaskViewModel, IArchivableViewModel
    {
        public CompleteTaskViewModel(ISyncService syncService) : base(syncService)
        {

        }
    }
}
