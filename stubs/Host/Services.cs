// Stand-ins for Droid's platform services on a plain .NET host; each class names the Droid class it stands in for.
using System.Globalization;
using System.Net.Http;
using System.Text;
using Galtetec.Core;
using Galtetec.Core.Exceptions;
using Galtetec.Core.Helpers;
using Galtetec.Core.Models;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels;
using MvvmCross.Platform;
using Newtonsoft.Json;
using SQLite.Net;
using SQLite.Net.Async;
using TaskStatus = Galtetec.Core.Models.TaskStatus;

namespace Galtetec.Host
{
	// Stands in for DroidSharedPreferenceManager: the preferences are one JSON file in the data folder, shared by every instance.
	public class HostSharedPreferenceManager : ISharedPreferenceManager
	{
		private static readonly object _gate = new object();
		private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
		private readonly string _path;

		public HostSharedPreferenceManager(string dataDir)
		{
			_path = Path.Combine(dataDir, "preferences.json");
		}

		private Dictionary<string, object> Load()
			=> File.Exists(_path) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(_path), _settings) : new Dictionary<string, object>();

		private object Read(string key)
		{
			lock (_gate)
				return Load().TryGetValue(key, out var value) ? value : null;
		}

		private void Write(Action<Dictionary<string, object>> change)
		{
			lock (_gate)
			{
				var values = Load();
				change(values);
				File.WriteAllText(_path, JsonConvert.SerializeObject(values, Formatting.Indented));
			}
		}

		public bool KeyExists(string key) => Read(key) != null;
		public string ReadString(string key) => (string)Read(key);
		public void WriteString(string key, string value) => Write(v => v[key] = value);
		public int ReadInt(string key) => Convert.ToInt32(Read(key) ?? 0);
		public void WriteInt(string key, int value) => Write(v => v[key] = value);
		public bool ReadBool(string key) => (bool)(Read(key) ?? false);
		public void WriteBool(string key, bool value) => Write(v => v[key] = value);
		public void Clear() => Write(v => v.Clear());
	}

	// Stands in for DroidSqLite: one connection to galtetec.sqlite in the data folder, DateTime stored as ticks.
	public class HostSqLite : ISQLite
	{
		private readonly string _path;
		private SQLiteAsyncConnection _conn;

		public HostSqLite(string dataDir)
		{
			_path = Path.Combine(dataDir, "galtetec.sqlite");
		}

		public SQLiteAsyncConnection GetConnection()
		{
			if (_conn == null)
			{
				var connectionWithLock = new SQLiteConnectionWithLock(null, new SQLiteConnectionString(_path, storeDateTimeAsTicks: true));
				_conn = new SQLiteAsyncConnection(() => connectionWithLock);
			}
			return _conn;
		}
	}

	// Stands in for DroidReportService (crash reports): prints each one and, as Reporting.SendCrashReport does, posts it with the
	// token and a device footer to the server's crash endpoint, blocking; a failure is only printed.
	public class HostReportService : IReportService
	{
		private readonly TextWriter _output;
		public HostReportService(TextWriter output) { _output = output; }

		public void SendReport(string message, string version = "")
		{
			_output.WriteLine($"report: {message} {version}");
			try
			{
				var footer = "Debug-info:\n OS Version: " + Environment.OSVersion + "\n Version: " + (string.IsNullOrEmpty(version) ? new HostDeviceInfoService().GetAppVersion() : version);
				var json = JsonConvert.SerializeObject(new { token = GaltetecSingletone.Token ?? "null", message, footer });
				using (var client = new HttpClient())
					client.PostAsync(GaltetecService.ApiUrl + "/crash/", new StringContent(json, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
			}
			catch (Exception e)
			{
				_output.WriteLine("report not sent: " + (e.InnerException ?? e).Message);
			}
		}
	}

	// Stands in for DroidLogService: prints.
	public class HostLogService : ILogService
	{
		private readonly TextWriter _output;
		public HostLogService(TextWriter output) { _output = output; }
		public void Log(string message) => _output.WriteLine("log: " + message);
	}

	// Stands in for DroidAlarmService: prints each alarm set or cancelled instead of asking Android's AlarmManager.
	public class HostAlarmService : IAlarmService
	{
		private readonly TextWriter _output;
		public HostAlarmService(TextWriter output) { _output = output; }
		public void SetReportAlarm(DateTime wakeUpAtTime) => _output.WriteLine($"alarm: daily report at {wakeUpAtTime:yyyy-MM-dd HH:mm}, every 24 h");
		public void CancelReportAlarm() => _output.WriteLine("alarm: daily report cancelled");

		// As DroidAlarmService: the earliest 10 open one-off tasks of mine that start later get a reminder TaskReminderTime minutes
		// ahead (if that is still to come) and, if chosen, one at the start; the 5 nearest recurring ones get a reminder before their
		// next start after now plus that lead and, if chosen, the 5 nearest next starts after now get one at the start.
		public async void SetAlarms(ISyncService syncService)
		{
			_output.WriteLine("alarm: task alarms cancelled");
			var conn = await Mvx.Resolve<IDatabaseService>().GetConnection();
			var open = (await conn.Table<TaskEventData>().ToListAsync()).Where(t => t.executor == GaltetecSingletone.Profile.id
				&& (t.status == TaskStatus.work || t.status == TaskStatus.@new || t.status == TaskStatus.repeat)).ToList();
			var now = DateTime.Now;
			var lead = GaltetecSingletone.TaskReminderTime;
			foreach (var (task, start) in open.Where(t => string.IsNullOrEmpty(t.recurrence)).Select(t => (t, Next(t, now))).Where(a => a.Item2 > now).OrderBy(a => a.Item2).Take(10))
			{
				if (start > now.AddMinutes(lead))
					Print("reminder", start.AddMinutes(-lead), task);
				if (GaltetecSingletone.TaskReminderWhenTaskStarted)
					Print("start", start, task);
			}
			var recurring = open.Where(t => !string.IsNullOrEmpty(t.recurrence)).ToList();
			foreach (var (task, start) in recurring.Select(t => (t, Next(t, now.AddMinutes(lead)))).OrderBy(a => a.Item2).Take(5))
				Print("reminder", start.AddMinutes(-lead), task);
			if (GaltetecSingletone.TaskReminderWhenTaskStarted)
				foreach (var (task, start) in recurring.Select(t => (t, Next(t, now))).OrderBy(a => a.Item2).Take(5))
					Print("start", start, task);
		}

		private void Print(string what, DateTime at, TaskEventData task) => _output.WriteLine($"alarm: {what} at {at:yyyy-MM-dd HH:mm} for \"{task.title}\" ({task.id})");

		// DroidAlarmService's next start of a task after `from`: a later stored start, or a one-off's, stays. Where the month
		// lacks the day, Android's DateTime would throw; here it falls on the month's last day.
		private static DateTime Next(TaskEventData task, DateTime from)
		{
			var at = task.time_begin.UnixTimeStampToDateTime();
			var day = from.Date + at.TimeOfDay < from ? from.Date.AddDays(1) : from.Date;
			var months = (from.Year - at.Year) * 12 + from.Month - at.Month;
			switch (at > from ? "" : task.recurrence)
			{
				case "RRULE:FREQ=DAILY":
					return day + at.TimeOfDay;
				case "RRULE:FREQ=WEEKLY":
					return GaltetecUtils.GetNextWeekday(day, at.DayOfWeek) + at.TimeOfDay;
				case "RRULE:FREQ=MONTHLY":
					return at.AddMonths(months) < from ? at.AddMonths(months + 1) : at.AddMonths(months);
				case "RRULE:FREQ=YEARLY":
					return at.AddYears(from.Year - at.Year) < from ? at.AddYears(from.Year - at.Year + 1) : at.AddYears(from.Year - at.Year);
				default:
					return at;
			}
		}
	}

	// Stands in for DroidDeviceInfoService: the current culture.
	public class HostDeviceInfoService : IDeviceInfoService
	{
		public string GetLanguage() => CultureInfo.CurrentCulture.Name.Replace('-', '_');
		public string GetCountryCode() => CultureInfo.CurrentCulture.Name.Contains('-') ? new RegionInfo(CultureInfo.CurrentCulture.Name).TwoLetterISORegionName : "";
		public string GetPlatform() => "android";
		public string GetAppVersion() => typeof(App).Assembly.GetName().Version.ToString();
	}

	// Stands in for DroidAlertDialogService: prints the dialog; a question or text input takes the next input line as its answer.
	public class HostAlertDialogService : IAlertDialogService
	{
		private readonly TextWriter _output;
		private readonly Queue<Action<string>> _waiting = new Queue<Action<string>>();

		public HostAlertDialogService(TextWriter output) { _output = output; }

		public void ShowAlert(string title, string message) => _output.WriteLine($"alert: {title}: {message}");

		public void ShowYesNoDialog(string title, string message, Action yesAction)
			=> Ask($"question: {title}: {message} (yes/no)", answer => { if (answer == "yes" || answer == "y") yesAction(); });

		// Blank text counts as cancel, as the Android dialog's OK button stays disabled for it.
		public void ShowEditTextDialog(string title, Action<string> action)
			=> Ask($"input: {title} (empty line cancels)", text => { if (!string.IsNullOrWhiteSpace(text)) action(text); });

		private void Ask(string text, Action<string> onAnswer)
		{
			lock (_waiting) _waiting.Enqueue(onAnswer);
			_output.WriteLine(text);
		}

		/// <summary>Hands the line to the oldest waiting dialog; false if none waits.</summary>
		public bool Answer(string line)
		{
			Action<string> onAnswer;
			lock (_waiting)
				if (!_waiting.TryDequeue(out onAnswer))
					return false;
			onAnswer(line);
			return true;
		}
	}

	// Stands in for DroidIOpenUrlTaskTask: prints the url.
	public class HostOpenUrlTask : IOpenUrlTask
	{
		private readonly TextWriter _output;
		public HostOpenUrlTask(TextWriter output) { _output = output; }
		public void OpenUrl(string url) => _output.WriteLine("open url: " + url);
	}

	// Stands in for Droid's MvxSendEmailTask: prints the address.
	public class HostSendEmailTask : IMvxSendEmailTask
	{
		private readonly TextWriter _output;
		public HostSendEmailTask(TextWriter output) { _output = output; }
		public void SendEmail(string email) => _output.WriteLine("send e-mail to: " + email);
	}

	// Stands in for DroidPushService: no push network here, so the device registers a token of its own with the server's add_device_token.
	public class HostPushService : IPushService
	{
		public async void RegisterPush()
		{
			try
			{
				GaltetecSingletone.IsPushRegistered = true;
				await new GaltetecService().RegisterPush(GaltetecSingletone.Token, "host-" + GaltetecSingletone.DeviceId, "android", GaltetecSingletone.DeviceId,
					CultureInfo.CurrentCulture.Name.Replace('-', '_'), new HostDeviceInfoService().GetAppVersion());
			}
			catch (Exception ex)
			{
				Mvx.Resolve<IReportService>().SendReport(ex.Message + "\nStackTrace:" + ex.StackTrace, "");
			}
		}
	}

	// Stands in for DroidFileService: uploads a local file to the server's postFileA endpoint with the same limits;
	// opening a file downloads it into the data folder's files/ and prints its path (a geolocation: the map address).
	public class HostFileService : IFileService
	{
		private const int MaxFileSize = 78643200;
		private readonly string _dir;
		private readonly TextWriter _output;

		public HostFileService(string dataDir, TextWriter output)
		{
			_dir = Directory.CreateDirectory(Path.Combine(dataDir, "files")).FullName;
			_output = output;
		}

		public async Task OpenFile(FileViewModel vm)
		{
			try
			{
				vm.IsBusy = true;
				var filePath = Path.Combine(_dir, Path.GetFileName(vm.FileName.ToLower()));
				if (!File.Exists(filePath))
				{
					var viewFile = await Mvx.Resolve<IGaltetecService>().ViewFile(GaltetecSingletone.Token, vm.Id);
					if (viewFile.status == "error")
						throw new FileNotFoundException();
					using (var httpClient = new HttpClient())
					{
						vm.CancellationTokenSource = new CancellationTokenSource();
						try
						{
							File.WriteAllBytes(filePath, await httpClient.GetByteArrayAsync(viewFile.result.href, vm.CancellationTokenSource.Token));
						}
						catch
						{
							File.Delete(filePath);
							throw;
						}
					}
				}
				// A geolocation opens the map at its place, as DroidFileService does.
				var place = vm.FileType == FileType.Geolocation ? JsonConvert.DeserializeObject<Geolocation>(File.ReadAllText(filePath)) : null;
				_output.WriteLine(place != null ? $"open map: geo:{place.latlong}?q={place.latlong}({place.title})" : "open file: " + filePath);
			}
			catch (TaskCanceledException)
			{
			}
			finally
			{
				vm.IsBusy = false;
			}
		}

		public Task UploadFile(string path, FileViewModel vm)
		{
			vm.FileObj.size = (int)new FileInfo(path).Length;
			return Upload(vm, () => new StreamContent(File.OpenRead(path)));
		}

		public Task UploadFile(byte[] data, FileViewModel vm)
		{
			vm.FileObj.size = data.Length;
			return Upload(vm, () => new ByteArrayContent(data));
		}

		private async Task Upload(FileViewModel vm, Func<HttpContent> fileContent)
		{
			if (vm.FileObj.size > MaxFileSize)
				throw new FileIsTooLargeException("File is too large. Size must be less then 75 Mb");

			using (var client = new HttpClient())
			using (var content = new MultipartFormDataContent())
			{
				content.Add(new StringContent(GaltetecSingletone.Token), "token");
				content.Add(new StringContent(JsonConvert.SerializeObject(vm.FileObj)), "fileObj");
				content.Add(fileContent(), "fileData", vm.FileObj.name);

				vm.CancellationTokenSource = new CancellationTokenSource();
				try
				{
					var response = await client.PostAsync(GaltetecService.ApiUrl + "/postFileA/", content, vm.CancellationTokenSource.Token);
					response.EnsureSuccessStatusCode();
					var result = await response.Content.ReadAsStringAsync();
					if (!JsonConvert.DeserializeObject<PostFileRequestResult>(result).status.Equals("ok", StringComparison.OrdinalIgnoreCase))
						throw new NotEnoughStorageException("Not enought storage space");
				}
				catch (ObjectDisposedException)
				{
					throw new TaskCanceledException();
				}
			}
		}
	}
}
