using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Support.V4.App;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Platform;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using PushSharp.Client;
using PushSharp.Client.MonoForAndroid;
using Galtetec.Core;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels;
using Galtetec.Droid.Helpers;
using Galtetec.Droid.Services;
using TaskStatus = Galtetec.Core.Models.TaskStatus;

namespace Galtetec.Droid.Push
{
    /// <summary>
    /// Turns pushes and task alarms into notifications. A tap opens HomeView with the event's
    /// extras; the action buttons go to NotificatonActionBroadcastReceiver.
    /// </summary>
    [Service]
    public class PushHandlerService : PushHandlerServiceBase
    {
        private static readonly List<int> _notificationIds = new List<int>();
        private static int _notificationCounter;

        public PushHandlerService() : base(PushConstants.ProjectNumber)
        {
        }

        protected override void OnRegistered(Context context, string registrationId)
        {
            DroidPushService.RegisterOnBackendServer(context, registrationId);
        }

        protected override void OnUnRegistered(Context context, string registrationId)
        {
            GaltetecSingletone.IsPushRegistered = false;
        }

        protected override async void OnMessage(Context context, Intent intent)
        {
            await HandleMessage(context, intent);
        }

        protected override bool OnRecoverableError(Context context, string errorId)
        {
            return true;
        }

        protected override void OnError(Context context, string errorId)
        {
            Reporting.SendCrashReport("Push error: " + errorId, "");
        }

        /// <summary>
        /// A push means the server has new events: the next sync must run, listeners hear of it,
        /// and the user gets a notification.
        /// </summary>
        public static async Task HandleMessage(Context context, Intent intent)
        {
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(context).EnsureInitialized();

            var text = intent.GetStringExtra("text");
            GaltetecSingletone.NeedSync = true;
            GaltetecService.OnPushEvent(text);

            await Notify(Mvx.Resolve<ISyncService>(), context, intent.GetStringExtra("eventType"), intent.GetStringExtra("id"),
                intent.GetStringExtra("self"), intent.GetStringExtra("addinfo"), intent.GetStringExtra("title"), intent.GetStringExtra("content"), text);
        }

        /// <summary>
        /// For a task the current user executes, the notification offers the task's two actions
        /// (TaskViewModel.DoAction: accept or reject a new task, complete a task in work).
        /// </summary>
        public static async Task Notify(ISyncService syncService, Context context, string eventType, string id, string self, string addinfo, string title, string content, string text)
        {
            var notifId = ++_notificationCounter;

            // A fresh HomeView gets the values through HomeViewModel.Init; a running one reads the
            // extras in OnNewIntent.
            var request = MvxViewModelRequest<HomeViewModel>.GetDefaultRequest();
            request.ParameterValues = new Dictionary<string, string> { { "self", self }, { "eventType", eventType }, { "id", id }, { "addinfo", addinfo } };
            var intent = Mvx.Resolve<IMvxAndroidViewModelRequestTranslator>().GetIntentFor(request);
            intent.AddFlags(ActivityFlags.SingleTop);
            intent.PutExtra("eventType", eventType);
            intent.PutExtra("id", id);
            intent.PutExtra("self", self);
            intent.PutExtra("addinfo", addinfo);

            var builder = new NotificationCompat.Builder(context)
                .SetSmallIcon(Resource.Drawable.galtetec_transparent)
                .SetContentTitle(title)
                .SetContentText(text)
                .SetAutoCancel(true)
                .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
                .SetContentIntent(PendingIntent.GetActivity(context, notifId, intent, PendingIntentFlags.UpdateCurrent));

            var task = string.IsNullOrEmpty(id) ? null : await syncService.GetTaskById(id);
            if (task != null && task.executor == GaltetecSingletone.Profile?.id)
            {
                if (task.status == TaskStatus.@new)
                {
                    builder.AddAction(0, context.GetString(Resource.String.push_accept), ActionIntent(context, notifId, eventType, id, "positive"));
                    builder.AddAction(0, context.GetString(Resource.String.push_reject), ActionIntent(context, notifId, eventType, id, "negative"));
                }
                else if (task.status == TaskStatus.work)
                {
                    builder.AddAction(0, context.GetString(Resource.String.push_complete), ActionIntent(context, notifId, eventType, id, "positive"));
                }
            }

            NotificationManagerCompat.From(context).Notify(notifId, builder.Build());
            _notificationIds.Add(notifId);
        }

        private static PendingIntent ActionIntent(Context context, int notifId, string eventType, string id, string action)
        {
            var intent = new Intent(context, typeof(NotificatonActionBroadcastReceiver));
            intent.PutExtra("notifId", notifId);
            intent.PutExtra("eventType", eventType);
            intent.PutExtra("id", id);
            intent.PutExtra("action", action);
            // One request code per notification and action, so each button keeps its own extras.
            return PendingIntent.GetBroadcast(context, notifId * 2 + (action == "positive" ? 0 : 1), intent, PendingIntentFlags.UpdateCurrent);
        }

        public static void RemoveNotification(int notificationId)
        {
            _notificationIds.Remove(notificationId);
        }

        public static void RemoveAllNotifications(Context context)
        {
            NotificationManagerCompat.From(context).CancelAll();
            _notificationIds.Clear();
        }
    }
}
