// Stands in for the Droid views' own dialogs that call the Core with no command in between: the "add" popups of HomeView
// (over the contacts list) and ExecutorsView, and the contacts list's pull to refresh. The presenter offers each as `do <Name> <text>` on the screen it takes.
using System.Text.RegularExpressions;
using MvvmCross.Platform;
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

		// ContactsView's pull to refresh.
		public static Task Refresh(ContactsViewModel screen) => Mvx.Resolve<ISyncService>().Sync(true, false);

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
