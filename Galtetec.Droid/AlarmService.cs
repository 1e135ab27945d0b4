/*
 * Restores the saved login token and profile from shared preferences into the GaltetecSingletone
 * statics each time the service is started. It then builds the alarm and sync services and
 * schedules alarms, adding a daily report alarm when the profile asks for one. Because
 * base.OnStartCommand is not called, OnHandleIntent never receives the intent, so all of this work
 * runs in OnStartCommand on the calling thread. Errors are logged instead of thrown.
 */
using System;

using Android.App;

using Android.Content;
using Android.Util;
using Galtetec.Core;
using Galtetec.Core.Models;
using Galtetec.Core.Services;

using Newtonsoft.Json;

namespace Galtetec.Droid
{
    [Service]
    public class AlarmService : IntentService
    {
        protected override void OnHandleIntent(Intent intent)
        {
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {

            try
            {
                Log.Debug("GALTETEC", "OnStartCommand");

                var sharedPreferenceManager = new DroidSharedPreferenceManager(ApplicationContext);

                Log.Debug("GALTETEC", "sharedPreferenceManager");

                string token = sharedPreferenceManager.ReadString("token");
                
                // The token must be restored before the services below are built. With no stored
                // token, nothing is scheduled, yet the service still stays sticky.
                if (token != null)
                {
                    GaltetecSingletone.Token = token;
                    // Profile is set only when an initMe JSON string was stored; otherwise it
                    // keeps whatever value it already had.
                    var initMe = sharedPreferenceManager.ReadString("initMe");

                    if (initMe != null)
                        GaltetecSingletone.Profile = JsonConvert.DeserializeObject<ProfileResult>(initMe);
                }
                else
                {
                    return StartCommandResult.Sticky;
                }
                Log.Debug("GALTETEC", "new DroidAlarmManager");

                var alarmManager = new DroidAlarmService(ApplicationContext);

                Log.Debug("GALTETEC", "new SyncService");

                // The same preference manager and alarm service instances are shared with the sync
                // service, which SetAlarms then receives.
                var syncService = new SqlSyncService(new GaltetecService(), sharedPreferenceManager, alarmManager);

                Log.Debug("GALTETEC", "GetTasks");

                alarmManager.SetAlarms(syncService);

                Log.Debug("GALTETEC", "return StartCommandResult.Sticky;");

                // If Profile was never restored this throws, and the catch below logs it, so the
                // report alarm is skipped with the error in the log.
                if (GaltetecSingletone.Profile.profile.dailyLocalNotification)
                {
                    alarmManager.SetReportAlarm(GaltetecSingletone.NextReportDateTime);
                }

            }
            catch (Exception ex)
            {
                Log.Error("GALTETEC", ex.ToString());
            }
            return StartCommandResult.Sticky;
        }
    }
}
