/*
 * Declares a profile view for outgoing contacts that only forwards the sync service to
 * ContactProfileViewModel.
 */
using Galtetec.Core.Services;

namespace Galtetec.Core.ViewModels
{
	public class ContactProfileOutgoingViewModel : ContactProfileViewModel
    {
        public ContactProfileOutgoingViewModel(ISyncService syncService) : base(syncService)
        {
        }
    }
}
