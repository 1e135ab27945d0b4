using Galtetec.Core.Models;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels;
using Galtetec.Core.ViewModels.Contacts;
using MvvmCross.Platform;
using Xunit;
using TaskStatus = Galtetec.Core.Models.TaskStatus;

namespace Galtetec.Tests
{
	/// <summary>The local store as a screen reads it with the Core's own SQL.</summary>
	public class StoreTests
	{
		static ISyncService Store => Mvx.Resolve<ISyncService>();

		[Fact]
		public async Task ContactsScreenCountsGroupTasksWithItsGivenSql()
		{
			// A signed-in user's device (token and profile kept), on Home.
			var device = Device.Start(Harness.Folder("t1", "{\"id\":\"me\",\"phone\":\"79001234567\",\"profile\":{\"name\":\"Ann\"}}"));
			var home = device.Wait<HomeViewModel>();
			var contact = new Contact { id = "u1", Name = "Bob", isRegistered = true };
			await Store.UpdateOrInsertContact(contact, false);
			await Store.UpdateOrInsertGroup(new Group { id = "g1", title = "Team", contacts = { contact } });
			var task = new TaskEventData { id = "t1", title = "T", scheduler = "me", executor = "g1", friend_group_id = "g1", status = TaskStatus.@new };
			task.users.Add(new TaskUser { id = "u1", status = TaskStatus.@new });
			await Store.UpdateOrInsertTask(task, false);

			device.Do("pick MenuItems " + home.MenuItems.FindIndex(m => m.Section == HomeViewModel.Section.Contacts) + " SelectMenuItemCommand");
			var contacts = device.Wait<ContactsViewModel>();
			// The screen's own refresh, awaited so that a failing SQL text fails here.
			await contacts.RefreshItems(false);
			Assert.Equal(1, contacts.Contacts.Single(c => c.Contact.id == "g1").NewTasksCount);
		}
	}
}
