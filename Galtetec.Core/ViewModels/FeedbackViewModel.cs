/*
 * Declares an empty view model that adds nothing to BaseViewModel.
 */
namespace Galtetec.Core.ViewModels
{
    public class FeedbackViewModel : Base.BaseViewModel
    {
        
    }
}
