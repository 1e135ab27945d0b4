using MvvmCross.Core.ViewModels;
using Galtetec.Core.Models;

namespace Galtetec.Core.ViewModels
{
    // save/cancel buttons for tasks screens
    public interface ISavableTask

    {
        IMvxCommand OkCommand { get; }

        /// <summary>
        /// Read-only here; the screen decides when the entered data counts as valid.
        /// </summary>
        bool Validated { get; }
    }
}
