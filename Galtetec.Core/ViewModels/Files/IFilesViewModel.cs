using Galtetec.Core.Models;

namespace Galtetec.Core.ViewModels.Files
{
    // delete file function
    public interface IFilesViewModel
    {
        /// <summary>
        /// Takes the file's view model, so the screen decides how the item is removed.
        /// </summary>
        void DoDeleteFileCommand(FileViewModel fileViewModel);
    }
}
