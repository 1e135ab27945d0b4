/*
 * Creates a new task that starts with defaults from the constructor. Init then sets the executor,
 * either one user or a friend group whose contacts become the task's users, and the author.
 * OkCommand refuses a group task with no users. Otherwise it closes the view, sets the status,
 * queues a new-task event and stores the task through the sync service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Newtonsoft.Json;
using SQLiteNetExtensionsAsync.Extensions;
using Galtetec.Core.Helpers;
using Galtetec.Core.Models;
using Galtetec.Core.Properties;
using Galtetec.Core.Services;

namespace Galtetec.Core.ViewModels.Tasks
{
	public class AddTaskViewModel : BaseTaskViewModel, ISavableTask, IGroupTask
	{
		private readonly ISyncService _syncService;

		private MvxCommand _okCommand;
		private bool _isLoading;

		private string _userId;
		private bool _isGroupTask;

		private string _name;

		/// <summary>
		/// Stores the navigation arguments before LoadData, which reads these fields.
		/// </summary>
		public async void Init(string userId, bool isGroupTask = false, string name = "", bool showExecutors = false)
		{
			_userId = userId;
			_isGroupTask = isGroupTask;
			_name = name;
			ShowExecutorsAfterLoading = showExecutors;

			await LoadData();
		}

		public async Task LoadData()
		{
			// With an empty userId the constructor defaults stay, so the current profile remains
			// the executor.
			if (!string.IsNullOrEmpty(_userId))
			{
				if (_isGroupTask)
				{
					TaskEventData.friend_group_id = _userId;
					TaskEventData.executor = _userId;
					TaskEventData.users = new List<TaskUser>();

					var db = await Mvx.Resolve<IDatabaseService>().GetConnection();
					// The group is loaded with its contacts. If it isn't found, the method returns
					// before the author is set and before IsLoading is cleared.
					var dbGroup = await db.GetWithChildrenAsync<Group>(TaskEventData.friend_group_id);

					if (dbGroup == null) return;

					foreach (var item in dbGroup.contacts)
					{
						// Every group contact is added with status new and the task's activity
						// time.
						TaskEventData.users.Add(new TaskUser { id = item.id, status = Models.TaskStatus.@new, activityTime = TaskEventData.time_activityTime, UserName = item.Name });
					}

					TaskUsers = new ObservableCollection<TaskUserViewModel>(TaskEventData.users.Select(s => { return new TaskUserViewModel(s, s.UserName, this); }));
				}
				else
				{
					TaskEventData.executor = _userId;
				}
			}

			await UpdateAuthor(_name);

			RaisePropertyChanged(() => IsGroupTask);

			IsLoading = false;
		}

		public AddTaskViewModel(ISyncService syncService)
		{
			try
			{
				_syncService = syncService;
				// A GUID with its dashes removed gives a 32-character hex id.
				TaskEventData.id = Guid.NewGuid().ToString().Replace("-", "");
				TaskEventData.scheduler = GaltetecSingletone.Profile.id;
				TaskEventData.executor = GaltetecSingletone.Profile.id;

				// The start time is current UTC passed through RoundUp with a five-minute step,
				// and the end time is one hour after it.
				var now = GaltetecUtils.RoundUp(DateTime.Now.ToUniversalTime(), TimeSpan.FromMinutes(5));
				TaskEventData.time_begin = GaltetecUtils.ConvertToUnixTimestamp(now);
				TaskEventData.time_end = GaltetecUtils.ConvertToUnixTimestamp(now.AddHours(1));

				RepeatTask = RepeatTaskValues[0];
			}
			catch (Exception ex)
			{
				var reportService = Mvx.GetSingleton<IReportService>();
				if (reportService != null)
				{
					string initMe = "";
					try
					{
						var sharedPreferenceManager = Mvx.GetSingleton<ISharedPreferenceManager>();
						if (sharedPreferenceManager != null)
							initMe = sharedPreferenceManager.ReadString("initMe");
					}
					catch
					{ }

					reportService.SendReport(ex.Message + "\nStackTrace:" + ex.StackTrace + "\ninitMe=" + initMe, "");
				}

			}
		}

		public override IMvxCommand OkCommand
		{
			get
			{
				// Created on first access and reused afterwards.
				_okCommand = _okCommand ?? new MvxCommand(DoOkCommand);
				return _okCommand;
			}
		}

		private async void DoOkCommand()
		{
			if (IsGroupTask && TaskEventData.users.Count == 0)
			{
				Mvx.Resolve<IAlertDialogService>().ShowAlert("Galtetec", Strings.UnableToSaveTask);
				return;
			}

			// The view closes before saving, so the save below carries on after it is gone.
			this.Close(this);
			Trim();

			if (string.IsNullOrEmpty(TaskEventData.friend_group_id))
			{
				// A personal task given to someone else starts as new; one assigned to yourself
				// goes straight to work.
				if (TaskEventData.executor != GaltetecSingletone.Profile.id)
				{
					TaskEventData.status = Models.TaskStatus.@new;
				}
				else
				{
					TaskEventData.status = Models.TaskStatus.work;
				}

				var postTaskEvent = PostTaskEvent.CreateNewTaskPostTaskEvent(TaskEventData);
				await _syncService.AddEvent(new PostData { @event = postTaskEvent, token = GaltetecSingletone.Token });
				await _syncService.UpdateOrInsertTask(TaskEventData);
			}
			else
			{
				TaskEventData.status = Models.TaskStatus.@new;


				var db = await Mvx.Resolve<IDatabaseService>().GetConnection();
				var dbGroup = await db.GetWithChildrenAsync<Group>(TaskEventData.friend_group_id);

				// If the group is missing here, nothing is saved even though the view has already
				// closed.
				if (dbGroup == null) return;

				// For a group task the executor becomes the group id rather than a user.
				TaskEventData.executor = TaskEventData.friend_group_id;

				var postTaskEvent = PostTaskEvent.CreateNewTaskPostTaskEvent(TaskEventData);
				await _syncService.AddEvent(new PostData { @event = postTaskEvent, token = GaltetecSingletone.Token });
				await _syncService.UpdateOrInsertTask(TaskEventData);
			}
		}

		public async Task DeleteUser(TaskUserViewModel taskUserViewModel)
		{
			// Removes the entry only from TaskUsers; TaskEventData.users is not changed here.
			TaskUsers.Remove(taskUserViewModel);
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
	}

	class GroupData
	{
		public string GroupId;
		public string GroupTaskId;
	}
}
