// Stands in for the Droid views' own dialogs that call the Core with no command in between: the "add" popups of HomeView
// (over the contacts list) and ExecutorsView, the contacts and task lists' pull to refresh, and the task screens' place picker. The presenter offers each as `do <Name> <text>` on the screen it takes.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using MvvmCross.Platform;
using Newtonsoft.Json;
using Galtetec.Core;
using Galtetec.Core.Models;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels;
using Galtetec.Core.ViewModels.Contacts;

namespace Galtetec.Host
{
	public static class HostViews
	{
		// HomeView.ValidatePhone: the add-contact dialogs enable OK only for it.
		public static bool ValidatePhone(string phone)
			=> !string.IsNullOrWhiteSpace(phone) && Regex.IsMatch(phone, @"^\++\d{10,15}$");

		// ContactsView's and TasksView's pull to refresh: a sync, then the SyncErrorPushMessage toast while NeedSync is still set.
		public static Task<string> Refresh(ContactsViewModel screen) => Refresh();
		public static Task<string> Refresh(TasksViewModel screen) => Refresh();

		private static async Task<string> Refresh()
		{
			await Mvx.Resolve<ISyncService>().Sync(true, false);
			return GaltetecSingletone.NeedSync ? "toast: Synchronisation failed. Check the connection." : "";
		}

		// BaseTaskView's place picker, then its name dialog: "<lat>,<lng> <title>"; the title is cut to 128 characters.
		public static async Task AddGeolocation(BaseTaskViewModel screen, string latLngAndTitle)
		{
			var words = (latLngAndTitle ?? "").Split(' ', 2);
			var title = words.Length > 1 && !string.IsNullOrWhiteSpace(words[1]) ? words[1] : throw new ArgumentException("OK stays disabled: no title");
			title = title.Length > 128 ? title.Substring(0, 128) : title;
			var latlong = string.Join(",", words[0].Split(',').Select(n => double.Parse(n, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));
			var json = JsonConvert.SerializeObject(new Geolocation { title = title, latlong = latlong });
			await screen.DoAddFileCommand(title, Encoding.UTF8.GetBytes(json), "geo");
		}

		// "Add contact manually": the phone, then the name (not checked).
		public static Task AddContact(ContactsViewModel screen, string phoneAndName) => AddUser(phoneAndName);

		// ExecutorsView's "new number": the same dialog, then the list reloads.
		public static async Task AddContact(ExecutorsViewModel screen, string phoneAndName)
		{
			if (await AddUser(phoneAndName))
				await screen.LoadData();
		}

		// "New group": OK stays disabled while the name is blank; SelectUsers opens for its members.
		public static Task AddGroup(ContactsViewModel screen, string name)
			=> string.IsNullOrWhiteSpace(name) ? Task.CompletedTask : HomeViewModel.AddGroup(name, true, false);

		// ExecutorsView's "new group": the group comes back as executor when SelectUsers closes; this screen closes.
		public static async Task AddGroup(ExecutorsViewModel screen, string name)
		{
			if (string.IsNullOrWhiteSpace(name))
				return;
			await HomeViewModel.AddGroup(name, true, true);
			screen.Close();
		}

		private static async Task<bool> AddUser(string phoneAndName)
		{
			var words = (phoneAndName ?? "").Split(' ', 2);
			if (!ValidatePhone(words[0]))
				throw new ArgumentException("OK stays disabled: not a phone (+ and 10 to 15 digits)");
			await HomeViewModel.AddUser(new AddedUser { Phone = words[0], Name = words.Length > 1 ? words[1] : "" });
			return true;
		}
	}
}
