/*
 * Declares a profile view for incoming contacts that only forwards the sync service to
 * ContactProfileViewModel.
 */
using Galtetec.Core.Services;

namespace Galtetec.Core.ViewModels
{
	public class ContactProfileIncomingViewModel : ContactProfileViewModel
    {
        public ContactProfileIncomingViewModel(ISyncService syncService) : base(syncService)
        {
        }
    }
}
