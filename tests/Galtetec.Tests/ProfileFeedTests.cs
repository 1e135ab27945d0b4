using Galtetec.Core;
using Galtetec.Core.Models;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels;
using Galtetec.Core.ViewModels.Feed;
using Galtetec.Core.ViewModels.Tasks;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using Xunit;
using static Galtetec.Tests.ContactTests;

namespace Galtetec.Tests
{
	/// <summary>The feed (J26) and the own profile (J27).</summary>
	public class ProfileFeedTests
	{
		[Fact]
		public void J26_FeedPagesAndOpensTheTaskAnEventNames()
		{
			var (a, b) = Harness.People("Bob");
			var list = Contacts(a);
			a.Do($"do Contacts[{Row(list, "Bob")}].OpenCommand").Wait<ContactTasksViewModel>();
			a.Do("do AddUserTaskCommand").Wait<AddTaskViewModel>();
			a.Do("set Title Paint the fence", "do OkCommand", "back");
			var profile = a.Do($"do Contacts[{Row(list, "Bob")}].EditCommand").Wait<ContactProfileViewModel>();
			Harness.Until(() => profile.UserName == "Bob", "profile loaded");
			// 41 renames: more events than one page of 40.
			a.Do(Enumerable.Range(0, 41).Select(i => "do RenameCommand").ToArray());
			a.Sync();

			Home(a);
			var feed = a.Do("pick MenuItems 3").Wait<FeedViewModel>();
			a.Do("do LoadEvents");
			Assert.Equal(40, feed.Events.Count);
			Assert.True(feed.HasRemain);
			a.Do("do LoadAndAddEvents");
			Assert.False(feed.HasRemain);
			Assert.Equal(44, feed.Events.Select(e => e.EventId).Distinct().Count());
			Assert.Equal(feed.Events.Select(e => e.EventId).OrderByDescending(i => i), feed.Events.Select(e => e.EventId));

			var task = feed.Events.ToList().FindIndex(e => e.EventType == EventType.createNewTaskEvent);
			Assert.Equal("Paint the fence", feed.Events[task].Title);
			a.Do($"do Events[{task}].NavigateToEventCommand");
			Assert.Equal("Paint the fence", a.Wait<UserTaskViewModel>().TaskEventData.title);
		}

		[Fact]
		public void J27_OwnProfileSavedAndSeenByContacts()
		{
			var (a, b) = Harness.People("Bob");
			Contacts(a);
			Home(a);
			var profile = a.Do("pick MenuItems 0").Wait<ProfileViewModel>();
			var image = Path.Combine(a.DataDir, "me.jpg");
			File.WriteAllBytes(image, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 });
			a.Do("set Name Anna", "set Email ann@example.org", "set Description Painter", "set EmailNotifications false",
				"set SoundNotifications false", "set SearchParticipation true", "pick TasksSortOrderValues 1 TasksSortOrder");
			var user = Harness.Server.State.FindUser(a.Phone);
			Harness.Until(() => user.TasksSort["b_work"].ToString() == "-time.begin", "sort order on the server");

			// The avatar's profile event is on its way once the screen says so; the syncs below send it before the save's.
			var posted = false;
			var token = Mvx.Resolve<IMvxMessenger>().Subscribe<AvatarUpdatedMessage>(m => posted = true);
			a.Do("set AvatarBitmap " + image, "do PostAvatarCommand");
			Harness.Until(() => posted, "avatar posted");
			GC.KeepAlive(token);
			Assert.Equal(File.ReadAllBytes(image), Harness.Server.State.Avatar(GaltetecSingletone.Profile.profile.avatar));
			a.Sync();
			a.Do("do SaveProfileCommand");
			Harness.Until(() => user.Profile["name"].ToString() == "Anna", "profile sent");
			a.Sync();

			var p = user.Profile;
			Assert.Equal(("Anna", "ann@example.org", "Painter", "false", "false"),
				(p["name"].ToString(), p["email"].ToString(), p["description"].ToString(), p["emailNotifications"].ToString(), p["soundNotifications"].ToString()));
			Assert.True(user.Sp);

			var list = Contacts(b);
			var ann = list.Contacts[Row(list, "Anna")];
			Assert.Equal(GaltetecService.ApiUrl + user.Profile["avatar"], ann.AvatarUrl);
		}
	}
}
