/*
 * Takes the in-app "pushy.me" broadcast, which is not exported to other apps, and passes the
 * context and intent unchanged to PushHandlerService.HandleMessage.
 */
using Android.App;
using Android.Content;

namespace Galtetec.Droid.Push
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new[] { "pushy.me" })]
    public class PushyReceiver : BroadcastReceiver
    {
        public override async void OnReceive(Context context, Intent intent)
        {
            await PushHandlerService.HandleMessage(context, intent);
        }
    }
}
