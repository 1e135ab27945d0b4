/*
 * Android sync adapter that reports sync progress through broadcasts. RequestSync asks the system
 * for a sync run, and the system then calls OnPerformSync. OnPerformSync broadcasts the
 * SYNC_STATUS_CHANGED action with sync_status SYNC_STARTED, then calls Sync. Sync broadcasts the
 * same action with SYNC_FINISHED.
 */
using Android.Accounts;
using Android.App;
using Android.Content;
using Android.OS;
using System;
using Galtetec.Droid.Views;

namespace Galtetec.Droid.Services
{
    public class SyncAdapter : AbstractThreadedSyncAdapter
    {

        ContentResolver _contentResolver;

        public event EventHandler<EventArgs> SyncCompleted = delegate { };

        public SyncAdapter(Context context, bool autoInitialize) : base(context, autoInitialize)
        {
            _contentResolver = context.ContentResolver;
        }

        public SyncAdapter(Context context, bool autoInitialize, bool allowParallelSyncs) : base(context, autoInitialize, allowParallelSyncs)
        {
            _contentResolver = context.ContentResolver;
        }

        public async override void OnPerformSync(Account account, Bundle extras, string authority, ContentProviderClient provider, SyncResult syncResult)
        {
            // Receivers tell start from finish by the sync_status extra, since both broadcasts use
            // the same action string.
            var syncIntent = new Intent("SYNC_STATUS_CHANGED");
            syncIntent.PutExtra("sync_status", "SYNC_STARTED");
            Context.SendBroadcast(syncIntent);
            Sync(Context);
            return;
        }

        public static async void Sync(Context context)
        {
            var syncIntent = new Intent("SYNC_STATUS_CHANGED");
            syncIntent.PutExtra("sync_status", "SYNC_FINISHED");
            context.SendBroadcast(syncIntent);
            return;
        }

        /// <summary>
        /// Requests a sync for the account and authority held by HomeView. The force and expedited
        /// flags ask the system to run it at once rather than wait for its own scheduling.
        /// </summary>
        public static void RequestSync()
        {
            var bundle = new Bundle();
            bundle.PutBoolean("force", true);
            bundle.PutBoolean("expedited", true);
            ContentResolver.RequestSync(HomeView._account,
                                        HomeView.AUTHORITY,
                                        bundle);
        }
    }
}
