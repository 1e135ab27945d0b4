// Stands in for Droid's Setup (and the MvvmCross.Droid start-up around it): registers the services, creates Core.App, runs Initialize and the app start.
using Galtetec.Core;
using Galtetec.Core.Services;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Plugins.Messenger;

namespace Galtetec.Host
{
	public static class HostSetup
	{
		/// <summary>
		/// Joins the Core as the Android app does: the presenter shows each view model, dialogs and service
		/// notices go to output. `touch` starts TouchAppStart, as the iPhone app would.
		/// </summary>
		public static App Start(string dataDir, bool touch, IMvxViewPresenter presenter, TextWriter output)
		{
			Directory.CreateDirectory(dataDir);
			var apiUrl = Environment.GetEnvironmentVariable("GALTETEC_API_URL");
			if (!string.IsNullOrEmpty(apiUrl))
				GaltetecService.ApiUrl = apiUrl;

			// Setup's constructor: the device id (Android's ANDROID_ID) is kept in the data folder.
			var deviceIdFile = Path.Combine(dataDir, "device_id");
			if (!File.Exists(deviceIdFile))
				File.WriteAllText(deviceIdFile, Guid.NewGuid().ToString("N"));
			GaltetecSingletone.DeviceId = File.ReadAllText(deviceIdFile);

			// What MvvmCross sets up before the app: the presenter (registered as Setup.CreateViewPresenter does), the view dispatcher and the messenger plugin.
			Mvx.RegisterSingleton<IMvxViewPresenter>(presenter);
			var dispatcher = new MvxViewDispatcher(presenter);
			Mvx.RegisterSingleton<IMvxViewDispatcher>(dispatcher);
			Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(dispatcher);
			Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());

			// The store's path too: App's scan registers DatabaseService lazily until InitializeLastChance replaces it, and work
			// left running by the previous start in this process may resolve it in between.
			Mvx.RegisterSingleton<ISQLite>(new HostSqLite(dataDir));

			// CreateApp: its own preference, report and alarm instances.
			var app = new App(new HostSharedPreferenceManager(dataDir), new HostReportService(output), new HostAlarmService(output));
			app.Initialize();

			// InitializeLastChance.
			Mvx.RegisterSingleton<IDatabaseService>(new DatabaseService(Mvx.Resolve<ISQLite>()));
			Mvx.RegisterSingleton<IGaltetecService>(new GaltetecService());
			Mvx.RegisterSingleton<ISharedPreferenceManager>(new HostSharedPreferenceManager(dataDir));
			Mvx.RegisterSingleton<IPushService>(new HostPushService());
			Mvx.RegisterSingleton<IAlarmService>(new HostAlarmService(output));
			Mvx.RegisterSingleton<IMvxSendEmailTask>(new HostSendEmailTask(output));
			Mvx.RegisterSingleton<IOpenUrlTask>(new HostOpenUrlTask(output));
			Mvx.RegisterSingleton<IReportService>(new HostReportService(output));
			Mvx.RegisterSingleton<IDeviceInfoService>(new HostDeviceInfoService());
			Mvx.RegisterSingleton<IFileService>(new HostFileService(dataDir, output));
			Mvx.RegisterSingleton<IAlertDialogService>(new HostAlertDialogService(output));
			Mvx.RegisterSingleton<ILogService>(new HostLogService(output));

			(touch ? new TouchAppStart() : Mvx.Resolve<IMvxAppStart>()).Start();
			return app;
		}
	}

	public static class Program
	{
		public static void Main(string[] args)
		{
			var presenter = new ConsolePresenter(Console.Out);
			HostSetup.Start(Environment.GetEnvironmentVariable("GALTETEC_DATA") ?? ".data", args.Contains("--touch"), presenter, Console.Out);
			string line;
			while ((line = Console.ReadLine()) != null && presenter.Execute(line))
			{
			}
		}
	}
}
