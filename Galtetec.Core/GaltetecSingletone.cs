/*
 * Process-wide static state shared by startup, settings and view models: the session token and
 * profile, reminder settings whose initial values apply when nothing is saved, the premium end
 * date and a sync flag. Only NeedSync is guarded by a lock; the other members are plain static
 * fields and properties.
 */
using System;
using Galtetec.Core.Helpers;
using Galtetec.Core.Models;

namespace Galtetec.Core
{
	public static class GaltetecSingletone
	{
		public static ProfileResult Profile;
		public static bool DailyLocalNotifications;
		public static int DailyReportHour = 10;
		public static int DailyLocalNotificationHour = 5;
		public static int DailyLocalNotificationMinute = 0;
		public static DateTime PremiumTill = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		private static readonly object _locker = new object();

	    public static string Token { get; set; }
        public static bool IsPushRegistered { get; set; }

	    public static DateTime NextReportDateTime
	    {
	        get
	        {
	            // The hour and minute are taken as UTC, because ToLocalTime treats an
	            // unspecified-kind DateTime as UTC. For example, at 12:00 UTC with hour 5 and
	            // minute 0, 05:00 today has already passed, so 05:00 UTC tomorrow is returned in
	            // local time. An hour outside 0–23 or a minute outside 0–59 makes the constructor
	            // throw.
	            var now = DateTime.UtcNow;
                var nextAlarmTime = new DateTime(now.Year, now.Month, now.Day, DailyLocalNotificationHour,
                    DailyLocalNotificationMinute, 0);
	            nextAlarmTime = (now < nextAlarmTime) ? nextAlarmTime : nextAlarmTime.AddDays(1);

                return nextAlarmTime.ToLocalTime();
	        }
	    }
        public static int TaskReminderTime = 15;
		public static int DataVersion = 4;
        public static bool TaskReminderWhenTaskStarted = false;

	    public static string AvatarUrl
	    {
	        get
	        {
                // When Profile is set, Profile.profile must be non-null for this check; the avatar
                // path is appended to the API base URL.
                if (Profile != null && !string.IsNullOrWhiteSpace(Profile.profile.avatar))
                {
                    return Services.GaltetecService.ApiUrl + Profile.profile.avatar;
                }
	            return null;
	        }
	    }

        public static string DeviceId { get; set; }

        private static bool _needSync;

        public static bool NeedSync
        {
            get
            {
                lock (_locker)
                {
                    return _needSync;
                }
            }
            set
            {
                lock (_locker)
                {
                    _needSync = value;
                }
            }
        }
    }
}
