/*
 * A task view model that adds nothing to TaskViewModel and passes the sync service straight to the
 * base constructor.
 */
using Galtetec.Core.Services;

namespace Galtetec.Core.ViewModels
{
    public class GenericTaskViewModel : TaskViewModel
    {

        public GenericTaskViewModel(ISyncService syncService) : base(syncService)
        {
        }
    }
}
