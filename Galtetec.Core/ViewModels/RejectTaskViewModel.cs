/*
 * A task view model marked with IArchivableViewModel that forwards the sync service to its base.
 */
using Galtetec.Core.Services;

namespace Galtetec.Core.ViewModels
{
    public class RejectTaskViewModel : TaskViewModel, IArchivableViewModel
    {
        public RejectTaskViewModel(ISyncService syncService) : base(syncService)
        {

        }
    }
}
