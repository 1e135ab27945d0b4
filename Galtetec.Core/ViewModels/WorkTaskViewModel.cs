/*
 * A TaskViewModel subclass that only forwards the sync service to its base.
 */
using Galtetec.Core.Services;

namespace Galtetec.Core.ViewModels
{
	public class WorkTaskViewModel : TaskViewModel
	{
		public WorkTaskViewModel(ISyncService syncService) : base(syncService)
		{
		}

	}
}
