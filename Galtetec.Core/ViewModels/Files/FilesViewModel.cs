/*
 * Shows the locally stored files, rebuilding the list from the database on start and whenever a
 * SynchronizedMessage or UpdateFilesMessage arrives. Each rebuild recomputes the total file size
 * and its share of the profile's quota, and the StorageUsed text is built from that. Deleting a
 * file takes it out of the list at once, then removes it from its task and queues a delete event
 * and a task update through the sync service. Dispose releases both messenger subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using SQLiteNetExtensionsAsync.Extensions;
using Galtetec.Core.Models;
using Galtetec.Core.Properties;
using Galtetec.Core.Services;

namespace Galtetec.Core.ViewModels.Files
{
	public class FilesViewModel : MvxViewModel, IDisposable, IFilesViewModel
	{
		private readonly ISyncService _syncService;

		/// <summary>
		/// The tokens are kept in fields because MvvmCross messenger subscriptions last only while
		/// their token is referenced; Dispose releases them.
		/// </summary>
		private MvxSubscriptionToken _synchronizedSubscriptionToken;
		private MvxSubscriptionToken _updateFilesToken;

		private bool _isLoading;
		private ObservableCollection<FileViewModel> _files;
		private FileViewModel _selectedItem;
		private int _storageUsedPercents;
		private bool _isEdited;
		private int _totalSize;

		public FilesViewModel(ISyncService syncService, IMvxMessenger messenger)
		{
			_syncService = syncService;
			// Both message types trigger the same full reload, with no progress indicator.
			_synchronizedSubscriptionToken = messenger.Subscribe<SynchronizedMessage>((message) => { SyncServiceOnSynchronized(); });

			_updateFilesToken = messenger.Subscribe<UpdateFilesMessage>((message) => { SyncServiceOnSynchronized(); });
		}

		private async void SyncServiceOnSynchronized()
		{
			await RefreshItems();
		}

		public override async void Start()
		{
			base.Start();
			await RefreshItems(true);
		}

		public bool IsLoading
		{
			get { return _isLoading; }
			set
			{
				_isLoading = value;
				RaisePropertyChanged(() => IsLoading);
			}
		}

		/// <summary>
		/// Builds a new collection from every FileObj row, with its children, and replaces Files
		/// with it, then recomputes storage use. IsLoading is cleared in finally even when
		/// showProgress is false, so a silent refresh also ends a spinner that another refresh
		/// started.
		/// </summary>
		public async Task RefreshItems(bool showProgress = false)
		{
			var messenger = Mvx.Resolve<IMvxMessenger>();

			if (showProgress)
				IsLoading = true;

			try
			{
				var db = await Mvx.Resolve<IDatabaseService>().GetConnection();
				var fileObjs = await db.GetAllWithChildrenAsync<FileObj>(null, false);
				Files = new ObservableCollection<FileViewModel>(fileObjs.Select(f => { return new FileViewModel(f, GaltetecSingletone.Profile.profile.name, this, f.TaskEventData); }));
				UpdateStortageUsed();
			}
			finally
			{
				IsLoading = false;
			}
		}

		private void UpdateStortageUsed()
		{
			_totalSize = Files.Sum(f => f.FileObj.size);

			if (GaltetecSingletone.Profile.maxFileSize > 0)
			{
				// The float cast avoids integer division: 5242880 bytes used of a 10485760-byte
				// quota gives 0.5 * 100 = 50.
				StorageUsedPercents = (int) ((float) _totalSize/GaltetecSingletone.Profile.maxFileSize*100);
			}
			else
			{
				// A quota of zero or less is shown as full rather than dividing by it.
				StorageUsedPercents = 100;
			}
		}
		
		public ObservableCollection<FileViewModel> Files
		{
			get { return _files; }
			set
			{
				_files = value;
				RaisePropertyChanged(() => Files);
			}
		}

		public FileViewModel SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				_selectedItem = value;
				RaisePropertyChanged(() => SelectedItem);
			}
		}

		public int StorageUsedPercents
		{
			get { return _storageUsedPercents; }
			set
			{
				_storageUsedPercents = value;
				RaisePropertyChanged(() => StorageUsedPercents);
				RaisePropertyChanged(() => StorageUsed);
			}
		}

		public string StorageUsed
		{
			get
			{
				// If PremiumTill is already past, only the percentage is shown; otherwise used and
				// maximum megabytes are shown.
				if (GaltetecSingletone.PremiumTill < DateTime.UtcNow)
				{
					return string.Format(Strings.StorageUsed, StorageUsedPercents);
				}

				// For example, 1572864 bytes rounds to 1.5 MB, and a 10485760-byte quota shows as
				// 10 because the integer division drops any fraction.
				return string.Format(Strings.StorageUsedMb, Math.Round(_totalSize / 1048576.0, 1), GaltetecSingletone.Profile.maxFileSize / 1048576);
			}
		}

		public bool IsEdited
		{
			get { return _isEdited; }
			set
			{
				_isEdited = value;
				RaisePropertyChanged(() => IsEdited);
			}
		}

		public IMvxCommand OpenCommand
		{
			get
			{
				return new MvxCommand(() =>
				{
					DoOpenCommand();
				});
			}
		}

		public async Task<string> DoOpenCommand()
		{
			return await SelectedItem.DoOpenCommand();
		}

		public void Dispose()
		{
			_synchronizedSubscriptionToken.Dispose();
			_updateFilesToken.Dispose();
		}

		public async Task BuyPremium()
		{
		}

		public async void DoDeleteFileCommand(FileViewModel fileViewModel)
		{
			// A file still transferring has its operation cancelled before it is removed.
			if (fileViewModel.IsBusy)
			{
				fileViewModel.CancellationTokenSource.Cancel();
			}

			// Matches on the FileObj instance itself, not on an id.
			var file = Files.SingleOrDefault(t => t.FileObj == fileViewModel.FileObj);

			if (file != null)
			{
				Files.Remove(file);

				RaisePropertyChanged(() => Files);
				UpdateStortageUsed();

				// If the owning task isn't found, the file only leaves the list and no delete
				// event is sent.
				var task = await _syncService.GetTaskById(file.FileObj.task_id);

				if (task != null)
				{
					var data = new DeleteFileEventData();
					data.task_id = file.FileObj.task_id;
					data.id = fileViewModel.Id;
					data.author = fileViewModel.Author;
					data.name = fileViewModel.Title;
					data.type = fileViewModel.FileObj.type;

					// The task's own file entry is matched by id and dropped, so the saved task no
					// longer lists it.
					var taskFile = task.files.FirstOrDefault(f => f.id == file.Id);

					if (taskFile != null)
					{
						task.files.Remove(taskFile);
					}

					var evt = PostDeleteFileEvent.CreatePostDeleteFileEvent(data, task);

					var service = Mvx.Resolve<ISyncService>();

					// The delete event is queued first, and the edited task is then written back
					// locally.
					await service.AddEvent(new PostData { @event = evt, token = GaltetecSingletone.Token });
					await service.UpdateOrInsertTask(task);
				}
			}
		}
	}
}
