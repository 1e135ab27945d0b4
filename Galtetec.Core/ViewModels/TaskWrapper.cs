/*
 * Wraps one TaskEventData for display as a row in a task list. It derives the row's section,
 * status, icon, tag, highlight colour and next start time from the record's fields and the current
 * profile id. Most row actions are commands that hand the wrapped record to the parent
 * TasksViewModel, which does the work. When the parent is in group mode, status and section come
 * from a group status given at construction instead of the task's own status. Replacing
 * TaskEventData raises change notification for every property, so bound rows refresh.
 */
using System;
using MvvmCross.Core.ViewModels;
using Galtetec.Core.Services;
using MvvmCross.Platform;
using System.Threading.Tasks;
using Galtetec.Core.Models;
using Galtetec.Core.Helpers;
using MvvmCross.Platform.UI;
using Galtetec.Core.Properties;
using System.ComponentModel;

namespace Galtetec.Core.ViewModels
{
	public class TaskWrapper: MvxViewModel
	{
        /// <summary>
        /// The wrapped record that nearly every getter reads, so it must not be null while the row
        /// is bound.
        /// </summary>
        private TaskEventData _taskEventData;
	    /// <summary>
	    /// When true, EditCommand opens the archive instead of editing the task. Setting it raises
	    /// no notification.
	    /// </summary>
	    public bool IsLoadArchiveButton { get; set; }

        /// <summary>
        /// Receives all row actions and supplies IsGroup, which decides between the group status
        /// and the task's own status.
        /// </summary>
        private TasksViewModel _parent;

        private string _sectionText;
        public string SectionText
        { 
            get => _sectionText;
            set
            {
                _sectionText = value;
                OnPropertyChanged(nameof(SectionText));
            }
        }

		private readonly ISyncService _syncService;

		/// <summary>
		/// Used in place of the task's own status only while the parent's IsGroup is true. It
		/// defaults to work.
		/// </summary>
		private Models.TaskStatus _groupStatus;
		
		/// <summary>
		/// Reads and writes straight into the wrapped record's title field.
		/// </summary>
		public string Title { 
			get{ 
                return _taskEventData.title;
			} 
			set{ 
				_taskEventData.title = value;
				OnPropertyChanged ("Title");
			}
		}

		private string _author;
		
		/// <summary>
		/// True when either a task or a comment notification is pending for the current user.
		/// </summary>
		public bool Highlighted
		{
			get{
                return eTask || eComment;
			}
		}
				
		/// <summary>
		/// Opaque pale yellow (red 255, green 255, blue 167) for highlighted rows and white
		/// otherwise.
		/// </summary>
		public MvxColor Color
		{
			get{
                if (eTask || eComment)
					return new MvxColor (255, 255, 167, 255);
				return new MvxColor (255, 255, 255, 255);
			}
		}
		
		/// <summary>
		/// False whenever executor and scheduler are the same user. Otherwise it reads the
		/// executor's flag if the profile is the executor, or the scheduler's flag if the profile
		/// is the scheduler. For example, with the profile as executor and notifications_eTask
		/// true, it returns true. A profile that is neither gives false.
		/// </summary>
		public bool eTask {
			get{
                return
                    (_taskEventData.executor != _taskEventData.scheduler)
                    && (
                        ((_taskEventData.executor == Galtetec.Core.GaltetecSingletone.Profile.id)
                    		&& (_taskEventData.notifications_eTask))
						||
                        ((_taskEventData.scheduler == Galtetec.Core.GaltetecSingletone.Profile.id)
                    		&& (_taskEventData.notifications_sTask)));
			}
			// Writes only the flag that belongs to the profile's role. If the profile is neither
			// executor nor scheduler, nothing is stored, but the three notifications still fire.
			set{
                if (_taskEventData.executor == Galtetec.Core.GaltetecSingletone.Profile.id)
                    _taskEventData.notifications_eTask = value;
                else if (_taskEventData.scheduler == Galtetec.Core.GaltetecSingletone.Profile.id)
                    _taskEventData.notifications_sTask = value;
                RaisePropertyChanged (() => eTask);
				// Color and Highlighted are derived from eTask, so they have to be raised too or the
				// row keeps its old background.
				RaisePropertyChanged (() => Color);
				RaisePropertyChanged (() => Highlighted);
			}
		}
		
		/// <summary>
		/// Same rule as eTask, applied to the comment flags.
		/// </summary>
		public bool eComment {
			get{
                return
                    (_taskEventData.executor != _taskEventData.scheduler)
                    && (
                        ((TaskEventData.executor == Galtetec.Core.GaltetecSingletone.Profile.id)
                    		&& (TaskEventData.notifications_eComment))
                        ||
                        ((TaskEventData.scheduler == Galtetec.Core.GaltetecSingletone.Profile.id)
                    		&& (TaskEventData.notifications_sComment)));
			}
			// Picks the flag to write by the profile's role, as the eTask setter does.
			set{
                if (TaskEventData.executor == Galtetec.Core.GaltetecSingletone.Profile.id)
                    TaskEventData.notifications_eComment = value;
                else if (TaskEventData.scheduler == Galtetec.Core.GaltetecSingletone.Profile.id)
                    TaskEventData.notifications_sComment = value;
				// Color and Highlighted also depend on eComment, so they are raised as well.
				RaisePropertyChanged (() => eComment);
				RaisePropertyChanged (() => Color);
				RaisePropertyChanged (() => Highlighted);
			}
		}
		
		public string Author
		{
			get{
				return _author;
			}
			set{
				_author = value;
				OnPropertyChanged ("Author");
			}
		}
		
		/// <summary>
		/// A task without recurrence returns time_begin as is. For a recurring task whose start has
		/// passed, the start moves to the next occurrence at the same time of day. A start still in
		/// the future is returned unchanged, and so is a passed start with an unrecognised
		/// recurrence string.
		/// </summary>
		public DateTime BeginDateTime
		{
			get {
                if(string.IsNullOrEmpty(TaskEventData.recurrence))
                    return GaltetecUtils.UnixTimeStampToDateTime(_taskEventData.time_begin);
                
                // TaskAndTime only holds the record and the time being adjusted.
                var timeCalc = new TaskAndTime()
				{
                    Task = TaskEventData,
                    AlarmTime = GaltetecUtils.UnixTimeStampToDateTime(TaskEventData.time_begin)
				};
				DateTime now = DateTime.Now;

                if (timeCalc.AlarmTime <= now)
                {
                    switch (timeCalc.Task.recurrence)
                    {
                        case "RRULE:FREQ=DAILY":
                            // If today's slot at the original time of day has passed, tomorrow is
                            // used. Example: start 09:00, now 10:30 gives tomorrow at 09:00; now
                            // 08:00 gives today at 09:00.
                            if (new DateTime(now.Year, now.Month, now.Day, timeCalc.AlarmTime.Hour, timeCalc.AlarmTime.Minute, timeCalc.AlarmTime.Second) < now)
                            {
                                // The time of day is taken from AlarmTime rather than now, so only
                                // the date part of now matters after this step.
                                now = now.AddDays(1);
                            }

                            timeCalc.AlarmTime = new DateTime(now.Year, now.Month, now.Day, timeCalc.AlarmTime.Hour, timeCalc.AlarmTime.Minute, timeCalc.AlarmTime.Second);

                            break;
						case "RRULE:FREQ=WEEKLY":
							// Uses the same today-or-tomorrow check as the daily case.
							// GetNextWeekday then counts from that day to the original start's
							// weekday, and its date is joined to the original time of day.
							if (new DateTime(now.Year, now.Month, now.Day, timeCalc.AlarmTime.Hour, timeCalc.AlarmTime.Minute, timeCalc.AlarmTime.Second) < now)
							{
								now = now.AddDays(1);
							}

                            DateTime nextWeekday = GaltetecUtils.GetNextWeekday(now, timeCalc.AlarmTime.DayOfWeek);

                            timeCalc.AlarmTime = new DateTime(nextWeekday.Year, nextWeekday.Month, nextWeekday.Day,
								timeCalc.AlarmTime.Hour, timeCalc.AlarmTime.Minute, timeCalc.AlarmTime.Second);
							break;

                        case "RRULE:FREQ=MONTHLY":
							// The day is clamped to the month length, so a task started on the
							// 31st falls on the 30th in April.
							DateTime resultM = new DateTime(now.Year, now.Month, Math.Min(timeCalc.AlarmTime.Day, DateTime.DaysInMonth(now.Year, now.Month)),
							                                    timeCalc.AlarmTime.Hour, timeCalc.AlarmTime.Minute, timeCalc.AlarmTime.Second);
							if (resultM < now)
							{
								// AddMonths clamps now's own day, so from 31 January it still
								// lands in February and the target day is clamped again there.
								DateTime nextMonth = now.AddMonths(1);
								resultM = new DateTime(nextMonth.Year, nextMonth.Month,
							Math.Min(timeCalc.AlarmTime.Day, DateTime.DaysInMonth(nextMonth.Year, nextMonth.Month)), timeCalc.AlarmTime.Hour, timeCalc.AlarmTime.Minute, timeCalc.AlarmTime.Second);
							}
							timeCalc.AlarmTime = resultM;
							break;
                        case "RRULE:FREQ=YEARLY":
							// The day is clamped to the month length, so a task started on 29 February
							// falls on the 28th in a non-leap year.
							DateTime resultY = new DateTime(now.Year, timeCalc.AlarmTime.Month, Math.Min(timeCalc.AlarmTime.Day, DateTime.DaysInMonth(now.Year, timeCalc.AlarmTime.Month)),
								timeCalc.AlarmTime.Hour, timeCalc.AlarmTime.Minute, timeCalc.AlarmTime.Second);
							if (resultY < now)
							{
								// Moves to next year with the same clamp, so a 29 February start
								// falls on the 28th unless next year is a leap year.
								resultY = new DateTime(now.AddYears(1).Year, timeCalc.AlarmTime.Month, Math.Min(timeCalc.AlarmTime.Day, DateTime.DaysInMonth(now.AddYears(1).Year, timeCalc.AlarmTime.Month)),
									timeCalc.AlarmTime.Hour, timeCalc.AlarmTime.Minute, timeCalc.AlarmTime.Second);
							}
							timeCalc.AlarmTime = resultY;
							break;
                    }
				}

				return timeCalc.AlarmTime;
			}
		}
		
		/// <summary>
		/// Unlike BeginDateTime, this is never moved for recurrence.
		/// </summary>
		public DateTime EndDateTime
		{
			get{
				return GaltetecUtils.UnixTimeStampToDateTime(_taskEventData.time_end);
			}
		}

        /// <summary>
        /// Maps the status (the group status in group mode) to a list section. new gives New. work
        /// and repeat give Periodic when recurrence has text and InWork otherwise. compl, dis_app
        /// and un_compl give Completed. Any other value gives InWork.
        /// </summary>
        public SectionType SectionType
        {
            get
            {
                var status = TaskEventData.status;
                if (_parent.IsGroup)
                    status = _groupStatus;

				switch (status) 
				{
					case Models.TaskStatus.@new:
						return SectionType.New;
					case Models.TaskStatus.work:
						case Models.TaskStatus.repeat:

                            if (string.IsNullOrWhiteSpace(_taskEventData.recurrence))
                                return SectionType.InWork;
                            return SectionType.Periodic;
					case Models.TaskStatus.compl:
					case Models.TaskStatus.dis_app:
					case  Models.TaskStatus.un_compl:
						return SectionType.Completed;

				}

				return SectionType.InWork;
            }
        }

        /// <summary>
        /// Same group-mode substitution as SectionType.
        /// </summary>
        public Models.TaskStatus Status
        {
            get
            {
                if (_parent.IsGroup)
                    return _groupStatus;
                return TaskEventData.status;
            }
        }

        /// <summary>
        /// Always uses the task's own status, even in group mode, unlike Status and SectionType. An
        /// unlisted status falls back to the work icon.
        /// </summary>
        public string ImagePath
        {
			get
			{
				switch (_taskEventData.status)
				{
					case Models.TaskStatus.@new:
                        return "res:task_new.png";
					case Models.TaskStatus.work:
					case Models.TaskStatus.repeat:
                        return "res:task_work.png";
					case Models.TaskStatus.compl:
                        return "res:task_success.png";
					case Models.TaskStatus.dis_app:
					case Models.TaskStatus.un_compl:
                        return "res:task_deleted.png";
				}
				return "res:task_work.png";
			}
        }

		/// <summary>
		/// groupStatus only matters while the parent is in group mode.
		/// </summary>
		public TaskWrapper(TaskEventData taskEventData, TasksViewModel parent, 
		                   string author, 
		                   Models.TaskStatus groupStatus = Models.TaskStatus.work)
		{
			_taskEventData = taskEventData;
            _parent = parent;
            _author = author;
			_groupStatus = groupStatus;
		}
		
		/// <summary>
		/// Each read builds a new command. The lambda reads TaskEventData when it runs, so it acts
		/// on whatever record is wrapped at that moment.
		/// </summary>
		public IMvxCommand DeleteCommand
		{
			get{
				return new MvxCommand(async () =>
				                      {
                                          _parent.DoDeleteOrRejectCommand(TaskEventData);
				                      });
			}
		}
		
		public IMvxCommand CompleteCommand
		{
			get{
				return new MvxCommand(() =>
                {
                    _parent.DoCompleteCommand(TaskEventData);
				});
			}
		}
		
		
		public IMvxCommand UncompleteCommand
		{
			get{
				return new MvxCommand(() =>
                {
                    _parent.DoUncompleteCommand(TaskEventData);
				});
			}
		}

		public IMvxCommand ApplyCommand
		{
			get{
				return new MvxCommand(() =>
			    {
                    _parent.DoAcceptCommand(TaskEventData);
				});
			}
		}

        public IMvxCommand RepeatCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    _parent.DoRepeatCommand(TaskEventData);
                });
            }
        }


        public IMvxCommand ResendCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    _parent.DoResendCommand(TaskEventData);
                });
            }
        }


        
        public IMvxCommand ArchiveCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    _parent.DoArchiveCommand(TaskEventData);
                });
            }
        }

        /// <summary>
        /// The branch is chosen when the property is read: IsLoadArchiveButton is checked first,
        /// then IsHideArchiveButton, else the command edits the task. The flags must be set before
        /// a view binds this.
        /// </summary>
        public IMvxCommand EditCommand
        {
            get
            {
                if (IsLoadArchiveButton)
                    return new MvxCommand(async () =>
                    {
                        await _parent.ShowArchive();
                    });

                if (IsHideArchiveButton)
                    return new MvxCommand(async () =>
                    {
                        await _parent.HideArchive();
                    });
                
                return new MvxCommand(() =>
                {
                    _parent.DoEditCommand(TaskEventData);
                });
            }
        }

        /// <summary>
        /// An archive task gets the Archive tag first. Otherwise a finished task (compl, un_compl
        /// or dis_app) whose last activity is at least 60 days old gets OldTask. For example,
        /// activity 61 days ago gives OldTask and activity 59 days ago gives an empty string.
        /// </summary>
        public string Tag
        {
	        get
	        {
		        if (TaskEventData.IsArchiveTask(TaskEventData.scheduler, TaskEventData.executor))
		        {
                    return Strings.Archive;
		        }
		        
		        // Both sides are Unix timestamps measured from UtcNow, so local time zone doesn't
		        // shift the 60-day cutoff.
		        if ((TaskEventData.status == Models.TaskStatus.compl ||
			        TaskEventData.status == Models.TaskStatus.un_compl ||
			        TaskEventData.status == Models.TaskStatus.dis_app) && (TaskEventData.time_activityTime <= GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow.AddDays(-60))))
		        {
                    return Strings.OldTask;
				}
				
				return "";
			}
        }
        
        /// <summary>
        /// async void, so callers can't await it or catch its exceptions.
        /// </summary>
        public async void MarkAsRead()
        {
	        await _parent.MarkAsRead(TaskEventData);
        }
        
        /// <summary>
        /// Raises every property because almost all of them are derived from this record.
        /// </summary>
        public TaskEventData TaskEventData
        {
            get => _taskEventData;
            set
            {
                _taskEventData = value;
                this.RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Checked by EditCommand only after IsLoadArchiveButton. Setting it raises no
        /// notification.
        /// </summary>
        public bool IsHideArchiveButton { get; set; }

		/// <summary>
		/// Raises the base class's notification, which bindings subscribe to.
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			RaisePropertyChanged(propertyName);
		}
	}
}
