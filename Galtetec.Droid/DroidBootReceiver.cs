/*
 * When the device finishes booting, starts AlarmService through the application context, so the
 * work outlives this short-lived receiver.
 */
using Android.App;
using Android.Content;
using Android.Util;

namespace Galtetec.Droid
{
    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new[] { Intent.ActionBootCompleted })]
    public class DroidBootReceiver : BroadcastReceiver
    {
        public override async void OnReceive(Context context, Intent intent)
        {
            Log.Debug("GALTETEC", "android.intent.action.BOOT_COMPLETED");

            // Guards against explicit broadcasts with other actions reaching this receiver.
            if (intent.Action == Intent.ActionBootCompleted)
            {
                Log.Debug("GALTETEC", "intent.Action == Intent.ActionBootCompleted");

                context.ApplicationContext.StartService(new Intent(context, typeof(AlarmService)));
            }
        }
    }
}
