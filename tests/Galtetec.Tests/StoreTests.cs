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
		public async Task TaskWithChildrenRoundTripsAndDropsChildrenLeftOut()
		{
			SignedIn();
			var task = new TaskEventData { id = "t1", title = "T", scheduler = "me", executor = "u1", status = TaskStatus.work, time_begin = 5, archive_scheduler = true };
			task.comments.Add(new CommentObj { id = "c1", text = "hi", userId = "me" });
			task.files.Add(new FileObj { id = "f1", name = "a.txt", size = 3 });
			task.subclauses.Add(new SubClausesObj("s1", "one"));
			task.subclauses.Add(new SubClausesObj("s2", "two"));
			task.users.Add(new TaskUser { id = "u1", status = TaskStatus.@new });
			await Store.UpdateOrInsertTask(task, false);

			var stored = await Store.GetTaskById("t1");
			Assert.Equal(("T", "u1", TaskStatus.work, 5.0, true), (stored.title, stored.executor, stored.status, stored.time_begin, stored.archive_scheduler));
			Assert.Equal(("c1", "hi", "t1"), (stored.comments.Single().id, stored.comments.Single().text, stored.comments.Single().taskId));
			Assert.Equal(("f1", 3, "t1"), (stored.files.Single().id, stored.files.Single().size, stored.files.Single().task_id));
			Assert.Equal(new[] { "one", "two" }, stored.subclauses.Select(s => s.text).OrderBy(t => t));
			Assert.Equal(("u1", TaskStatus.@new), (stored.users.Single().id, stored.users.Single().status));
			Assert.Equal("t1", (await Store.GetUserTasks("u1", true)).Single().id);

			stored.subclauses.RemoveAll(s => s.id == "s1");
			stored.comments.Clear();
			await Store.UpdateOrInsertTask(stored, false);
			var again = await Store.GetTaskById("t1");
			Assert.Equal("s2", again.subclauses.Single().id);
			Assert.Empty(again.comments);
			var db = await Mvx.Resolve<IDatabaseService>().GetConnection();
			Assert.Equal(1, await db.Table<SubClausesObj>().CountAsync());
			Assert.Equal(0, await db.Table<CommentObj>().CountAsync());
			Assert.Equal(1, await db.Table<TaskUser>().CountAsync());

			await Store.DeleteTask(again, false);
			Assert.Null(await Store.GetTaskById("t1"));
			Assert.Equal(0, await db.Table<FileObj>().CountAsync());
		}

		[Fact]
		public async Task ContactInGroupRoundTrips()
		{
			SignedIn();
			var contact = new Contact { id = "u1", Name = "Bob", phone = "79007654321", request = RequestType.None, isRegistered = true };
			await Store.UpdateOrInsertContact(contact, false);
			await Store.UpdateOrInsertGroup(new Group { id = "g1", title = "Team", contacts = { contact } });

			var stored = await Mvx.Resolve<IDatabaseService>().GetContactById("u1");
			Assert.Equal(("Bob", "79007654321", true), (stored.Name, stored.phone, stored.isRegistered));
			var group = (await Store.GetGroups()).Single();
			Assert.Equal(("g1", "Team", "u1"), (group.id, group.title, group.contacts.Single().id));

			// Writing the contact row keeps its group link; deleting the contact drops it.
			stored.Name = "Robert";
			await Store.UpdateOrInsertContact(stored, false);
			Assert.Equal("Robert", (await Store.GetGroups()).Single().contacts.Single().Name);
			await Store.DeleteContact(stored);
			Assert.Empty((await Store.GetContacts()));
			Assert.Empty((await Store.GetGroups()).Single().contacts);
		}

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
