/*
 * Exposes the profile screen's settings and actions for data binding. Local notification settings
 * are also kept in fields, written to the shared preferences store, and each change makes the sync
 * service reschedule alarms. The constructor builds fixed lists of reminder and sort choices and
 * picks the current entries from stored values. It also subscribes to ProfileChangedMessage, so
 * bound fields refresh when the profile changes elsewhere. Commands upload the avatar and post an
 * edit event, close the screen and submit the profile, or clear stored preferences.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System;
using System.Collections.Generic;
using System.Linq;
using Galtetec.Core.Models;
using Newtonsoft.Json;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels.Base;
using System.Windows.Input;
using Galtetec.Core.Properties;
using System.Net.Http;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.Messenger;

namespace Galtetec.Core.ViewModels
{
	/// <summary>
	/// Profile screen state. Most properties read and write GaltetecSingletone.Profile directly,
	/// so edits change the shared profile immediately and are only sent to the server when
	/// SaveProfileCommand runs.
	/// </summary>
	public class ProfileViewModel
		: BaseViewModel
	{
		private ISyncService _syncService;
		private DateTime _dailyLocalNotificationsTime;
		private IGaltetecService _galtetecService;

		MvxCommand _postAvatarCommand;
		MvxCommand _saveProfileCommand;
		MvxCommand _logoutCommand;

		/// <summary>
		/// The two selections always hold entries taken from these lists, so a picker can match the
		/// selection against its items by reference.
		/// </summary>
		private List<ReminderValue> _reminderValues = null;
		private ReminderValue _reminderTime = null;
		private TasksSordOrderValue _tasksSortOrderValue;

		private bool _dailyLocalNotifications;
		MvxSubscriptionToken _subscriptionToken;
		private List<TasksSordOrderValue> _tasksSortOrderValues;
		private bool _taskReminderWhenTaskStarted;

		public ProfileViewModel(ISyncService syncService, IGaltetecService galtetecService)
			: base()
		{
			_syncService = syncService;
			_galtetecService = galtetecService;

			// Title is taken from the name only when both levels of the profile exist.
			if (GaltetecSingletone.Profile != null && GaltetecSingletone.Profile.profile != null)
			{
				Title = GaltetecSingletone.Profile.profile.name;
			}

			RaisePropertyChanged(() => Name);
			RaisePropertyChanged(() => Description);
			RaisePropertyChanged(() => EmailNotifications);
			RaisePropertyChanged(() => SoundNotifications);
			RaisePropertyChanged(() => SearchParticipation);
			RaisePropertyChanged(() => DailyLocalNotifications);
			RaisePropertyChanged(() => TaskReminderWhenTaskStarted);

			var now = DateTime.Now;
			// Only the hour and minute matter here; today's date is used to make a valid DateTime.
			// Example: a stored 18 and 30 give today at 18:30:00.
			_dailyLocalNotificationsTime = new DateTime(now.Year, now.Month, now.Day, GaltetecSingletone.DailyLocalNotificationHour, GaltetecSingletone.DailyLocalNotificationMinute, 0);

			_dailyLocalNotifications = GaltetecSingletone.DailyLocalNotifications;
			_taskReminderWhenTaskStarted = GaltetecSingletone.TaskReminderWhenTaskStarted;

			// Values are minutes, so 1440 is one day and 2880 is two days.
			_reminderValues = new List<ReminderValue>
			{
				new ReminderValue(5, Strings.TaskReminder_5minutes),
				new ReminderValue(15, Strings.TaskReminder_15minutes),
				new ReminderValue(30, Strings.TaskReminder_30minutes),
				new ReminderValue(60, Strings.TaskReminder_1hour),
				new ReminderValue(120, Strings.TaskReminder_2hours),
				new ReminderValue(1440, Strings.TaskReminder_1day),
				new ReminderValue(2880, Strings.TaskReminder_2days)
			};

			// Value is the sort key that is compared with Profile.tasksSort.b_work and written
			// back to it.
			_tasksSortOrderValues = new List<TasksSordOrderValue>
			{
				new TasksSordOrderValue("time.begin", Strings.TaskSortOrder_BeginDateDesc),
				new TasksSordOrderValue("-time.begin", Strings.TaskSortOrder_BeginDateAsc)
			};

			// A stored key that is null or not in the list falls back to the first entry,
			// "time.begin".
			_tasksSortOrderValue = _tasksSortOrderValues.FirstOrDefault(t => t.Value == GaltetecSingletone.Profile.tasksSort.b_work);
			if (_tasksSortOrderValue == null)
			{
				_tasksSortOrderValue = _tasksSortOrderValues[0];
			}

			// A stored reminder that is not in the list falls back to index 1, the 15-minute
			// entry. Example: a stored 45 matches nothing, so ReminderTime shows 15 minutes, while
			// TaskReminderTime stays 45 until the user picks an entry.
			var foundReminder = _reminderValues.FirstOrDefault(t => t.Value == GaltetecSingletone.TaskReminderTime);
			if (foundReminder != null)
			{
				_reminderTime = foundReminder;
			}
			else {
				_reminderTime = _reminderValues[1];
			}

			var messenger = Mvx.Resolve<IMvxMessenger>();
			// The token is kept in a field because MvvmCross messenger subscriptions are weak by
			// default and end once their token is collected.
			_subscriptionToken = messenger.Subscribe<ProfileChangedMessage>((message) => OnProfileChanged(message));
		}

		/// <summary>
		/// The message content is not read. Every profile-backed getter reads the shared profile,
		/// so raising the change notifications is enough to refresh the bindings.
		/// </summary>
		private void OnProfileChanged(ProfileChangedMessage message)
		{
			RaisePropertyChanged(() => Name);
			RaisePropertyChanged(() => Description);
			RaisePropertyChanged(() => EmailNotifications);
			RaisePropertyChanged(() => SoundNotifications);
			RaisePropertyChanged(() => SearchParticipation);
			RaisePropertyChanged(() => DailyLocalNotifications);
			RaisePropertyChanged(() => TaskReminderWhenTaskStarted);
		}

		public string Name
		{
			get
			{
				return GaltetecSingletone.Profile.profile.name;
			}
			set
			{
				GaltetecSingletone.Profile.profile.name = value;
				// Title is kept equal to the name on every edit.
				this.Title = GaltetecSingletone.Profile.profile.name;
				RaisePropertyChanged(() => Name);
			}
		}

		public string Email
		{
			get
			{
				return GaltetecSingletone.Profile.profile.email;
			}
			set
			{
				GaltetecSingletone.Profile.profile.email = value;
				RaisePropertyChanged(() => Email);
			}
		}

		public string AvatarUrl
		{
			get
			{
				return GaltetecSingletone.AvatarUrl;
			}
		}

		public string Description
		{
			get
			{
				return GaltetecSingletone.Profile.profile.description;
			}
			set
			{
				GaltetecSingletone.Profile.profile.description = value;
				RaisePropertyChanged(() => Description);
			}
		}

		public bool EmailNotifications
		{
			get
			{
				return GaltetecSingletone.Profile.profile.emailNotifications;
			}
			set
			{
				GaltetecSingletone.Profile.profile.emailNotifications = value;
				RaisePropertyChanged(() => EmailNotifications);
			}
		}

		public bool DailyLocalNotifications
		{
			get
			{
				return _dailyLocalNotifications;
			}
			set
			{
				// The flag is written to this field, the singleton and the profile, then to the
				// preferences store. All of this happens before SetDailyReport reschedules the
				// alarm.
				_dailyLocalNotifications = value;
				GaltetecSingletone.DailyLocalNotifications = _dailyLocalNotifications;
				GaltetecSingletone.Profile.profile.dailyLocalNotification = _dailyLocalNotifications;

				var sharedPreferenceManager = Mvx.Resolve<ISharedPreferenceManager>();
				sharedPreferenceManager.WriteBool("DailyLocalNotifications", _dailyLocalNotifications);

				RaisePropertyChanged(() => DailyLocalNotifications);
				SetDailyReport();
			}
		}

		public bool TaskReminderWhenTaskStarted
		{
			get
			{
				return _taskReminderWhenTaskStarted;
			}
			set
			{
				_taskReminderWhenTaskStarted = value;
				GaltetecSingletone.TaskReminderWhenTaskStarted = _taskReminderWhenTaskStarted;

				var sharedPreferenceManager = Mvx.Resolve<ISharedPreferenceManager>();
				sharedPreferenceManager.WriteBool("TaskReminderWhenTaskStarted", _taskReminderWhenTaskStarted);

				RaisePropertyChanged(() => TaskReminderWhenTaskStarted);
				// SetAllAlarms reschedules the task alarms first and then the daily report alarm.
				SetAllAlarms();
			}
		}

		public DateTime DailyLocalNotificationsTime
		{
			get
			{
				// The stored hour and minute are UTC, as the views set them; the constructor builds
				// the time with no kind, which ToLocalTime reads as UTC. A value assigned through the
				// setter keeps whatever kind it was given.
				return _dailyLocalNotificationsTime.ToLocalTime();
			}
			set
			{
                // Only the hour and minute reach the singleton and preferences. The date and
                // seconds live only in the field until the view model is built again.
                GaltetecSingletone.DailyLocalNotificationHour = value.Hour;
                GaltetecSingletone.DailyLocalNotificationMinute = value.Minute;
                _dailyLocalNotificationsTime = value;

                var sharedPreferenceManager = Mvx.Resolve<ISharedPreferenceManager>();

                sharedPreferenceManager.WriteInt("DailyLocalNotificationHour", GaltetecSingletone.DailyLocalNotificationHour);
                sharedPreferenceManager.WriteInt("DailyLocalNotificationMinute", GaltetecSingletone.DailyLocalNotificationMinute);

                RaisePropertyChanged(() => DailyLocalNotificationsTime);

                SetDailyReport();
            }
		}

		/// <summary>
		/// Runs as fire-and-forget, so the calling setter returns before the alarm is set.
		/// </summary>
		private async void SetDailyReport()
		{
			await _syncService.SetDailyReportAlarm();
		}
		
		private async void SetAllAlarms()
		{
			// Each await completes before the next call starts.
			await _syncService.SetAlarms();
			await _syncService.SetDailyReportAlarm();
		}

		public bool SoundNotifications
		{
			get
			{
				return GaltetecSingletone.Profile.profile.soundNotifications;
			}
			set
			{
				GaltetecSingletone.Profile.profile.soundNotifications = value;
				RaisePropertyChanged(() => SoundNotifications);
			}
		}

		public bool SearchParticipation
		{
			get
			{
				return GaltetecSingletone.Profile.sp;
			}
			set
			{
				GaltetecSingletone.Profile.sp = value;
				RaisePropertyChanged(() => SearchParticipation);
			}
		}

        public Byte[] AvatarBitmap { get; set; }

        public ICommand PostAvatarCommand
        {
            get
            {
                _postAvatarCommand = _postAvatarCommand ?? new MvxCommand(DoPostAvatarCommand);
                return _postAvatarCommand;
            }
        }

		public async void DoPostAvatarCommand()
		{
			try
			{
				// The view must fill AvatarBitmap before the command runs. Its bytes go in the
				// base64 field, together with the session token.
				var newUrl = await _galtetecService.PostAvatar(new PostAvatarModel { base64 = AvatarBitmap, token = GaltetecSingletone.Token });

				// A null or empty URL leaves the profile unchanged, and no event is sent.
				if (!String.IsNullOrEmpty(newUrl))
				{
					GaltetecSingletone.Profile.profile.avatar = newUrl;
					this.RaisePropertyChanged(() => AvatarUrl);

					PostProfileEvent ev = PostProfileEvent.CreateEditProfilePostEvent(GaltetecSingletone.Profile);
					// The event's own token field is blanked; the request carries the token
					// separately in PostData.
					ev.eventData.token = "";
					var contacts = await _syncService.GetContacts();
					// The participants are the id of every contact plus the user's own id.
					ev.eventParticipants = contacts.Select(c => c.id).ToList();
					ev.eventParticipants.Add(GaltetecSingletone.Profile.id);

					await _syncService.AddEvent(new PostData { @event = ev, token = GaltetecSingletone.Token });
					// The event's profile data, with the blank token, is what SaveProfile
					// receives.
					await _syncService.SaveProfile(ev.eventData);

					var messenger = Mvx.Resolve<IMvxMessenger>();
					messenger?.Publish(new AvatarUpdatedMessage(this));
				}
			}
			catch (System.Exception ex)
			{
				Mvx.Trace(MvxTraceLevel.Error, ex.Message);
			}
		}

		public ICommand SaveProfileCommand
		{
			get
			{
				_saveProfileCommand = _saveProfileCommand ?? new MvxCommand(DoSaveProfileCommand);
				return _saveProfileCommand;
			}
		}

		private async void DoSaveProfileCommand()
		{
			// The screen is closed first, and then the static HomeViewModel.SubmitProfile is
			// awaited.
			this.Close(this);
			await HomeViewModel.SubmitProfile();
		}

        public ICommand LogoutCommand
        {
            get
            {
                _logoutCommand = _logoutCommand ?? new MvxCommand(DoLogoutCommand);
                return _logoutCommand;
            }
        }

        private void DoLogoutCommand()
        {
            var sharedPreferenceManager = Mvx.Resolve<ISharedPreferenceManager>();
            // Only the preferences store is cleared. The singleton state and navigation are not
            // touched here.
            sharedPreferenceManager.Clear();
        }

		public List<ReminderValue> ReminderValues
		{
			get
			{
				return _reminderValues;
			}
			set
			{
				_reminderValues = value;
				RaisePropertyChanged(() => ReminderValues);
			}
		}

		public List<TasksSordOrderValue> TasksSortOrderValues
		{
			get
			{
				return _tasksSortOrderValues;
			}
			set
			{
				_tasksSortOrderValues = value;
				RaisePropertyChanged(() => TasksSortOrderValues);
			}
		}

		public ReminderValue ReminderTime
		{
			get
			{
				return _reminderTime;
			}
			set
			{
				_reminderTime = value;
				RaisePropertyChanged(() => ReminderTime);
				// value must not be null, because its Value is read after the change notification
				// has been raised.
				GaltetecSingletone.TaskReminderTime = value.Value;

				var sharedPreferenceManager = Mvx.Resolve<ISharedPreferenceManager>();
				// The stored value is in minutes, like every ReminderValue.
				sharedPreferenceManager.WriteInt("TaskReminderTime", GaltetecSingletone.TaskReminderTime);
				SetAllAlarms();
			}
		}

		public TasksSordOrderValue TasksSortOrder
		{
			get
			{
				return _tasksSortOrderValue;
			}
			set
			{
				_tasksSortOrderValue = value;
				RaisePropertyChanged(() => TasksSortOrder);
				// The profile is saved, the change is broadcast and the server is updated only
				// when the key differs. Selecting the current entry again sends nothing.
				if (GaltetecSingletone.Profile.tasksSort.b_work != TasksSortOrder.Value)
				{
					GaltetecSingletone.Profile.tasksSort.b_work = TasksSortOrder.Value;
					// SaveProfile and EditTaskSort are started without await, so the setter
					// returns before either one finishes.
					_syncService.SaveProfile(GaltetecSingletone.Profile);
					var messenger = Mvx.Resolve<IMvxMessenger>();
					messenger.Publish(new TasksSortOrderChangedMessage(this));
					_galtetecService.EditTaskSort(GaltetecSingletone.Token, GaltetecSingletone.Profile.tasksSort);
				}
			}
		}

		/// <summary>
		/// Pairs a minute count with its display text. ToString returns the text, so controls that
		/// render items through ToString show it.
		/// </summary>
		public class ReminderValue : MvxViewModel
		{
			public int Value = 0;
			string _description = "";

			public ReminderValue(int value, string description)
			{
				Value = value;
				_description = description;

			}

			public string Description
			{
				get
				{
					return _description;
				}
				set
				{
					_description = value;
				}
			}

			public override string ToString()
			{
				return _description;
			}
		}

		/// <summary>
		/// Pairs a sort key with its display text; ToString returns the text.
		/// </summary>
		public class TasksSordOrderValue : MvxViewModel
		{
			public string Value = null;
			string _description = "";

			public TasksSordOrderValue(string value, string description)
			{
				Value = value;
				_description = description;

			}

			public string Description
			{
				get
				{
					return _description;
				}
				set
				{
					_description = value;
				}
			}

			public override string ToString()
			{
				return _description;
			}
		}
	}

	/// <summary>
	/// Carries only its sender. DoPostAvatarCommand publishes it after a new avatar URL has been
	/// stored.
	/// </summary>
	public class AvatarUpdatedMessage : MvxMessage
	{
		public AvatarUpdatedMessage(object sender) : base(sender)
		{
		}
	}
}
