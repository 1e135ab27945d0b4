/*
 * Registers the device for push messages and reports the resulting registration id to the backend.
 * RegisterPush checks the device and manifest, then asks the push client to register with the
 * sender id. The static RegisterOnBackendServer needs only a Context and the registration id, so
 * it can run without an instance. It sends the id along with the Android id, locale and app
 * version. Both methods catch their own failures and report them as crash reports instead of
 * throwing.
 */
using System;
using System.Net;
using Android.Content;
using Android.Content.PM;
using Android.Provider;
using MvvmCross.Platform;
using PushSharp.Client;
using Galtetec.Core;
using Galtetec.Core.Services;
using Galtetec.Droid.Helpers;
using Java.Util;
using System.Timers;

namespace Galtetec.Droid.Push
{
    internal class DroidPushService : IPushService
    {
        private const string SenderId = "YOUR_GCM_SENDER_ID";

        private readonly Context _applicationContext;

        public DroidPushService(Context applicationContext)
        {
            _applicationContext = applicationContext;
        }

        /// <summary>
        /// Device and manifest checks run before registering, so an unsupported setup fails early;
        /// errors are reported, not rethrown, since no caller can catch them from this async void.
        /// </summary>
        public async void RegisterPush()
        {
            try
            {
                PushClient.CheckDevice(_applicationContext);
                PushClient.CheckManifest(_applicationContext);
                PushClient.Register(_applicationContext, new[] { SenderId });
            }
            catch (Exception ex)
            {
                Reporting.SendCrashReport("RegisterPush()\r\n" + ex.Message + "\r\nStackTrace:" + ex.StackTrace, "");
            }
        }

        /// <summary>
        /// The registered flag is set before the request, so it stays true even when the request
        /// throws. A WebException is dropped without a report; any other exception is reported with
        /// the app version name.
        /// </summary>
        public static async void RegisterOnBackendServer(Context context, string registrationId)
        {
            try
            {
                var service = new GaltetecService();
                GaltetecSingletone.IsPushRegistered = true;
                // ANDROID_ID from secure settings identifies the device, and the locale string has
                // the form "en_US".
                var deviceId = Settings.Secure.GetString(context.ContentResolver, Settings.Secure.AndroidId);
                var locale = Locale.Default.ToString();
                await service.RegisterPush(GaltetecSingletone.Token, registrationId, "android", deviceId, locale,
                    context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName);
            }
            catch (WebException)
            {
            }
            catch (Exception ex)
            {
                Reporting.SendCrashReport(ex.Message + "\nStackTrace:" + ex.StackTrace,
                    context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName);
            }
        }
    }
}
