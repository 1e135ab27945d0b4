/*
 * An empty view model on BaseViewModel, with no state or commands.
 */
using Galtetec.Core.ViewModels.Base;

namespace Galtetec.Core.ViewModels
{
	public class TelegramViewModel : BaseViewModel
	{
		public TelegramViewModel()
		{

		}
	}
}
