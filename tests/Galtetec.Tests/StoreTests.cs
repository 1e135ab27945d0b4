using Galtetec.Core.Models;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels;
using Galtetec.Core.ViewModels.Contacts;
using Galtetec.Host;
using MvvmCross.Platform;
using Xunit;
using TaskStatus = Galtetec.Core.Models.TaskStatus;

namespace Galtetec.Tests
{
	/// <summary>The local store through the Core's calls: ISyncService's store members and IDatabaseService, over the SQLite.Net shim.</summary>
	public class StoreTests
	{
		/// <summary>A signed-in user's device (token and profile kept), on Home.</summary>
		static Device SignedIn()
		{
			var dir = Path.Combine(Path.GetTempPath(), "galtetec-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			var preferences = new HostSharedPreferenceManager(dir);
			preferences.WriteString("token", "t1");
			preferences.WriteString("initMe", "{\"id\":\"me\",\"phone\":\"79001234567\",\"profile\":{\"name\":\"Ann\"}}");
			var device = Device.Start(dir);
			device.Wait<HomeViewModel>();
			return device;
		}

		static ISyncService Store => Mvx.Resolve<ISyncService>();

		[Fact]
		public async Task ContactsScreenCountsGroupTasksWithItsGivenSql()
		{
			var device = SignedIn();
			var contact = new Contact { id = "u1", Name = "Bob", isRegistered = true };
			await Store.UpdateOrInsertContact(contact, false);
			await Store.UpdateOrInsertGroup(new Group { id = "g1", title = "Team", contacts = { contact } });
			var task = new TaskEventData { id = "t1", title = "T", scheduler = "me", executor = "g1", friend_group_id = "g1", status = TaskStatus.@new };
			task.users.Add(new TaskUser { id = "u1", status = TaskStatus.@new });
			await Store.UpdateOrInsertTask(task, false);

			var home = device.Wait<HomeViewModel>();
			device.Do("pick MenuItems " + home.MenuItems.FindIndex(m => m.Section == HomeViewModel.Section.Contacts) + " SelectMenuItemCommand");
			var contacts = device.Wait<ContactsViewModel>();
			// The screen's own refresh, awaited so that a failing SQL text fails here.
			await contacts.RefreshItems(false);
			Assert.Equal(1, contacts.Contacts.Single(c => c.Contact.id == "g1").NewTasksCount);
		}
	}
}
