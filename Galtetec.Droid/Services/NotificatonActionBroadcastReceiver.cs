/*
 * Handles a tap on a notification action button. It keeps the broadcast alive with GoAsync, raises
 * ActionClicked and makes sure MvvmCross is set up, since the process may have started only for
 * this broadcast. It syncs if a sync is pending, then dismisses the notification. If the intent
 * names an event and a known task, it loads that task's view model and runs its positive or
 * negative action. Finish is called in finally, so it also runs after the early returns.
 */
using System;
using Android.App;
using Android.Content;
using Android.Support.V4.App;
using Android.Util;
using Android.Widget;
using MvvmCross;
using MvvmCross.Droid.Platform;
using MvvmCross.Platform;
using Galtetec.Core;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels;
using Galtetec.Droid.Helpers;
using Galtetec.Droid.Push;

namespace Galtetec.Droid.Services
{
    [BroadcastReceiver(Enabled = true)]
    public class NotificatonActionBroadcastReceiver : BroadcastReceiver
    {
        public event EventHandler ActionClicked;

        public override async void OnReceive(Context context, Intent intent)
        {
            // The broadcast stays open until Finish, so the process is kept for the awaited work.
            var pendingResult = GoAsync();
            try
            {
                ActionClicked?.Invoke(this, EventArgs.Empty);

                MvxAndroidSetupSingleton.EnsureSingletonAvailable(context);
                await MvxAndroidSetupSingletonUtility.SafeEnsureInitialized();

                Log.Debug("GALTETEC", intent.GetStringExtra("id"));

                var syncService = Mvx.Resolve<ISyncService>();
                if (GaltetecSingletone.NeedSync)
                {
                    await syncService.Sync(false, false);
                }

                var eventType = intent.GetStringExtra("eventType");
                // -1 marks a missing "notifId" extra; 0 is still a valid notification id.
                var notificationId = intent.GetIntExtra("notifId", -1);
                if (notificationId >= 0)
                {
                    NotificationManagerCompat.From(context).Cancel(notificationId);
                    PushHandlerService.RemoveNotification(notificationId);
                }

                // Without an eventType the tap only dismisses the notification.
                if (string.IsNullOrEmpty(eventType))
                    return;

                var id = intent.GetStringExtra("id");
                var action = intent.GetStringExtra("action");

                var task = await syncService.GetTaskById(id);
                // A task id that sync does not know ends the handler without running any action.
                if (task == null)
                    return;

                var vm = new GenericTaskViewModel(syncService);
                await vm.Init(id);
                await vm.LoadData();

                // Only the exact string "positive" runs the positive action; any other value, null
                // included, runs the negative one.
                if (action == "positive")
                {
                    await vm.DoAction(TaskActions.Positive);
                }
                else
                {
                    await vm.DoAction(TaskActions.Negative);
                }
            }
            finally
            {
                pendingResult.Finish();
            }
        }
    }
}
