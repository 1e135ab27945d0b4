/*
 * Wraps one FileObj for display in a file list, deriving a file kind from its "geo" type or from
 * extensions in its name, and choosing icon and delete-button images from that kind and a busy
 * flag. Setters on Title, Id and Href write through to the wrapped FileObj and raise change
 * notifications. IsBusy raises notifications for every property computed from it, so bound views
 * refresh together. Deleting is handed to the parent list view model given to the constructor.
 * Opening goes through an IFileService resolved at call time, and failures are shown as alerts.
 */
using System;
using Galtetec.Core.Models;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Galtetec.Core.Helpers;
using Galtetec.Core.Properties;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels.Files;
using System.Threading.Tasks;
using System.IO;
using System.Threading;

namespace Galtetec.Core.ViewModels
{
    public class FileViewModel : MvxViewModel
    {

        readonly FileObj _fileObj;
        private string _title;
        private IFilesViewModel _parent;
        private string _author;
        private bool _isBusy;
        private string _taskName = "";
        /// <summary>
        /// The task is optional; when it is null, TaskName stays an empty string.
        /// </summary>
        public FileViewModel(FileObj fileObj, string authorName, IFilesViewModel parent, TaskEventData task = null)
        {
            _fileObj = fileObj;
            _parent = parent;
            _author = authorName;

            if(task != null)
            {
                _taskName = task.title;
            }
        }

        public override string ToString()
        {
            return _fileObj.name;
        }

        public String Title
        {
            get { return _fileObj.name; }
            set
            {
                _fileObj.name = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public String FileName
        {
            // Joins id and name with an underscore, e.g. id "42" and name "a.pdf" give "42_a.pdf";
            // the open-error message uses this form.
            get { return _fileObj.id + "_" + _fileObj.name; }
        }

        public string TaskName
        {
            get
            {
                return _taskName;
            }
        }

        public String Id
        {
            get { return _fileObj.id; }
            set
            {
                _fileObj.id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        public String Href
        {
            get { return _fileObj.href; }
            set
            {
                _fileObj.href = value;
                RaisePropertyChanged(() => Href);
            }
        }

        public DateTime Date
        {
            get
            {
                // The stored date goes through the Unix-timestamp helper and is then shifted to
                // local time.
                return GaltetecUtils.UnixTimeStampToDateTime(_fileObj.date).ToLocalTime();
            }
        }

        public FileType FileType
        {
            get
            {
                // A "geo" type wins over any name check.
                if (_fileObj.type == "geo")
                {
                    return FileType.Geolocation;
                }
                // Matching uses Contains on the lowercased name rather than its ending, so
                // "song.MP3" and "clip.mp3.txt" both count as Audio. The checks run audio, photo,
                // then video, and the first match wins; a name matching none of them falls through
                // to Document.
                var title = Title.ToLower();
                if (title.Contains(".wav") || title.Contains(".mp3") || title.Contains(".m4a"))
                {
                    return FileType.Audio;
                }
                if (title.Contains(".gif") || title.Contains(".jpg") || title.Contains(".jpeg") ||
                    title.Contains(".png"))
                {
                    return FileType.Photo;
                }
                if (title.Contains(".3gp") || title.Contains(".mpg") || title.Contains(".mpeg") ||
                    title.Contains(".mpe") || title.Contains(".mp4") || title.Contains(".avi"))
                {
                    return FileType.Video;
                }
                return FileType.Document;
            }
        }

        public FileObj FileObj
        {
            get { return _fileObj; }
        }

        public string Author
        {
            get
            {
                return _author;
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // The image, path and visibility properties are computed from IsBusy rather than
                // stored, so each one is notified here as well.
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
                RaisePropertyChanged(() => ImageResource);
                RaisePropertyChanged(() => ImagePath);
                RaisePropertyChanged(() => DeleteButtonImage);
                RaisePropertyChanged(() => IsDeleteButtonVisible);
            }
        }

        public String ImageResource
        {
            get
            {
                // While busy, the preloader image replaces the file-kind icon.
                if (IsBusy)
                {
                    return "res:preloader_new";
                }
                if (FileType == FileType.Photo)
                {
                    return "res:file_photo";
                }
                if (FileType == FileType.Video)
                {
                    return "res:file_video";
                }
                if (FileType == FileType.Audio)
                {
                    return "res:music";
                }
                if (FileType == FileType.Geolocation)
                {
                    return "res:file_geolocation";
                }
                return "res:file_doc";
            }
        }

        /// <summary>
        /// Makes the same choice as ImageResource, but the resource names carry an "Images/"
        /// prefix.
        /// </summary>
        public String ImagePath
        {
            get
            {
                if (IsBusy)
                {
                    return "res:Images/preloader_new";
                }
                if (FileType == FileType.Photo)
                {
                    return "res:Images/file_photo";
                }
                if (FileType == FileType.Video)
                {
                    return "res:Images/file_video";
                }
                if (FileType == FileType.Audio)
                {
                    return "res:Images/music";
                }
                if (FileType == FileType.Geolocation)
                {
                    return "res:Images/file_geolocation";
                }
                return "res:Images/file_doc";
            }
        }

        public String DeleteButtonImage
        {
            get
            {
                if (IsBusy)
                {
                    return "res:stop";
                }
                return "res:cross_new";
            }
        }

        public bool IsDeleteButtonVisible
        {
            // The button shows while busy, so the stop image from DeleteButtonImage stays
            // reachable. Otherwise it shows only when the file's author equals the current profile
            // id.
            get { return IsBusy || _fileObj.author == GaltetecSingletone.Profile.id; }
        }

        public IMvxCommand DeleteFileCommand
        {
            // Each get builds a new command, which passes this item to the parent's delete
            // handler.
            get { return new MvxCommand(() => _parent.DoDeleteFileCommand(this)); }
        }

        public IMvxCommand OpenCommand
        {
            // The command starts DoOpenCommand and discards the Task it returns.
            get { return new MvxCommand(() => DoOpenCommand()); }
        }

        /// <summary>
        /// Returns the formatted error message only when the file is not found. It returns an empty
        /// string when busy, on success, and on any other failure.
        /// </summary>
        public async Task<string> DoOpenCommand()
        {
            if(IsBusy)
            {
                return "";
            }

            try
            {
                await Mvx.Resolve<IFileService>().OpenFile(this);
            }
            catch (FileNotFoundException)
            {
                // The alert appears only if the resolved service is non-null, but the message is
                // returned either way.
                var alertDialogService = Mvx.Resolve<IAlertDialogService>();
                if (alertDialogService != null)
                {
                    alertDialogService.ShowAlert(Strings.OpenFileErrorTitle, string.Format(Strings.OpenFileErrorMessage, FileName));
                }

                return string.Format(Strings.OpenFileErrorMessage, FileName);

            }
            catch (Exception)
            {
                var alertDialogService = Mvx.Resolve<IAlertDialogService>();
                if (alertDialogService != null)
                {
                    alertDialogService.ShowAlert(Strings.FileDownloadErrorTitle, Strings.ConnectionError);
                }
            }

            return "";
        }

        /// <summary>
        /// Settable by callers; nothing in this class creates or reads it.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; set; }

        public string FileSize
        {
            get
            {
                // The raw size is turned into display text by the ToFileSize extension.
                return _fileObj.size.ToFileSize();
            }
        }
    }
}
