using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using Galtetec.Core;
using Galtetec.Core.Models;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels;
using Galtetec.Core.ViewModels.Contacts;
using Galtetec.Host;
using GaltetecServer;
using MvvmCross.Platform;
using Xunit;

// The Core's IoC and GaltetecSingletone are process-wide, as on a phone: one device runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galtetec.Tests
{
	/// <summary>One replacement server for the run, in-process on 127.0.0.1 with a free port; and the steps the tests share.</summary>
	public static class Harness
	{
		static readonly Lazy<ServerApp> _server = new Lazy<ServerApp>(() =>
		{
			var server = ServerApp.Start();
			GaltetecService.ApiUrl = server.ApiUrl;
			return server;
		});
		static int _phones;

		public static ServerApp Server => _server.Value;

		/// <summary>A phone number no one in this run has, as digits.</summary>
		public static string NewPhone() => "7900" + Interlocked.Increment(ref _phones).ToString("D7");

		public static void Until(Func<bool> condition, string what = "condition")
		{
			var end = DateTime.UtcNow.AddSeconds(15);
			while (!condition())
			{
				if (DateTime.UtcNow > end)
					throw new TimeoutException("waited for " + what);
				Thread.Sleep(20);
			}
		}

		/// <summary>
		/// Ann and her contacts, each signed up under his name: she asks each by phone in the contacts list's add popup, under
		/// that name, and each approves her request in his contacts list. Ann is live at the end, on Home.
		/// </summary>
		public static Device[] People(params string[] friends)
		{
			var people = friends.Prepend("Ann").Select(name => Device.SignUp(name)).ToArray();
			people[0].Sync(true).Do("pick MenuItems 2").Wait<ContactsViewModel>();
			people[0].Do(friends.Select((name, i) => $"do AddContact +{people[i + 1].Phone} {name}").Append("back").ToArray()).Sync();
			foreach (var friend in people.Skip(1))
			{
				var contacts = friend.Sync(true).Do("pick MenuItems 2").Wait<ContactsViewModel>();
				Until(() => contacts.Contacts.Any(c => c.Contact.request == RequestType.Incoming), "Ann's request\n" + friend.Output);
				friend.Do($"do Contacts[{contacts.Contacts.ToList().FindIndex(c => c.Contact.request == RequestType.Incoming)}].CompleteCommand");
				Until(() => Mvx.Resolve<ISyncService>().GetContacts().Result.All(c => c.request == RequestType.None), "approved\n" + friend.Output);
				friend.Do("back").Sync();
			}
			people[0].Sync(true);
			return people;
		}

		// So that `var (ann, bob) = Harness.People("Bob");` names them.
		public static void Deconstruct(this Device[] people, out Device a, out Device b) => (a, b) = (people[0], people[1]);

		public static void Deconstruct(this Device[] people, out Device a, out Device b, out Device c) => (a, b, c) = (people[0], people[1], people[2]);

		/// <summary>A new data folder; with a token (and a profile), the preferences of a stored session.</summary>
		public static string Folder(string token = null, string initMe = null)
		{
			var dir = Path.Combine(Path.GetTempPath(), "galtetec-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			var preferences = new HostSharedPreferenceManager(dir);
			if (token != null)
				preferences.WriteString("token", token);
			if (initMe != null)
				preferences.WriteString("initMe", initMe);
			return dir;
		}

		/// <summary>Runs the action with the API pointed at a closed port, as with no network; the url is restored after.</summary>
		public static T Offline<T>(Func<T> action)
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			var url = GaltetecService.ApiUrl;
			GaltetecService.ApiUrl = "http://127.0.0.1:" + port + "/api";
			try
			{
				return action();
			}
			finally
			{
				GaltetecService.ApiUrl = url;
			}
		}
	}

	/// <summary>A phone: the host started on one data folder, with its screen and output.</summary>
	public class Device
	{
		public string DataDir { get; private set; }
		public StringWriter Output { get; } = new StringWriter();
		public ConsolePresenter Presenter { get; private set; }
		public string Phone { get; private set; }

		/// <summary>Starts (or restarts) the host on the folder, as the README's start command does.</summary>
		public static Device Start(string dataDir = null, bool touch = false)
		{
			var device = new Device { DataDir = dataDir ?? Harness.Folder() };
			device.Restart(touch);
			return device;
		}

		public Device Restart(bool touch = false)
		{
			// The last device's screens still finish their async handlers (reloads after a sync or a save).
			Thread.Sleep(300);
			// Started once, pointing the app at it; a test may point it elsewhere for a while.
			_ = Harness.Server;
			// What a fresh process starts with; the profile stays for the last device's background work,
			// and App.Initialize replaces it for a stored session.
			GaltetecSingletone.Token = null;
			GaltetecSingletone.NeedSync = false;
			Presenter = new ConsolePresenter(TextWriter.Synchronized(Output));
			HostSetup.Start(DataDir, touch, Presenter, TextWriter.Synchronized(Output));
			return this;
		}

		public object Screen => Presenter.Current;

		public T Wait<T>() where T : class
		{
			Harness.Until(() => Presenter.Current is T, typeof(T).Name + " (screen is " + Presenter.Current?.GetType().Name + ")\n" + Output);
			return (T)Presenter.Current;
		}

		public Device Do(params string[] lines)
		{
			foreach (var line in lines)
				Presenter.Execute(line);
			return this;
		}

		/// <summary>
		/// The full refresh that the screens' pull runs, on a restart first if asked. Home's lists reload on its message after it
		/// returns: with Home shown, a successful sync waits for them; on another screen, that screen is given a moment.
		/// </summary>
		public Device Sync(bool restart = false)
		{
			if (restart)
				Restart().Wait<HomeViewModel>();
			var home = Screen as HomeViewModel;
			var loaded = new HashSet<object>();
			PropertyChangedEventHandler onLoaded = (s, e) => { if (e.PropertyName == "IsLoading") lock (loaded) loaded.Add(s); };
			if (home != null)
			{
				home.Contacts.PropertyChanged += onLoaded;
				home.MyTasks.PropertyChanged += onLoaded;
			}
			Mvx.Resolve<ISyncService>().Sync(true, false).GetAwaiter().GetResult();
			if (home != null && !GaltetecSingletone.NeedSync)
				Harness.Until(() => { lock (loaded) return loaded.Count == 2; }, "Home's lists reloaded\n" + Output);
			Thread.Sleep(home != null ? 50 : 200);
			return this;
		}

		/// <summary>A new user signs up from the start screen, reading the code the server printed; with a phone, that user signs in.</summary>
		public static Device SignUp(string name, string phone = null)
		{
			var device = Start();
			device.Phone = phone ?? Harness.NewPhone();
			var login = device.Do("do StartCommand").Wait<LoginViewModel>();
			device.Do("set Phone +" + device.Phone, "do ContinueCommand");
			Harness.Until(() => login.IsStageTwo, "stage two: " + login.ErrorMessage);
			device.Do("set Key " + Harness.Server.State.LastCode(device.Phone), "set Name " + name, "do ContinueCommand");
			device.Wait<HomeViewModel>();
			return device;
		}
	}
}
