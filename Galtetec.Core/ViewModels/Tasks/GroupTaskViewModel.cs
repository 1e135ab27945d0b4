/*
 * Adds nothing to TaskViewModel beyond marking it ISavableTask, and passes the sync service to the
 * base.
 */
using Galtetec.Core.Services;

namespace Galtetec.Core.ViewModels.Tasks
{
    public class GroupTaskViewModel : TaskViewModel, ISavableTask
    {
        public GroupTaskViewModel(ISyncService syncService) : base(syncService)
        {
        }
    }
}
