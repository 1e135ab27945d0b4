/*
 * Schedules Android wake-up alarms that broadcast to AlarmReceiver, both for the signed-in user's
 * task reminders and for a daily report. SetAlarms first cancels every alarm tracked since the
 * last clear. It then reads the user's open tasks from the database and sends each reminder
 * through SetAlarm. SetAlarm keeps each pending intent in a static list and raises a static
 * counter, and ClearAllAlarms walks that list and resets the counter. The report alarm sits apart
 * under request code -1, so SetReportAlarm and CancelReportAlarm must build matching intents. The
 * list, counter and alarm manager are static, so all instances share them.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Icu.Util;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid;
using Galtetec.Core.Services;
using System.Linq;
using System.Threading.Tasks;
using Galtetec.Core.Helpers;
using Galtetec.Core;
using Galtetec.Core.Models;

namespace Galtetec.Droid
{
    /// <summary>
    /// Implements IAlarmService for Android; all reminders fire as broadcasts handled by
    /// AlarmReceiver.
    /// </summary>
    public class DroidAlarmService : IAlarmService
    {
        /// <summary>
        /// Holds every task reminder made by SetAlarm since the last ClearAllAlarms, so they can be
        /// cancelled together; the report alarm is never added here.
        /// </summary>
        public static List<PendingIntent> _pendingIntents = new List<PendingIntent>();

        /// <summary>
        /// Static and reassigned by each constructor; the public methods fetch it again from a
        /// context if it is null.
        /// </summary>
        public static AlarmManager _alarmManager;
        private Context _context;
        /// <summary>
        /// Written by SetReportAlarm but not read by CancelReportAlarm, which rebuilds an equal
        /// pending intent instead.
        /// </summary>
        private PendingIntent _reportIntent;

        /// <summary>
        /// Next PendingIntent request code for a task reminder; rises by one per SetAlarm call and
        /// goes back to 0 in ClearAllAlarms.
        /// </summary>
        static int _alarmsCounter = 0;
        public DroidAlarmService(Context context)
        {
            _alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
            _context = context;
        }

        /// <summary>
        /// Schedules one alarm at wakeUpAtTime; the requestCode argument is only stored as an
        /// extra, while the pending intent's own code comes from _alarmsCounter.
        /// </summary>
        public void SetAlarm(DateTime wakeUpAtTime, string title, string taskId, int requestCode, TaskEventData data, string recurrence = null)
        {
            if (_alarmManager == null)
            {
                _alarmManager = (AlarmManager)_context.GetSystemService(Context.AlarmService);
            }

            Intent intent = new Intent(_context, typeof(AlarmReceiver));
            intent.PutExtra("title", title);
            intent.PutExtra("taskId", taskId);
            intent.PutExtra("requestCode", requestCode);
            // Each alarm gets its own request code from _alarmsCounter. PendingIntent treats
            // intents that differ only in extras as the same, so a shared code would make every
            // alarm overwrite the previous one. The counter restarts at 0 in ClearAllAlarms, so
            // codes are only unique between clears. UpdateCurrent puts this alarm's extras on a
            // pending intent that an earlier run left under the same code.
            var pendingIntent = PendingIntent.GetBroadcast(_context, _alarmsCounter, intent, PendingIntentFlags.UpdateCurrent);
            _alarmsCounter++;
            _pendingIntents.Add(pendingIntent);

            // Converts the wake time to milliseconds since the Unix epoch in UTC, the unit
            // AlarmManager expects; for example 1970-01-01 00:00:01 UTC gives 1000.
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            _alarmManager.Set(AlarmType.RtcWakeup,
                              (long)(wakeUpAtTime.ToUniversalTime().Subtract(epoch).TotalMilliseconds),
                              pendingIntent);

        }

        /// <summary>
        /// Rebuilds all task reminders from the database; being async void, it returns to its
        /// caller at the first incomplete await and the caller cannot await the rest.
        /// </summary>
        public async void SetAlarms(ISyncService syncService)
        {

ILogService logService = Mvx.Resolve<ILogService>();
logService.Log("SetAlarms()");

            // Clearing first makes a rerun replace the old reminders rather than add to them, and
            // restarts request codes at 0.
            ClearAllAlarms();

            var conn = await Mvx.Resolve<IDatabaseService>().GetConnection();

            // Both values use the same timestamp unit as time_begin, so the query and the loop can
            // compare them directly; taskRemindTime is now plus the reminder lead in minutes.
            var currentTime = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow);
            var taskRemindTime = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow.AddMinutes(GaltetecSingletone.TaskReminderTime));

            // Non-recurring tasks of the current profile that start in the future and are in work,
            // new or repeat status, earliest first, capped at 10.
            var taskAlarms = await conn.Table<TaskEventData>().OrderBy(t => t.time_begin).Where(
                    t => (t.recurrence == null
                    || t.recurrence == "")
                    && t.executor == GaltetecSingletone.Profile.id
                    && t.time_begin > currentTime
                    &&
                        (t.status == Core.Models.TaskStatus.work
                        || t.status == Core.Models.TaskStatus.@new
                        || t.status == Core.Models.TaskStatus.repeat)
                ).Take(10).ToListAsync();

            foreach (var task in taskAlarms)
            {
                // The early reminder is set only if it still lies in the future; with a 15-minute
                // lead, a task starting in 10 minutes gets no early reminder.
                if (task.time_begin > taskRemindTime)
                {
                    SetAlarm(GaltetecUtils.UnixTimeStampToDateTime(task.time_begin)
                             .AddMinutes(-GaltetecSingletone.TaskReminderTime),
                             task.title, task.id, 0, task);

logService.Log("SetAlarm to " + GaltetecUtils.UnixTimeStampToDateTime(task.time_begin)
                   .AddMinutes(-GaltetecSingletone.TaskReminderTime)
                   + " " + task.title);
                }
                // The start-time alarm is independent of the early one, so a task can get both,
                // one or neither.
                if (GaltetecSingletone.TaskReminderWhenTaskStarted)
                {
                    SetAlarm(GaltetecUtils.UnixTimeStampToDateTime(task.time_begin), task.title, task.id, 0, task);

logService.Log("SetAlarm to " + GaltetecUtils.UnixTimeStampToDateTime(task.time_begin)
                   + " " + task.title);
                }
            }

            // Recurring tasks are read with no time filter, order or cap, because their stored
            // time_begin may be long past and is moved forward below.
            var tasksToProlongate = await conn.Table<TaskEventData>().Where(
                t => t.recurrence != null
                    && t.recurrence != ""
                    && t.executor == GaltetecSingletone.Profile.id
                    &&
                        (t.status == Core.Models.TaskStatus.work
                        || t.status == Core.Models.TaskStatus.@new
                        || t.status == Core.Models.TaskStatus.repeat)
                ).ToListAsync();

            // Each task starts from its stored first occurrence; AlarmTime is then shifted to the
            // next occurrence without touching the task itself.
            var reccuredTasks = tasksToProlongate.Select(
                t => new TaskAndTime { Task = t, AlarmTime = GaltetecUtils.UnixTimeStampToDateTime(t.time_begin) }).ToList();

            foreach (var task in reccuredTasks)
            {
                // Measuring against now plus the lead picks an occurrence whose reminder has not
                // yet passed.
                var remindNow = DateTime.Now.AddMinutes(GaltetecSingletone.TaskReminderTime);
                // A stored time still after remindNow is kept as is; only past occurrences are
                // moved forward.
                if (task.AlarmTime <= remindNow)
                {
                    switch (task.Task.recurrence)
                    {
                        // Keeps the stored time of day on today's date, or tomorrow's if that has
                        // passed; with remindNow at 10:00 and a 09:30 task, the result is 09:30
                        // tomorrow.
                        case Recurrence.Consts.RRULE_DAILY:
                            var today = remindNow;
                            if (new DateTime(today.Year, today.Month, today.Day, task.AlarmTime.Hour, task.AlarmTime.Minute, task.AlarmTime.Second) < today)
                            {
                                today = today.AddDays(1);
                            }

                            task.AlarmTime = new DateTime(today.Year, today.Month, today.Day, task.AlarmTime.Hour, task.AlarmTime.Minute, task.AlarmTime.Second);
                            break;

                        // Moves to the next day if today's time has passed, then asks
                        // GetNextWeekday for the stored weekday from that date.
                        case Recurrence.Consts.RRULE_WEEKLY:
                            var todayW = remindNow;
                            if (new DateTime(todayW.Year, todayW.Month, todayW.Day, task.AlarmTime.Hour, task.AlarmTime.Minute, task.AlarmTime.Second) < todayW)
                            {
                                todayW = todayW.AddDays(1);
                            }
                            var nextWeekday = GaltetecUtils.GetNextWeekday(todayW, task.AlarmTime.DayOfWeek);
                            task.AlarmTime = new DateTime(nextWeekday.Year, nextWeekday.Month, nextWeekday.Day, task.AlarmTime.Hour, task.AlarmTime.Minute, task.AlarmTime.Second);
                            break;

                        case Recurrence.Consts.RRULE_MONTHLY:
                            var monthToday = remindNow;
                            // Reuses the stored day of month, clamped to the month's length, so
                            // 31 falls on the 30th in a 30-day month.
                            var nextMonth = new DateTime(monthToday.Year, monthToday.Month, Math.Min(task.AlarmTime.Day, DateTime.DaysInMonth(monthToday.Year, monthToday.Month)), task.AlarmTime.Hour,
                                                         task.AlarmTime.Minute, task.AlarmTime.Second);
                            
                            // If this month's date is already past, the same day and time next
                            // month is used; with remindNow on 20 March and day 15, the result is
                            // 15 April.
                            if (nextMonth < monthToday)
                            {
                                nextMonth = new DateTime(monthToday.AddMonths(1).Year, monthToday.AddMonths(1).Month, Math.Min(task.AlarmTime.Day, DateTime.DaysInMonth(monthToday.AddMonths(1).Year, monthToday.AddMonths(1).Month)), task.AlarmTime.Hour,
                                                         task.AlarmTime.Minute, task.AlarmTime.Second);
                            }
                            task.AlarmTime = nextMonth;
                            break;

                        case Recurrence.Consts.RRULE_YEARLY:
                            var yearToday = remindNow;
                            // The day is clamped to the month's length, so a stored 29 February
                            // falls on the 28th in a year that is not a leap year.
                            var nextYear = new DateTime(yearToday.Year, task.AlarmTime.Month, Math.Min(task.AlarmTime.Day, DateTime.DaysInMonth(yearToday.Year, task.AlarmTime.Month)), task.AlarmTime.Hour,
                                                    task.AlarmTime.Minute, task.AlarmTime.Second);
                            // Same idea as the monthly case, but it keeps the stored month and
                            // falls back to the following year.
                            if (nextYear < yearToday)
                            {
                                nextYear = new DateTime(yearToday.AddYears(1).Year, task.AlarmTime.Month, Math.Min(task.AlarmTime.Day, DateTime.DaysInMonth(yearToday.AddYears(1).Year, task.AlarmTime.Month)), task.AlarmTime.Hour,
                                                    task.AlarmTime.Minute, task.AlarmTime.Second);
                            }
                            task.AlarmTime = nextYear;
                            break;
                    }
                }
            }

            if (reccuredTasks.Any())
            {
                // Only the five nearest occurrences get reminders, each set the lead time ahead
                // and stored with requestCode 1 as an extra.
                foreach (var task in reccuredTasks.OrderBy(t => t.AlarmTime).Take(5))
                {
                    SetAlarm(task.AlarmTime.AddMinutes(-GaltetecSingletone.TaskReminderTime),
                             task.Task.title, task.Task.id, 1, task.Task);

logService.Log("SetAlarm to " + task.AlarmTime.AddMinutes(-GaltetecSingletone.TaskReminderTime)
                           + " " + task.Task.title);
                }
            }

            // The start-time pass rebuilds the pairs from the stored times, because the first pass
            // shifted them against now plus the lead. Measured from now, an occurrence whose
            // reminder has passed but whose start has not keeps today's start.
            if (GaltetecSingletone.TaskReminderWhenTaskStarted)
            {
                reccuredTasks = tasksToProlongate.Select(
                    t => new TaskAndTime { Task = t, AlarmTime = GaltetecUtils.UnixTimeStampToDateTime(t.time_begin) }).ToList();
                foreach (var task in reccuredTasks)
                {
                    // Read per task, so the reference time can move slightly during the loop.
                    var now = DateTime.Now;
                    if (task.AlarmTime <= now)
                    {
                        switch (task.Task.recurrence)
                        {
                            case Recurrence.Consts.RRULE_DAILY:
                                var today = now;
                                if (new DateTime(today.Year, today.Month, today.Day, task.AlarmTime.Hour, task.AlarmTime.Minute, task.AlarmTime.Second) < today)
                                {
                                    today = today.AddDays(1);
                                }

                                task.AlarmTime = new DateTime(today.Year, today.Month, today.Day, task.AlarmTime.Hour, task.AlarmTime.Minute, task.AlarmTime.Second);
                                break;

                            case Recurrence.Consts.RRULE_WEEKLY:
                                var todayW = now;
                                if (new DateTime(todayW.Year, todayW.Month, todayW.Day, task.AlarmTime.Hour, task.AlarmTime.Minute, task.AlarmTime.Second) < todayW)
                                {
                                    todayW = todayW.AddDays(1);
                                }
                                var nextWeekday = GaltetecUtils.GetNextWeekday(todayW, task.AlarmTime.DayOfWeek);
                                task.AlarmTime = new DateTime(nextWeekday.Year, nextWeekday.Month, nextWeekday.Day, task.AlarmTime.Hour, task.AlarmTime.Minute, task.AlarmTime.Second);
                                break;

                            case Recurrence.Consts.RRULE_MONTHLY:
                                var monthToday = now;
                                var nextMonth = new DateTime(monthToday.Year, monthToday.Month, Math.Min(task.AlarmTime.Day, DateTime.DaysInMonth(monthToday.Year, monthToday.Month)), task.AlarmTime.Hour,
                                                             task.AlarmTime.Minute, task.AlarmTime.Second);
                                if (nextMonth < monthToday)
                                {
                                    nextMonth = new DateTime(monthToday.AddMonths(1).Year, monthToday.AddMonths(1).Month, Math.Min(task.AlarmTime.Day, DateTime.DaysInMonth(monthToday.AddMonths(1).Year, monthToday.AddMonths(1).Month)), task.AlarmTime.Hour,
                                                             task.AlarmTime.Minute, task.AlarmTime.Second);
                                }
                                task.AlarmTime = nextMonth;
                                break;

                            case Recurrence.Consts.RRULE_YEARLY:
                                var yearToday = now;
                                var nextYear = new DateTime(yearToday.Year, task.AlarmTime.Month, Math.Min(task.AlarmTime.Day, DateTime.DaysInMonth(yearToday.Year, task.AlarmTime.Month)), task.AlarmTime.Hour,
                                                        task.AlarmTime.Minute, task.AlarmTime.Second);
                                if (nextYear < yearToday)
                                {
                                    nextYear = new DateTime(yearToday.AddYears(1).Year, task.AlarmTime.Month, Math.Min(task.AlarmTime.Day, DateTime.DaysInMonth(yearToday.AddYears(1).Year, task.AlarmTime.Month)), task.AlarmTime.Hour,
                                                        task.AlarmTime.Minute, task.AlarmTime.Second);
                                }
                                task.AlarmTime = nextYear;
                                break;
                        }
                    }
                }

                if (reccuredTasks.Any())
                {
                    foreach (var task in reccuredTasks.OrderBy(t => t.AlarmTime).Take(5))
                    {
                        // Fires at the occurrence's start itself, with no lead subtracted.
                        SetAlarm(task.AlarmTime, task.Task.title, task.Task.id, 1, task.Task);

logService.Log("SetAlarm to " + task.AlarmTime
                                   + " " + task.Task.title);
                    }
                }
            }
        }

        /// <summary>
        /// Sets a daily repeating report alarm starting at wakeUpAtTime; it is not put in
        /// _pendingIntents, so ClearAllAlarms leaves it running.
        /// </summary>
        public void SetReportAlarm(DateTime wakeUpAtTime)
        {
            if (_alarmManager == null)
            {
                _alarmManager = (AlarmManager)_context.GetSystemService(Context.AlarmService);
            }
			Intent intent = new Intent(_context, typeof(AlarmReceiver));
            intent.PutExtra("AlarmType", "DailyReport");
			// Request code -1 keeps this pending intent apart from task reminders, whose codes
			// count up from 0.
			_reportIntent = PendingIntent.GetBroadcast(_context, -1, intent, 0);
			DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			var triggerTime = (long) (wakeUpAtTime.ToUniversalTime().Subtract(epoch).TotalMilliseconds);
            // 24 × 60 × 60 × 1000 = 86,400,000 ms, one day.
            int repeat_time = 24 * 60 * 60 * 1000;
            _alarmManager.SetRepeating(AlarmType.RtcWakeup, triggerTime, repeat_time, _reportIntent);
        }

        /// <summary>
        /// Rebuilds a pending intent with the same receiver and request code -1 as SetReportAlarm.
        /// PendingIntent matching ignores extras but uses these, so it finds the report alarm and
        /// Cancel removes it.
        /// </summary>
        public void CancelReportAlarm()
        {
			if (_alarmManager == null)
			{
				_alarmManager = (AlarmManager)_context.GetSystemService(Context.AlarmService);
			}
            Intent intent = new Intent(_context, typeof(AlarmReceiver));
            intent.PutExtra("AlarmType", "DailyReport");
			var pendingIntent = PendingIntent.GetBroadcast(_context, -1, intent, 0);
			_alarmManager.Cancel(pendingIntent);
        }

        /// <summary>
        /// Removes each tracked alarm from AlarmManager and also cancels the pending intent itself,
        /// then empties the list and resets the counter so codes start at 0 again.
        /// </summary>
        public void ClearAllAlarms()
        {
            foreach (var pendingIntent in _pendingIntents)
            {
                _alarmManager.Cancel(pendingIntent);
                pendingIntent.Cancel();

            }
            _pendingIntents.Clear();
            _alarmsCounter = 0;
        }

        /// <summary>
        /// Cancels the AlarmReceiver alarm under request code 0, which is the first reminder
        /// SetAlarm makes after a clear, since extras take no part in matching. It resolves the
        /// application context through MvvmCross rather than using _context.
        /// </summary>
        public void CancelAlarm()
        {
            Context context = Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext;
            if (_alarmManager == null)
            {
                _alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
            }
            Intent intent = new Intent(context, typeof(AlarmReceiver));
            var pendingIntent = PendingIntent.GetBroadcast(context, 0, intent, 0);
            _alarmManager.Cancel(pendingIntent);
        }
    }
}
