using System.Threading.Tasks;
using Galtetec.Core.Models;

namespace Galtetec.Core.ViewModels
{
    // task data and user removal for group task screens
    public interface IGroupTask
    {

        /// <summary>
        /// Removal is asynchronous, so callers should await it before reading TaskEventData again.
        /// </summary>
        Task DeleteUser(TaskUserViewModel taskUserViewModel);

        TaskEventData TaskEventData { get; set; }

    }
}
