/*
 * Declares the receiver for GCM message, registration and retry intents. Only senders holding the
 * C2DM SEND permission reach it, and only in the app's package category. All handling comes from
 * the PushSharp base class typed with PushHandlerService.
 */
using Android.App;
using Android.Content;
using PushSharp.Client;
using PushSharp.Client.MonoForAndroid;

namespace Galtetec.Droid.Push
{
    [BroadcastReceiver(Permission = "com.google.android.c2dm.permission.SEND")]
    [IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" }, Categories = new[] { "com.weldenor.galtetec" })]
    [IntentFilter(new[] { "com.google.android.c2dm.intent.REGISTRATION" }, Categories = new[] { "com.weldenor.galtetec" })]
    [IntentFilter(new[] { "com.google.android.gcm.intent.RETRY" }, Categories = new[] { "com.weldenor.galtetec" })]
    public class PushReceiver : PushHandlerBroadcastReceiverBase<PushHandlerService>
    {
    }
}
