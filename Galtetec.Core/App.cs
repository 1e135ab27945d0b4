/*
 * Bootstraps the MvvmCross core. Initialize registers every creatable type whose name ends in
 * "Service" against its interfaces as a lazy singleton. If a token was saved, it then restores the
 * token, the cached profile and the saved settings into the static GaltetecSingletone, and only
 * after that registers CustomAppStart. The start object reads GaltetecSingletone.Token, so the
 * session must be restored or the token cleared before RegisterAppStart. Any exception on this
 * path is reported through the report service and rethrown. SetDailyReportAlarm stands apart and
 * schedules the daily report alarm from the restored settings.
 */
using System;
using Galtetec.Core.Helpers;
using Galtetec.Core.Models;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using MvvmCross.Core.ViewModels;

namespace Galtetec.Core
{
    /// <summary>
    /// Startup entry point: registers services, restores the saved session into
    /// GaltetecSingletone and picks the first screen.
    /// </summary>
    public class App : MvxApplication
    {
        /// <summary>
        /// Injected through the constructor; every key read here comes from this store: token,
        /// DataVersion, initMe and the setting keys.
        /// </summary>
        private readonly ISharedPreferenceManager _sharedPreferenceManager;
        private IReportService _reportService;
        private IAlarmService _alarmService;

        public override void Initialize()
        {
            CreatableTypes()
                .EndingWith("Service")
                .AsInterfaces()
                .RegisterAsLazySingleton();

            try
            {
                var token = _sharedPreferenceManager.ReadString("token");
                // A null token means there is no saved session, so none of the restore steps run
                // and the start object chooses the signed-out screen.
                if (token != null)
                {
                    GaltetecSingletone.Token = token;

                    // An absent DataVersion key counts as 0, so with
                    // GaltetecSingletone.DataVersion at 4 an install that never stored the key
                    // also has its caches blanked.
                    var dataVersion = 0;
                    if (_sharedPreferenceManager.KeyExists("DataVersion"))
                    {
                        dataVersion = _sharedPreferenceManager.ReadInt("DataVersion");
                    }

                    // On any mismatch with GaltetecSingletone.DataVersion the cached events,
                    // tasks and users are blanked so JSON in an older format is not read later.
                    if (dataVersion != GaltetecSingletone.DataVersion)
                    {
                        _sharedPreferenceManager.WriteString("events", "");
                        _sharedPreferenceManager.WriteString("tasks", "");
                        _sharedPreferenceManager.WriteString("users", "");
                    }

                    var jsonProfile = _sharedPreferenceManager.ReadString("initMe");
                    if (jsonProfile != null)
                    {
                        GaltetecSingletone.Profile = Newtonsoft.Json.JsonConvert.DeserializeObject<ProfileResult>(jsonProfile);
                    }

                    // A token without a readable profile is treated as no session: the token is
                    // cleared, so CustomAppStart later shows StartViewModel instead of
                    // HomeViewModel.
                    if (GaltetecSingletone.Profile == null)
                    {
						_reportService.SendReport("Initialize() GaltetecSingletone.Profile is null", "");
						GaltetecSingletone.Token = null;
                    }
                    else
                    {
                        // Settings are loaded only once a profile was restored.
                        Init();
                    }
                }
                
                RegisterAppStart(new CustomAppStart());
            }
            catch (Exception e)
            {
				_reportService.SendReport("Initialize()\r\n" + e.Message + "\nStackTrace:" + e.StackTrace, "");
				// Rethrowing keeps the startup failure visible to the caller after the report is
				// sent.
				throw;
            }
        }

        public App(ISharedPreferenceManager sharedPreferenceManager, IReportService reportService, IAlarmService alarmService)
        {
            _sharedPreferenceManager = sharedPreferenceManager;
			_reportService = reportService;
            _alarmService = alarmService;
        }

        /// <summary>
        /// Copies saved reminder and premium settings into GaltetecSingletone. Each absent key
        /// keeps the singleton's default.
        /// </summary>
        public void Init()
        {
            if (_sharedPreferenceManager.KeyExists("DailyLocalNotifications"))
            {
                GaltetecSingletone.DailyLocalNotifications = _sharedPreferenceManager.ReadBool("DailyLocalNotifications");
            }
            if (_sharedPreferenceManager.KeyExists("DailyLocalNotificationHour"))
            {
                GaltetecSingletone.DailyLocalNotificationHour = _sharedPreferenceManager.ReadInt("DailyLocalNotificationHour");
            }
            if (_sharedPreferenceManager.KeyExists("DailyLocalNotificationMinute"))
            {
                GaltetecSingletone.DailyLocalNotificationMinute = _sharedPreferenceManager.ReadInt("DailyLocalNotificationMinute");
            }
            if (_sharedPreferenceManager.KeyExists("TaskReminderTime"))
            {
                GaltetecSingletone.TaskReminderTime = _sharedPreferenceManager.ReadInt("TaskReminderTime");
            }
            if (_sharedPreferenceManager.KeyExists("premium_date_end"))
            {
                try
                {
                    // The value is a Unix timestamp stored as text. Empty, "none" and "null" leave
                    // PremiumTill at its default, and text that double.Parse rejects lands in the
                    // catch below.
                    var strResult = _sharedPreferenceManager.ReadString("premium_date_end");
                    if (!string.IsNullOrEmpty(strResult) && strResult != "none" && strResult != "null")
                    {
                        GaltetecSingletone.PremiumTill = GaltetecUtils.UnixTimeStampToDateTime(double.Parse(strResult));
                    }
                }
                catch (Exception e)
                {
                    try
                    {
                        // Reporting goes through a fresh Mvx.Resolve, and a failure of that report
                        // is swallowed, so Init still goes on to read TaskReminderWhenTaskStarted.
                        Mvx.Resolve<IReportService>().SendReport(e.Message, "Init");
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            if (_sharedPreferenceManager.KeyExists("TaskReminderWhenTaskStarted"))
            {
                GaltetecSingletone.TaskReminderWhenTaskStarted = _sharedPreferenceManager.ReadBool("TaskReminderWhenTaskStarted");
            }
        }

        public void SetDailyReportAlarm()
        {
            // The existing alarm is cancelled first, so with DailyLocalNotifications off the
            // method only cancels.
            _alarmService.CancelReportAlarm();
            if (GaltetecSingletone.DailyLocalNotifications)
            {
                _alarmService.SetReportAlarm(GaltetecSingletone.NextReportDateTime);
            }
        }
    }
}
