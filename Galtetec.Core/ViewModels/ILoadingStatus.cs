using Galtetec.Core.Models;

namespace Galtetec.Core.ViewModels
{
    // intrface for progress activity indicator
    public interface ILoadingStatus
    {
        /// <summary>
        /// Settable so that both the view model and callers can toggle the indicator.
        /// </summary>
        bool IsLoading { get; set; }
    }
}
