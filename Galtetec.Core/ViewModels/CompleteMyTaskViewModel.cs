/*
 * Declares an archivable TaskViewModel variant that adds nothing beyond passing the sync service
 * to its base.
 */
using Galtetec.Core.Helpers;
using Galtetec.Core.Services;

namespace Galtetec.Core.ViewModels
{
	public class CompleteMyTaskViewModel : TaskViewModel, IArchivableViewModel
    {
        public CompleteMyTaskViewModel(ISyncService syncService) : base(syncService)
        {
        }
    }
}
