/*
 * Runs when an alarm broadcast arrives. It holds a partial wake lock, initializes MvvmCross and
 * re-registers alarms through the sync service. It then either posts a daily-report notification
 * built from local task counts, or hands a task alarm to PushHandlerService.Notify. SetAlarm and
 * CancelAlarm build the same broadcast PendingIntent (this receiver type, request code 0), so a
 * cancel matches what a set registered.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Media;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Views;
using Android.OS;
using Galtetec.Core;
using Galtetec.Core.Models;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels;
using MvvmCross.Droid.Platform;
using Galtetec.Droid.Push;

namespace Galtetec.Droid
{
    [BroadcastReceiver]
    class AlarmReceiver : BroadcastReceiver
    {
        private static int _notificationCounter;

        /// <summary>
        /// Because the method is async void, the finally block runs only after every await below
        /// has completed. The wake lock therefore covers the whole sync and notification work, not
        /// just the synchronous start.
        /// </summary>
        public override async void OnReceive(Context context, Intent intent)
        {
            var pm = (PowerManager)context.GetSystemService(Context.PowerService);
            var wl = pm.NewWakeLock(WakeLockFlags.Partial, "NotificationReceiver");
            wl.Acquire();
            try
            {
                // Mvx.Resolve calls below depend on the setup being initialized, and a broadcast
                // can arrive in a process where no activity has run it yet.
                MvxAndroidSetupSingleton.EnsureSingletonAvailable(context).EnsureInitialized();

                var syncService = Mvx.Resolve<ISyncService>();

                // Alarms are re-registered on every receipt, before either branch runs, so a
                // failure here skips the notification.
                await syncService.SetAlarms();

                var request = MvxViewModelRequest<HomeViewModel>.GetDefaultRequest();
                var alarmType = intent.GetStringExtra("AlarmType");

                var translator = Mvx.Resolve<IMvxAndroidViewModelRequestTranslator>();

                string messageTitle = "Galtetec";
                string messageText = "";
                string taskId = "";

                var notificationID = 0;

                // Any other value, including null or empty, falls through to the task-alarm
                // branch.
                if (!string.IsNullOrEmpty(alarmType) && alarmType == "DailyReport")
                {
                    Intent activityIntent = translator.GetIntentFor(request);

                    // A fixed id makes each new daily report replace the previous one instead of
                    // stacking.
                    notificationID = -1;

                    var database = Mvx.Resolve<IDatabaseService>();

                    var db = await database.GetConnection();

                    // Counts every stored task of the current profile's executor with status
                    // compl. No date condition is applied here.
                    var todayTasksCompleted =
                         await
                         db.Table<TaskEventData>()
                           .Where(
                                t => (t.executor == GaltetecSingletone.Profile.id) &&
                                     (t.status == Galtetec.Core.Models.TaskStatus.compl))
                           .CountAsync();
                    var todayTasksTotal =
                        await
                        db.Table<TaskEventData>()
                          .Where(
                               t => (t.executor == GaltetecSingletone.Profile.id) &&
                                    (t.status == Galtetec.Core.Models.TaskStatus.@new))
                          .CountAsync();

                     // Placeholder {0} receives the count of tasks with status new and {1} the
                     // completed count, e.g. 3 new and 5 done gives args (3, 5).
                     messageText = string.Format(context.Resources.GetString(Resource.String.push_daily_report_text), todayTasksTotal, todayTasksCompleted);
                     // Request code -1 with UpdateCurrent reuses a matching pending intent and
                     // replaces its extras.
                     var pendingIntent = PendingIntent.GetActivity(context, -1, activityIntent, PendingIntentFlags.UpdateCurrent);
            
                    // The icon passed here is overwritten two lines down. AutoCancel removes the
                    // notification once it is tapped.
                    var notification = new Notification(Android.Resource.Drawable.SymActionEmail, messageTitle);
                    notification.Flags = NotificationFlags.ShowLights | NotificationFlags.AutoCancel;
                    notification.Sound = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
                    notification.Icon = Resource.Drawable.galtetec_transparent;
                    notification.SetLatestEventInfo(context, messageTitle, messageText, pendingIntent);
            
                    var notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
                    notificationManager.Notify(notificationID, notification);    
                }
                else
                {
                    // assume it has task contained 
                    var content = intent.GetStringExtra("title");
                    taskId = intent.GetStringExtra("taskId");
                    // A missing "title" extra formats as an empty string after the prefix.
                    messageText = string.Format("{0}: {1}", context.Resources.GetString(Resource.String.push_alarm_text_prefix), content);
                    await PushHandlerService.Notify(syncService, context, "alarm", taskId, "false", "", messageTitle, content, messageText);
                }
            }
            finally
            {
                // Released on every path, so an exception above does not leave the CPU awake.
                wl.Release();
            }
        }


        /// <summary>
        /// AlarmManager.Cancel matches by intent equality (component, action, data), not extras.
        /// This intent therefore cancels the alarm SetAlarm registered.
        /// </summary>
        public void CancelAlarm(Context context)
        {
            var i = new Intent(context, GetType());
            var pi = PendingIntent.GetBroadcast(context, 0, i, 0);
            var am = (AlarmManager)context.GetSystemService(Android.Content.Context.AlarmService);
            am.Cancel(pi);

        }

        /// <summary>
        /// alertTime is converted to UTC milliseconds since the Unix epoch for RtcWakeup. A
        /// DateTime of kind Unspecified is treated as local. For example, 00:00:10 UTC on 1 Jan
        /// 1970 gives 10000. The alarm then repeats roughly every 60000 ms, and Android may batch
        /// it.
        /// </summary>
        public void SetAlarm(Context context, DateTime alertTime)
        {
            var alarm = (AlarmManager)context.GetSystemService(Context.AlarmService);
            var intent = new Intent(context, GetType());
            var pendingIntent = PendingIntent.GetBroadcast(context, 0, intent, 0);

            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            alarm.SetInexactRepeating(AlarmType.RtcWakeup, (long)(alertTime.ToUniversalTime() - epoch).TotalMilliseconds, 1000 * 60, pendingIntent);

        }
    }
}
