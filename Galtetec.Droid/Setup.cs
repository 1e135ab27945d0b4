/*
 * Configures the MvvmCross Android start-up for the app. The constructor stores the device's
 * Android ID on GaltetecSingletone and calls TypefaceCache.CreateTypeface before anything else
 * runs. CreateApp builds the core App around platform preference, report and alarm services.
 * InitializeLastChance then registers one singleton per platform service in the Mvx container, for
 * later resolution. The view presenter is both returned and registered, the view assembly list
 * gains the support library, and the download-cache plugin receives its own limits.
 */
using Android.Content;
using MvvmCross.Droid.Platform;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Platform;
using MvvmCross.Droid.Shared.Presenter;
using MvvmCross.Droid.Views;
using MvvmCross.Platform.Platform;
using Galtetec.Core;
using Galtetec.Core.Services;
using Galtetec.Droid.Helpers;
using Galtetec.Droid.Push;
using Galtetec.Droid.Services;
using Android.Provider;
using MvvmCross.Plugins.Messenger;
using System.Collections.Generic;
using System.Reflection;
using Android.Content.PM;
using Android.Support.V4.Widget;
using MvvmCross.Plugins.DownloadCache;
using MvvmCross.Plugins.DownloadCache.Droid;
using MvvmCross.Platform.Plugins;
using System;

namespace Galtetec.Droid
{
	public class Setup
		: MvxAndroidSetup
	{
		public Setup(Context applicationContext)
			: base(applicationContext)
		{
			GaltetecSingletone.DeviceId = Settings.Secure.GetString(applicationContext.ContentResolver, Settings.Secure.AndroidId);

			TypefaceCache.CreateTypeface(applicationContext);
		}

		protected override IMvxApplication CreateApp()
		{
			// These three services are new objects, separate from the ones InitializeLastChance
			// registers for the same interfaces.
			return new Core.App(new DroidSharedPreferenceManager(this.ApplicationContext), new Droid.Helpers.DroidReportService(), new DroidAlarmService(this.ApplicationContext));
		}

		protected override IMvxTrace CreateDebugTrace()
		{
			return new MvxDebugTrace();
		}

		protected override IMvxAndroidViewPresenter CreateViewPresenter()
		{
			var presenter = new MvxFragmentsPresenter(AndroidViewAssemblies);
			// Registered as well as returned, so other code can resolve the same presenter
			// instance from the container.
			Mvx.RegisterSingleton<IMvxAndroidViewPresenter>(presenter);
			return presenter;
		}

		protected override async void InitializeLastChance()
		{
			base.InitializeLastChance();

			Mvx.RegisterSingleton<IDatabaseService>(new DatabaseService(new DroidSqLite()));

			Mvx.RegisterSingleton<IGaltetecService>(new GaltetecService());
			Mvx.RegisterSingleton<ISharedPreferenceManager>(new DroidSharedPreferenceManager(ApplicationContext));

			Mvx.RegisterSingleton<IPushService>(new DroidPushService(ApplicationContext));
			Mvx.RegisterSingleton<IAlarmService>(new DroidAlarmService(ApplicationContext));

			Mvx.RegisterSingleton<IMvxSendEmailTask>(new MvxSendEmailTask());

			Mvx.RegisterSingleton<IOpenUrlTask>(new DroidIOpenUrlTaskTask(ApplicationContext));

			Mvx.RegisterSingleton<IReportService>(new Droid.Helpers.DroidReportService());
			// The package info is read with no flags, so the device info service receives the
			// installed versionName string.
			Mvx.RegisterSingleton<IDeviceInfoService>(new DroidDeviceInfoService(ApplicationContext.PackageManager.GetPackageInfo(ApplicationContext.PackageName, 0).VersionName));
			Mvx.RegisterSingleton<IFileService>(new DroidFileService());

			Mvx.RegisterSingleton<IMvxLifetime>(new MvxAndroidLifetimeMonitor());
			Mvx.RegisterSingleton<IAlertDialogService>(new DroidAlertDialogService());
			Mvx.RegisterSingleton<ILogService>(new DroidLogService());
		}

		protected override IEnumerable<Assembly> AndroidViewAssemblies
		{
			get
			{
				var list = new List<Assembly>(base.AndroidViewAssemblies);
				// Adds the support library assembly that holds DrawerLayout, so its view types are
				// found along with the app's own.
				list.Add(typeof(DrawerLayout).Assembly);
				return list;
			}
		}

		protected override IMvxPluginConfiguration GetPluginConfiguration(Type plugin)
		{
			if (plugin == typeof(MvvmCross.Plugins.DownloadCache.Droid.Plugin))
			{
				var defaults = new MvxDownloadCacheConfiguration();

				// Cache limits: up to 500 files, of which at most 90 files and 8 000 000 bytes are
				// held in memory, and files older than seven days are dropped.
				return new MvxDownloadCacheConfiguration()
				{
					MaxFiles = 500,
					MaxInMemoryFiles = 90,
					MaxInMemoryBytes = 8 * 1000 * 1000,
					MaxFileAge = TimeSpan.FromDays(7),
				};
			}

			return base.GetPluginConfiguration(plugin);
		}
	}
}
