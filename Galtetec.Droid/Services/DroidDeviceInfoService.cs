/*
 * Answers device queries from the default Java locale, a fixed "android" platform name and the
 * version string passed to the constructor.
 */
using Android.App;
using Java.Util;
using Galtetec.Core.Services;

namespace Galtetec.Droid.Services
{
    internal class DroidDeviceInfoService : IDeviceInfoService
    {
        private readonly string _verison;

        public DroidDeviceInfoService(string version)
        {
            _verison = version;
        }

        /// <summary>
        /// Java's locale string looks like "en_US", while GetCountryCode returns only the country
        /// part, "US".
        /// </summary>
        public string GetLanguage()
        {
            return Locale.Default.ToString();
        }

        public string GetCountryCode()
        {
            return Locale.Default.Country;
        }

        public string GetPlatform()
        {
            return "android";
        }

        public string GetAppVersion()
        {
            return _verison;
        }
    }
}
