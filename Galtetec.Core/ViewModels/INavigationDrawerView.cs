using System.Threading.Tasks;

namespace Galtetec.Core.ViewModels
{
    // function to close keyboard and left side menu
    public interface INavigationDrawerView
    {
        void HideSoftKeyboard();

        /// <summary>
        /// Returns a Task, so navigation can wait until the drawers have closed.
        /// </summary>
        Task CloseDrawers();
    }
}
