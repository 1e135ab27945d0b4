/*
 * Launcher activity that shows the splash layout in portrait and, through NoHistory, is not kept
 * on the back stack. On create it installs a process-wide unhandled-exception hook. The hook
 * builds a crash report from the exception message, the stack trace and a memory snapshot, and
 * hands it with the app's version name to Reporting.SendCrashReport.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Views;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels;

namespace Galtetec.Droid
{
	[Activity(Label = "Galtetec", MainLauncher = true, Icon = "@drawable/icon", Theme = "@style/Theme.Splash", NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait)]
	public class SplashScreen : MvxSplashScreenActivity
	{
		/// <summary>
		/// Static so that the handler installed by an earlier instance can be unsubscribed when a
		/// new instance is created.
		/// </summary>
		private static System.EventHandler<RaiseThrowableEventArgs> _unhandledExceptionHandler;

		public SplashScreen()
			: base(Resource.Layout.SplashScreen)
		{
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			// The process-wide handler is swapped for this instance's, so a second create does not
			// report each crash twice or keep the earlier splash alive.
			AndroidEnvironment.UnhandledExceptionRaiser -= _unhandledExceptionHandler;
			_unhandledExceptionHandler = AndroidEnvironmentOnUnhandledExceptionRaiser;
			AndroidEnvironment.UnhandledExceptionRaiser += _unhandledExceptionHandler;
		}

		private void AndroidEnvironmentOnUnhandledExceptionRaiser(object sender,
			RaiseThrowableEventArgs raiseThrowableEventArgs)
		{
			var versionName =
				ApplicationContext.PackageManager.GetPackageInfo(ApplicationContext.PackageName, 0).VersionName;

			string memoryInfo = "";
			string storageInfo = "";
			try
			{
				// If reading the memory info throws, memoryInfo stays empty and the report is
				// still sent.
				var memInf = new ActivityManager.MemoryInfo();

				((ActivityManager) GetSystemService(ActivityService)).GetMemoryInfo(memInf);

				// Bytes are divided by 1048576 into whole megabytes, so 3 145 728 bytes of free
				// memory prints as 3.
				var availMem = memInf.AvailMem/1048576L;
				var lowMem = memInf.LowMemory;
				var threshold = memInf.Threshold/1048576L;

				memoryInfo = $"AvailMem = {availMem}; LowMemory = {lowMem}; Threshold = {threshold}";
			}
			catch (System.Exception)
			{
			}

			Helpers.Reporting.SendCrashReport(
				raiseThrowableEventArgs.Exception.Message + "\nStackTrace:" +
				raiseThrowableEventArgs.Exception.StackTrace + "\n" + memoryInfo + "\n" + storageInfo, versionName);
		}
	}
}
