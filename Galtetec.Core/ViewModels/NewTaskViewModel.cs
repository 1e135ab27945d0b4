/*
 * A task view model that adds no members and only forwards the sync service to the TaskViewModel
 * constructor.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using Galtetec.Core.Models;
using Galtetec.Core.Services;

namespace Galtetec.Core.ViewModels
{
    public class NewTaskViewModel : TaskViewModel
    {

        public NewTaskViewModel(ISyncService syncService) : base(syncService)
        {

            
        }
    }
}
