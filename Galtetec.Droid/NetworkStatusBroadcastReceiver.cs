/*
 * Raises ConnectionStatusChanged with empty args for each broadcast it receives. Subscribers must
 * query network state themselves.
 */
using System;
using Android.Content;

namespace Galtetec.Droid
{
    [BroadcastReceiver]
    public class NetworkStatusBroadcastReceiver : BroadcastReceiver
    {
        public event EventHandler ConnectionStatusChanged;
        
        public override void OnReceive(Context context, Intent intent)
        {
            ConnectionStatusChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
