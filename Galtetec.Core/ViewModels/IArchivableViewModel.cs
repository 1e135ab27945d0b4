using MvvmCross.Core.ViewModels;

namespace Galtetec.Core.ViewModels
{
    // interface to show archive button on action bar in navigation view
    public interface IArchivableViewModel
    {
        /// <summary>
        /// Both commands are exposed together; IsArchive tells the view which of the two applies.
        /// </summary>
        IMvxCommand ArchiveCommand { get; }
        IMvxCommand ExtractFromArchiveCommand { get; }
        bool IsArchive { get; }
    }
}
