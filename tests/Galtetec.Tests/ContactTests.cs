using Galtetec.Core;
using Galtetec.Core.Models;
using Galtetec.Core.Properties;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels;
using Galtetec.Core.ViewModels.Contacts;
using Galtetec.Core.ViewModels.Tasks;
using MvvmCross.Platform;
using Newtonsoft.Json;
using Xunit;

namespace Galtetec.Tests
{
	/// <summary>Contact and group jobs (J18–J25) between users on the replacement server, and the rules they rest on.</summary>
	public class ContactTests
	{
		// ---- helpers ----

		/// <summary>The device's host started again, on Home.</summary>
		internal static Device Home(Device device)
		{
			device.Restart().Wait<HomeViewModel>();
			return device;
		}

		/// <summary>Contacts after a pull: the device's host started again and Contacts picked, or the Contacts shown.</summary>
		internal static ContactsViewModel Contacts(Device device, bool restart = true)
		{
			if (restart)
				Home(device).Do("pick MenuItems 2");
			var list = device.Wait<ContactsViewModel>();
			device.Do("do Refresh");
			Thread.Sleep(200);
			Harness.Until(() => list.GroupedList.Count == 3 && !list.IsLoading, "contacts loaded");
			return list;
		}

		internal static int Row(ContactsViewModel list, string name)
			=> list.Contacts.ToList().FindIndex(c => c.Name == name);

		internal static string Section(ContactsViewModel list, string name)
			=> list.GroupedList.First(g => g.Any(c => c.Name == name)).Key;

		/// <summary>The user's groups as the server keeps them.</summary>
		static System.Text.Json.Nodes.JsonArray ServerGroups(Device device)
			=> (System.Text.Json.Nodes.JsonArray)Harness.Server.State.AllData(Harness.Server.State.FindUser(device.Phone))["groups"];

		// ---- one test a job ----

		[Fact]
		public void J18_ContactsListHasIncomingContactsAndOutgoingWithTaskCounts()
		{
			var (a, b) = Harness.People("Bob");
			var c = Device.SignUp("Cid");
			Contacts(c);
			c.Do($"do AddContact +{a.Phone} Ann");
			c.Sync();

			var list = Contacts(a);
			a.Do("do AddContact +" + Harness.NewPhone() + " Nobody");
			a.Do($"do Contacts[{Row(list, "Bob")}].OpenCommand").Wait<ContactTasksViewModel>();
			a.Do("do AddUserTaskCommand").Wait<AddTaskViewModel>();
			a.Do("set Title Paint the fence", "do OkCommand");
			Harness.Until(() => a.Screen is ContactTasksViewModel, "back on Bob's tasks");
			a.Do("back");
			list = Contacts(a, false);

			Assert.Equal(new[] { Strings.Incoming, Strings.Contacts, Strings.Outgoing }, list.GroupedList.Select(g => g.Key));
			Assert.Equal(Strings.Incoming, Section(list, "Cid"));
			Assert.Equal(Strings.Contacts, Section(list, "Bob"));
			Assert.Equal(Strings.Outgoing, Section(list, "Nobody"));
			Assert.Equal(1, list.Contacts[Row(list, "Bob")].NewTasksCount);
		}

		[Fact]
		public void J19_AddContactByPhone()
		{
			var a = Device.SignUp("Ann");
			var b = Device.SignUp("Bob");
			var nobody = Harness.NewPhone();
			Contacts(a);
			a.Do($"do AddContact +{b.Phone} Bobby", $"do AddContact +{nobody} Nobody");
			var list = Contacts(a, false);
			Assert.Equal(Strings.Outgoing, Section(list, "Bobby"));
			Assert.Equal(Strings.Outgoing, Section(list, "Nobody"));
			Assert.False(list.Contacts[Row(list, "Nobody")].IsRegistered);

			// A number already among the contacts, or my own, adds nothing and queues nothing.
			a.Do($"do AddContact +{b.Phone} Again", $"do AddContact +{a.Phone} Me");
			Assert.False(GaltetecSingletone.NeedSync);
			Assert.Equal(2, Mvx.Resolve<ISyncService>().GetContacts().Result.Count);

			list = Contacts(b);
			Assert.Equal(Strings.Incoming, Section(list, "Ann"));
		}

		[Fact]
		public void RequestStaysOutgoingOnTheAddersOtherDevice()
		{
			var a = Device.SignUp("Ann");
			var c = Device.SignUp("Cid");
			var other = Device.SignUp("Ann", a.Phone);
			Contacts(a);
			a.Do($"do AddContact +{c.Phone} Cid");
			Home(other);
			Harness.Until(() => Mvx.Resolve<ISyncService>().GetContacts().Result.Any(x => x.phone == c.Phone && x.request == RequestType.Outgoing), "outgoing request");
		}

		[Fact]
		public void J20_ApprovedRequestMakesBothContacts()
		{
			var (a, b) = Harness.People("Bob");
			Assert.Equal(Strings.Contacts, Section(Contacts(b), "Ann"));
			Assert.Equal(Strings.Contacts, Section(Contacts(a), "Bob"));
		}

		[Fact]
		public void J21_RemovedContactLeavesBothLists()
		{
			var (a, b) = Harness.People("Bob");
			var list = Contacts(a);
			a.Do($"do Contacts[{Row(list, "Bob")}].DeleteCommand");
			Harness.Until(() => Row(list, "Bob") < 0, "row removed");
			Assert.All(list.GroupedList, g => Assert.DoesNotContain(g, c => c.Name == "Bob"));
			a.Sync();
			Assert.Empty(Mvx.Resolve<ISyncService>().GetContacts().Result);
			list = Contacts(b);
			Assert.Equal(-1, Row(list, "Ann"));
			Assert.Empty(Mvx.Resolve<ISyncService>().GetContacts().Result);
		}

		[Fact]
		public void J22_RenamedContactOnlyForMe()
		{
			var (a, b) = Harness.People("Bob");
			var list = Contacts(a);
			var profile = a.Do($"do Contacts[{Row(list, "Bob")}].EditCommand").Wait<ContactProfileViewModel>();
			Harness.Until(() => profile.UserName == "Bob", "profile loaded");
			a.Do("set UserName Bob the builder", "do RenameCommand", "back");
			list = Contacts(a);
			Assert.True(Row(list, "Bob the builder") >= 0);

			Contacts(b);
			Assert.Equal("Bob", GaltetecSingletone.Profile.profile.name);
			Assert.Equal("Bob", Harness.Server.State.FindUser(b.Phone).Profile["name"].ToString());
		}

		[Fact]
		public void J23_ContactProfileAndItsIncomingAndOutgoingForms()
		{
			var a = Device.SignUp("Ann");
			var b = Device.SignUp("Bob");
			var nobody = Harness.NewPhone();
			Contacts(a);
			a.Do($"do AddContact +{b.Phone} Bobby", $"do AddContact +{nobody} Nobody");
			a.Sync();

			var list = Contacts(b);
			var incoming = b.Do($"do Contacts[{Row(list, "Ann")}].OpenCommand").Wait<ContactProfileIncomingViewModel>();
			Harness.Until(() => incoming.UserName == "Ann", "incoming profile");
			Assert.Equal("+" + a.Phone, incoming.Phone);
			Assert.Equal("-", incoming.Description);
			b.Do("do ApproveCommand");
			Assert.Same(list, b.Wait<ContactsViewModel>());
			b.Sync();

			list = Contacts(a);
			var outgoing = a.Do($"do Contacts[{Row(list, "Nobody")}].OpenCommand").Wait<ContactProfileOutgoingViewModel>();
			Harness.Until(() => outgoing.Phone == "+" + nobody, "outgoing profile");
			a.Do("back");
			var profile = a.Do($"do Contacts[{Row(list, "Bobby")}].EditCommand").Wait<ContactProfileViewModel>();
			Harness.Until(() => profile.UserName == "Bobby", "contact profile");
			Assert.Equal("+" + b.Phone, profile.Phone);
			a.Do("do DeleteCommand");
			Harness.Until(() => Row(list, "Bobby") < 0, "deleted from the profile");
			Assert.All(list.GroupedList, g => Assert.DoesNotContain(g, c => c.Name == "Bobby"));
		}

		[Fact]
		public void J24_TasksWithOneContactAndOneGroup()
		{
			var (a, b) = Harness.People("Bob");
			var list = Contacts(a);
			var tasks = a.Do($"do Contacts[{Row(list, "Bob")}].OpenCommand").Wait<ContactTasksViewModel>();
			Harness.Until(() => tasks.LastActivity != "", "last seen");
			Assert.Equal("Bob", tasks.UserName);
			Assert.StartsWith(string.Format(Strings.LastSeenToday, ""), tasks.LastActivity);
			a.Do("do AddUserTaskCommand").Wait<AddTaskViewModel>();
			a.Do("set Title Paint the fence", "do OkCommand");
			Harness.Until(() => tasks.MyTasks.Any(t => t.TaskEventData.title == "Paint the fence"), "task in Bob's list");
			var profile = a.Do("do OpenProfileCommand").Wait<ContactProfileViewModel>();
			Harness.Until(() => profile.UserName == "Bob", "Bob's profile");
			a.Do("back", "back");

			var members = a.Do("do AddGroup Team").Wait<SelectUsersViewModel>();
			Harness.Until(() => members.Contacts.Count == 1, "members to pick");
			a.Do("set Contacts[0].Selected true", "do Close");
			list = Contacts(a, false);
			var group = a.Do($"do Contacts[{Row(list, "Team")}].OpenCommand").Wait<ContactTasksViewModel>();
			Harness.Until(() => group.UserName == "Team", "group tasks");
			Assert.True(group.IsGroup);
			Assert.Equal("Bob", group.LastActivity);
			members = a.Do("do OpenProfileCommand").Wait<SelectUsersViewModel>();
			Harness.Until(() => members.Group?.title == "Team" && members.Contacts.SingleOrDefault()?.Selected == true, "the group's members");
		}

		[Fact]
		public void J25_GroupCreatedRenamedChangedAndDeleted()
		{
			var (a, b) = Harness.People("Bob");
			var list = Contacts(a);
			var members = a.Do("do AddGroup Team").Wait<SelectUsersViewModel>();
			Harness.Until(() => members.Contacts.Count == 1, "members to pick");
			a.Do("set Contacts[0].Selected true", "set Title Crew", "set Contacts[0].Selected false", "set Contacts[0].Selected true", "do Close");
			list = Contacts(a, false);
			Assert.Equal(Strings.Contacts, Section(list, "Crew"));
			var group = ServerGroups(a).Single();
			Assert.Equal("Crew", group["title"].ToString());
			Assert.NotNull(group["activityTime"]);
			Assert.Equal(Harness.Server.State.FindUser(b.Phone).Id, group["users"][0].ToString());

			a.Do($"do Contacts[{Row(list, "Crew")}].DeleteCommand");
			Harness.Until(() => Row(list, "Crew") < 0, "group row removed");
			Assert.All(list.GroupedList, g => Assert.DoesNotContain(g, c => c.Name == "Crew"));
			a.Sync();
			Assert.Empty(ServerGroups(a));
		}

		[Fact]
		public void GroupMadeAndPickedInExecutorsKeepsItsMembersAndCannotBeDeletedWithTasks()
		{
			var (a, b) = Harness.People("Bob");
			Home(a);
			var task = a.Do("do AddTaskCommand").Wait<AddTaskViewModel>();
			a.Do("do OpenExecutorsListCommand").Wait<ExecutorsViewModel>();
			var members = a.Do("do AddGroup Team").Wait<SelectUsersViewModel>();
			Harness.Until(() => members.Contacts.Count == 1, "members to pick");
			a.Do("set Contacts[0].Selected true");
			// The tick is stored in the background; a person closes after it.
			Harness.Until(() => Mvx.Resolve<ISyncService>().GetGroups().Result.Single(g => g.title == "Team").contacts.Count == 1, "member stored");
			a.Do("do Close");
			Assert.Same(task, a.Wait<AddTaskViewModel>());
			Harness.Until(() => task.TaskUsers.Count == 1, "group as executor");
			Assert.True(task.IsGroupTask);

			// A member picked again is refused.
			var executors = a.Do("do AddUserCommand").Wait<ExecutorsViewModel>();
			Harness.Until(() => executors.Contacts.Count == 1, "people to pick");
			a.Output.GetStringBuilder().Clear();
			a.Do("pick Contacts 0");
			Harness.Until(() => a.Output.ToString().Contains(Strings.UserAlreadyExists), "UserAlreadyExists");
			Assert.Single(task.TaskUsers);
			a.Do("set Title Paint the fence", "do OkCommand");
			Harness.Until(() => a.Screen is HomeViewModel, "task saved");

			var list = Contacts(a.Do("pick MenuItems 2"), false);
			a.Do($"do Contacts[{Row(list, "Team")}].DeleteCommand");
			Harness.Until(() => a.Output.ToString().Contains(string.Format(Strings.UnableToDeleteGroup, "Team")), "UnableToDeleteGroup");
			a.Sync();
			Assert.True(Row(list, "Team") >= 0);
			Assert.Single(ServerGroups(a));
		}

		[Fact]
		public void ContactWithNoNameIsListedAmongGroupMembersAndExecutors()
		{
			var a = Device.SignUp("Ann");
			Assert.Null(new SelectUsersViewModel().Title);
			Contacts(a);
			a.Do($"do AddContact +{Harness.NewPhone()}");
			var members = a.Do("do AddGroup Team").Wait<SelectUsersViewModel>();
			Harness.Until(() => members.Contacts.Count == 1 && members.GroupedList.Single().Key == "", "members to pick");
			Home(a).Do("do AddTaskCommand").Wait<AddTaskViewModel>();
			var executors = a.Do("do OpenExecutorsListCommand").Wait<ExecutorsViewModel>();
			Harness.Until(() => executors.GroupedList.Any(g => g.Key == ""), "executors to pick");
		}

		// ---- the rules the jobs rest on ----

		[Fact]
		public void ContactConverterReadsTheNestedProfileAndWritesItBack()
		{
			var contact = JsonConvert.DeserializeObject<Contact>(@"{""id"":""u2"",""request"":""Incoming"",""phone"":""79001112233"",""activityTime"":""1700000000"",
				""last_activity"":1700000001.5,""isRegistered"":true,""profile"":{""name"":""Bob"",""avatar"":""/media/avatars/b.jpg"",""email"":""bob@example.org"",""description"":""Builder""}}");
			Assert.Equal(("u2", RequestType.Incoming, "79001112233", "1700000000", 1700000001.5, true),
				(contact.id, contact.request, contact.phone, contact.activityTime, contact.last_activity, contact.isRegistered));
			Assert.Equal(("Bob", "/media/avatars/b.jpg", "bob@example.org", "Builder"), (contact.Name, contact.Avatar, contact.Email, contact.Description));

			contact.Name = "Bobby";
			var written = Newtonsoft.Json.Linq.JObject.Parse(JsonConvert.SerializeObject(contact));
			Assert.Equal("Bobby", (string)written["profile"]["name"]);
			Assert.Equal("Builder", (string)written["profile"]["description"]);
			Assert.Equal("Bobby", JsonConvert.DeserializeObject<Contact>(written.ToString()).Name);
		}

		[Fact]
		public void LastSeenSaysTodayYesterdayOrTheDate()
		{
			var (a, b) = Harness.People("Bob");
			var bob = Harness.Server.State.FindUser(b.Phone);
			var list = Contacts(a);
			foreach (var (seen, words) in new[] { (DateTime.Now, Strings.LastSeenToday), (DateTime.Today.AddDays(-1).AddHours(10), Strings.LastSeenYesterday), (new DateTime(2020, 2, 3, 10, 5, 0), Strings.LastSeen) })
			{
				bob.LastActivity = new DateTimeOffset(seen).ToUnixTimeSeconds();
				var tasks = a.Do($"do Contacts[{Row(list, "Bob")}].OpenCommand").Wait<ContactTasksViewModel>();
				var expected = string.Format(words, seen.ToString(words == Strings.LastSeen ? "g" : "t"));
				Harness.Until(() => tasks.LastActivity == expected, expected + ", not " + tasks.LastActivity);
				a.Do("back");
			}
		}
	}
}
