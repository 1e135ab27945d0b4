using Galtetec.Core;
using Galtetec.Core.Helpers;
using Galtetec.Core.Properties;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels;
using Galtetec.Core.ViewModels.Contacts;
using Galtetec.Core.ViewModels.Tasks;
using MvvmCross.Platform;
using Xunit;
using Xunit.Abstractions;
using TaskStatus = Galtetec.Core.Models.TaskStatus;

namespace Galtetec.Tests
{
	/// <summary>Task jobs J3–J8 (browse, create, executors, edit, subclauses, repeat), then the date setters and the reassign on OK.</summary>
	public class TaskTests
	{
		readonly ITestOutputHelper _log;
		readonly List<Device> _devices = new List<Device>();

		public TaskTests(ITestOutputHelper log) { _log = log; }

		// On a failure every device's screens are shown.
		void Run(Action test)
		{
			try { test(); }
			catch
			{
				foreach (var device in _devices)
					_log.WriteLine("==== +" + device.Phone + "\n" + device.Output);
				throw;
			}
		}

		Device SignUp(string name)
		{
			var device = Device.SignUp(name);
			_devices.Add(device);
			return device;
		}

		/// <summary>Ann and her contacts (Harness.People), shown on a failure.</summary>
		Device[] People(params string[] friends)
		{
			var people = Harness.People(friends);
			_devices.AddRange(people);
			return people;
		}

		/// <summary>A drawer section from home: 0 profile, 1 my tasks, 2 contacts.</summary>
		static T Screen<T>(Device device, int menuItem) where T : class
		{
			device.Wait<HomeViewModel>();
			device.Do("pick MenuItems " + menuItem);
			return device.Wait<T>();
		}

		static TasksViewModel MyTasks(Device device, int count)
		{
			var tasks = Screen<TasksViewModel>(device, 1);
			Harness.Until(() => !tasks.IsLoading && tasks.MyTasks.Count(t => t.TaskEventData.id != null) == count, count + " tasks");
			return tasks;
		}

		/// <summary>A contact's or group's task list, opened from Contacts.</summary>
		static ContactTasksViewModel ContactTasks(Device device, string name)
		{
			var contacts = Screen<ContactsViewModel>(device, 2);
			Harness.Until(() => contacts.Contacts.Any(c => c.Contact.Title == name), name);
			device.Do($"do Contacts[{contacts.Contacts.ToList().FindIndex(c => c.Contact.Title == name)}].OpenCommand");
			return device.Wait<ContactTasksViewModel>();
		}

		/// <summary>A row tapped: the list's EditCommand opens the screen for the task's status.</summary>
		static T Open<T>(Device device, TasksViewModel list, string title) where T : BaseTaskViewModel
		{
			device.Do("pick MyTasks " + list.MyTasks.ToList().FindIndex(t => t.Title == title), "do EditCommand");
			var screen = device.Wait<T>();
			Assert.Equal(title, screen.Title);
			return screen;
		}

		/// <summary>The add-task screen filled in and applied; it waits for the save, which runs on after the screen closes.</summary>
		static void Add(Device device, params string[] lines)
		{
			var add = device.Wait<AddTaskViewModel>();
			device.Do(lines);
			device.Do("do OkCommand");
			Harness.Until(() => Mvx.Resolve<ISyncService>().GetTaskById(add.TaskEventData.id).Result != null, "saved");
		}

		/// <summary>A group of Ann's made as HomeView's add-group dialog does, with the members ticked on the screen it opens.</summary>
		static void Group(Device device, string title, params string[] members)
		{
			HomeViewModel.AddGroup(title).Wait();
			var select = device.Wait<SelectUsersViewModel>();
			Harness.Until(() => select.Contacts.Count > 0, "contacts to pick");
			foreach (var member in members)
				device.Do($"set Contacts[{select.Contacts.FindIndex(c => c.Name == member)}].Selected true");
			Harness.Until(() => select.Group.contacts.Count == members.Length, "members");
			device.Do("back");
		}

		/// <summary>Ann's group "Team" of the members and its task "Team dinner", added on the group's task list, which stays shown.</summary>
		static ContactTasksViewModel TeamDinner(Device ann, params string[] members)
		{
			Group(ann, "Team", members);
			var team = ContactTasks(ann, "Team");
			var add = ann.Do("do AddUserTaskCommand").Wait<AddTaskViewModel>();
			Harness.Until(() => add.TaskUsers.Count == members.Length, "the group's members");
			Add(ann, "set Title Team dinner");
			Harness.Until(() => team.MyTasks.Count == 1, "group task listed");
			return team;
		}

		static void Alert(Device device, string text)
		{
			Harness.Until(() => device.Output.ToString().Contains(": " + text + "\n"), text);
		}

		[Fact]
		public void J3_BrowseSectionsSortArchiveAndMarkAsRead()
		{
			Run(() =>
			{
				var (ann, bob) = People("Bob");
				var tomorrow = DateTime.Today.AddDays(1);
				ContactTasks(ann, "Bob");
				ann.Do("do AddUserTaskCommand");
				Add(ann, "set Title From Ann");
				ann.Do("back", "back").Sync();

				bob.Sync(true);
				bob.Do("do AddTaskCommand");
				Add(bob, "set Title Later", $"set BeginDate {tomorrow.AddHours(10):s}");
				bob.Do("do AddTaskCommand");
				Add(bob, "set Title Sooner", $"set BeginDate {tomorrow.AddHours(9):s}");
				bob.Do("do AddTaskCommand");
				Add(bob, "set Title Done");
				var tasks = MyTasks(bob, 4);
				Assert.Equal(new[] { Strings.Incoming, Strings.Active }, tasks.GroupedList.Select(g => g.Key));
				// The server's default sort key "time.begin": oldest start first.
				Assert.Equal(new[] { "From Ann", "Done", "Sooner", "Later" }, tasks.MyTasks.Select(t => t.Title));
				Assert.True(tasks.MyTasks[0].Highlighted);

				// A task opened from the list shows that task.
				Open<MyWorkTaskViewModel>(bob, tasks, "Later");
				bob.Do("back");

				// Marked as read when the row is selected; the server's flag goes too.
				bob.Do("do MyTasks[0].MarkAsRead");
				Harness.Until(() => !tasks.MyTasks[0].Highlighted, "read");

				// Completed, then archived: only the load-archive row is left, which shows the archive, then hides it.
				bob.Do("do MyTasks[1].CompleteCommand");
				Assert.Equal(Strings.Completed, tasks.GroupedList.Last().Key);
				bob.Do($"do MyTasks[{tasks.MyTasks.ToList().FindIndex(t => t.Title == "Done")}].ArchiveCommand");
				Harness.Until(() => tasks.MyTasks.Any(t => t.IsLoadArchiveButton) && tasks.MyTasks.All(t => t.Title != "Done"), "archived");
				bob.Do($"pick MyTasks {tasks.MyTasks.Count - 1}", "do EditCommand");
				Harness.Until(() => tasks.MyTasks.Any(t => t.Title == "Done") && tasks.MyTasks.Last().IsHideArchiveButton, "archive shown");
				bob.Do($"pick MyTasks {tasks.MyTasks.Count - 1}", "do EditCommand");
				Harness.Until(() => tasks.MyTasks.All(t => t.Title != "Done") && tasks.MyTasks.Last().IsLoadArchiveButton, "archive hidden");

				bob.Do("back").Sync();
				Assert.False(MyTasks(bob, 3).MyTasks[0].Highlighted);

				// The other sort key from the profile screen: newest start first.
				var profile = Screen<ProfileViewModel>(bob.Do("back"), 0);
				profile.TasksSortOrder = profile.TasksSortOrderValues.Single(v => v.Value == "-time.begin");
				tasks = MyTasks(bob.Do("back"), 3);
				Assert.Equal(new[] { "From Ann", "Later", "Sooner" }, tasks.MyTasks.Where(t => t.TaskEventData.id != null).Select(t => t.Title));
			});
		}

		[Fact]
		public void ReadTaskLeavesItsRowUnmarked()
		{
			Run(() =>
			{
				var (ann, bob) = People("Bob");
				ContactTasks(ann, "Bob");
				ann.Do("do AddUserTaskCommand");
				Add(ann, "set Title From Ann");
				var tasks = MyTasks(bob.Restart(), 1);
				Assert.True(tasks.MyTasks[0].Highlighted);
				Open<NewTaskViewModel>(bob, tasks, "From Ann");
				bob.Do("back");
				Harness.Until(() => !tasks.MyTasks[0].Highlighted, "read");
			});
		}

		/// <summary>An executor picked on the add-task screen, from the people and groups ExecutorsViewModel lists.</summary>
		static void PickExecutor(Device device, string name)
		{
			device.Do("do OpenExecutorsListCommand");
			var executors = device.Wait<ExecutorsViewModel>();
			Harness.Until(() => executors.Contacts.Any(c => c.Title == name), name);
			device.Do("pick Contacts " + executors.Contacts.ToList().FindIndex(c => c.Title == name));
			device.Wait<AddTaskViewModel>();
		}

		[Fact]
		public void J4_CreateForMyselfForContactAndForGroup()
		{
			Run(() =>
			{
				var (ann, bob) = People("Bob");
				ann.Do("do AddTaskCommand");
				ann.Wait<AddTaskViewModel>().Title = "   ";
				Add(ann);
				Assert.Equal(Strings.NonameTask, MyTasks(ann, 1).MyTasks[0].Title);

				ann.Do("back", "do AddTaskCommand");
				PickExecutor(ann, "Bob");
				Harness.Until(() => ann.Wait<AddTaskViewModel>().Executor == "Bob", "Bob as executor");
				Add(ann, "set Title For Bob");

				// A group with nobody in it: the task is refused and its screen stays.
				Group(ann, "Nobody");
				ann.Do("do AddTaskCommand");
				PickExecutor(ann, "Nobody");
				ann.Do("set Title Lost", "do OkCommand");
				Alert(ann, Strings.UnableToSaveTask);
				ann.Do("back");

				// The other entry: the add action on a group's own task list.
				Group(ann, "Team", "Bob");
				var team = ContactTasks(ann, "Team");
				ann.Do("do AddUserTaskCommand");
				var add = ann.Wait<AddTaskViewModel>();
				Harness.Until(() => add.TaskUsers.Count == 1, "the group's members");
				Assert.True(add.IsGroupTask);
				Add(ann, "set Title Team job");
				Harness.Until(() => team.MyTasks.Any(t => t.Title == "Team job"), "group task listed");
				ann.Do("back", "back").Sync();

				bob.Sync(true);
				var tasks = MyTasks(bob, 2);
				Assert.Equal(new[] { "For Bob", "Team job" }, tasks.MyTasks.Select(t => t.Title).OrderBy(t => t));
				Assert.All(tasks.MyTasks, t => Assert.Equal(TaskStatus.@new, t.TaskEventData.status));
			});
		}

		[Fact]
		public void J5_GroupTaskMembersAddedAndRemoved()
		{
			Run(() =>
			{
				var (ann, _, cat) = People("Bob", "Cat");
				Group(ann, "Team", "Bob", "Cat");
				ContactTasks(ann, "Team");
				ann.Do("do AddUserTaskCommand");
				var add = ann.Wait<AddTaskViewModel>();
				Harness.Until(() => add.TaskUsers.Count == 2, "the group's members");
				Add(ann, "set Title Team job");
				var team = ann.Wait<ContactTasksViewModel>();
				Harness.Until(() => team.MyTasks.Count == 1, "group task listed");
				var task = Open<GroupTaskViewModel>(ann, team, "Team job");
				Assert.Equal(2, task.TaskUsers.Count);

				// Bob is in already.
				ann.Do("do AddUserCommand");
				var executors = ann.Wait<ExecutorsViewModel>();
				Harness.Until(() => executors.Contacts.Count == 2, "people");
				ann.Do("pick Contacts " + executors.Contacts.ToList().FindIndex(c => c.Title == "Bob"));
				Alert(ann, Strings.UserAlreadyExists);

				// Cat goes after a yes; Bob, the last one, cannot.
				ann.Wait<GroupTaskViewModel>();
				ann.Do($"do TaskUsers[{task.TaskUsers.ToList().FindIndex(u => u.Title == "Cat")}].DeleteCommand", "yes");
				Harness.Until(() => task.TaskUsers.Count == 1, "Cat removed");
				ann.Do("do TaskUsers[0].DeleteCommand");
				Alert(ann, Strings.UnableRemoveUserFromExecutors);

				// Cat back in: she has the task at her next sync.
				ann.Do("do AddUserCommand");
				executors = ann.Wait<ExecutorsViewModel>();
				Harness.Until(() => executors.Contacts.Count == 2, "people");
				ann.Do("pick Contacts " + executors.Contacts.ToList().FindIndex(c => c.Title == "Cat"));
				Harness.Until(() => task.TaskUsers.Count == 2, "Cat added");
				ann.Do("back", "back", "back").Sync();
				cat.Sync(true);
				Assert.Equal("Team job", MyTasks(cat, 1).MyTasks[0].Title);
			});
		}

		[Fact]
		public void GroupTaskAcceptedByAMemberStaysInWorkForHim()
		{
			Run(() =>
			{
				var (ann, bob, _) = People("Bob", "Carl");
				TeamDinner(ann, "Bob", "Carl");
				ann.Do("back", "back").Sync();

				bob.Sync(true);
				MyTasks(bob, 1);
				bob.Do("do MyTasks[0].ApplyCommand");
				bob.Do("back").Sync();
				Assert.Equal(TaskStatus.work, MyTasks(bob, 1).MyTasks[0].TaskEventData.status);
			});
		}

		/// <summary>A member sees the group comments, his own and those to him, not the direct ones between the others.</summary>
		[Fact]
		public void DirectRepliesInAGroupTaskStayBetweenTheirTwo()
		{
			Run(() =>
			{
				var (ann, bob, carl) = People("Bob", "Carl");
				var task = Open<GroupTaskViewModel>(ann, TeamDinner(ann, "Bob", "Carl"), "Team dinner");
				ann.Do("set NewComment At seven", "do SendCommentCommand", $"do TaskUsers[{task.TaskUsers.ToList().FindIndex(u => u.Title == "Bob")}].ReplyCommand", "Bring wine, Bob");
				Harness.Until(() => task.Comments.Count == 2, "two comments");
				ann.Do("back", "back", "back").Sync();

				bob.Sync(true);
				var mine = Open<NewTaskViewModel>(bob, MyTasks(bob, 1), "Team dinner");
				bob.Do($"do Comments[{mine.Comments.ToList().FindIndex(c => c.CommentObj.text == "Bring wine, Bob")}].ReplyCommand", "Red or white?");
				Harness.Until(() => mine.Comments.Count == 3, "Bob's answer");
				bob.Do("back", "back").Sync();

				carl.Sync(true);
				Assert.Equal(new[] { "At seven" }, Mvx.Resolve<ISyncService>().GetTaskById(task.TaskEventData.id).Result.comments.Select(c => c.text));
			});
		}

		[Fact]
		public void J6_EditedTaskReachesTheExecutor()
		{
			Run(() =>
			{
				var (ann, bob) = People("Bob");
				var list = ContactTasks(ann, "Bob");
				ann.Do("do AddUserTaskCommand");
				Add(ann, "set Title Draft");
				Harness.Until(() => list.MyTasks.Count == 1, "task listed");
				var begin = DateTime.Today.AddDays(2).AddHours(8);
				Open<UserTaskViewModel>(ann, list, "Draft");
				ann.Do("set Title  Final ", "set Description Bring the keys", $"set BeginDate {begin:s}", $"set EndDate {begin.AddHours(3):s}", "do OkCommand");
				Harness.Until(() => list.MyTasks.Any(t => t.Title == "Final"), "edit listed");
				ann.Do("back", "back").Sync();

				bob.Sync(true);
				var mine = MyTasks(bob, 1).MyTasks[0].TaskEventData;
				Assert.Equal(("Final", "Bring the keys"), (mine.title, mine.description));
				Assert.Equal((begin, begin.AddHours(3)), (mine.time_begin.UnixTimeStampToDateTime(), mine.time_end.UnixTimeStampToDateTime()));
			});
		}

		[Fact]
		public void J7_SubclausesAddedEditedAndDeleted()
		{
			Run(() =>
			{
				var ann = SignUp("Ann");
				ann.Do("do AddTaskCommand");
				Add(ann, "set Title Trip");
				var task = Open<MyWorkTaskViewModel>(ann, MyTasks(ann, 1), "Trip");
				ann.Do("do AddSubclauseCommand", "do AddSubclauseCommand", "set Subclauses[0].Text Tickets", "set Subclauses[1].Text Hotel", "do Subclauses[0].DeleteCommand", "do OkCommand");
				ann.Do("back");
				task = Open<MyWorkTaskViewModel>(ann, MyTasks(ann, 1), "Trip");
				Assert.Equal(new[] { "Hotel" }, task.Subclauses.Select(s => s.Text));
			});
		}

		[Fact]
		public void J8_RepeatOnlyWithPremium()
		{
			Run(() =>
			{
				var ann = SignUp("Ann");
				ann.Do("do AddTaskCommand");
				Assert.False(ann.Wait<AddTaskViewModel>().IsTaskRepeatVisible);
				ann.Do("back");

				Harness.Server.State.SetPremium(ann.Phone, DateTimeOffset.UtcNow.AddDays(30).ToUnixTimeSeconds());
				ann.Sync();
				ann.Do("do AddTaskCommand");
				var add = ann.Wait<AddTaskViewModel>();
				Assert.True(add.IsTaskRepeatVisible);
				add.RepeatTask = add.RepeatTaskValues.Single(v => v.Value == RepeatIntervals.Daily);
				Add(ann, "set Title Gym");
				var tasks = MyTasks(ann, 1);
				Assert.Equal(new[] { Strings.Periodic }, tasks.GroupedList.Select(g => g.Key));
				Assert.Equal("RRULE:FREQ=DAILY", tasks.MyTasks[0].TaskEventData.recurrence);

				// Yearly from 29 February: in a year without one the row shows the 28th.
				add = ann.Do("back", "do AddTaskCommand").Wait<AddTaskViewModel>();
				add.RepeatTask = add.RepeatTaskValues.Single(v => v.Value == RepeatIntervals.Yearly);
				Add(ann, "set Title Leap day", "set BeginDate 2024-02-29T09:00:00");
				var next = MyTasks(ann, 2).MyTasks.Single(t => t.Title == "Leap day").BeginDateTime;
				Assert.True(next > DateTime.Now && next.Month == 2 && next.Day == (DateTime.IsLeapYear(next.Year) ? 29 : 28), next.ToString("s"));
			});
		}

		/// <summary>BaseTaskViewModel's setters: a new begin moves the end by the same span; an end before the begin pulls the begin back by the old span; a later end leaves the begin.</summary>
		[Fact]
		public void DateSettersKeepEndAfterBegin()
		{
			Run(() =>
			{
				var ann = SignUp("Ann");
				ann.Do("do AddTaskCommand");
				var add = ann.Wait<AddTaskViewModel>();
				var nine = DateTime.Today.AddDays(1).AddHours(9);
				ann.Do($"set BeginDate {nine:s}", $"set EndDate {nine.AddHours(1):s}", $"set BeginDate {nine.AddHours(5):s}");
				Assert.Equal((nine.AddHours(5), nine.AddHours(6)), (add.BeginDate, add.EndDate));
				ann.Do($"set EndDate {nine.AddHours(1):s}");
				Assert.Equal((nine, nine.AddHours(1)), (add.BeginDate, add.EndDate));
				ann.Do($"set EndDate {nine.AddHours(4):s}");
				Assert.Equal((nine, nine.AddHours(4)), (add.BeginDate, add.EndDate));
			});
		}

		/// <summary>
		/// TaskViewModel's OK with another executor: the old executor's copy is deleted and the task is sent anew, as new for a
		/// contact and as work for oneself, without its old comments; a second OK edits instead of sending it anew.
		/// </summary>
		[Fact]
		public void ReassignOnOkDeletesForOldExecutorAndSendsAnew()
		{
			Run(() =>
			{
				var (ann, bob) = People("Bob");
				ann.Do("do AddTaskCommand");
				Add(ann, "set Title Report");
				var task = Open<MyWorkTaskViewModel>(ann, MyTasks(ann, 1), "Report");
				ann.Do("set NewComment Old note", "do SendCommentCommand", "do OpenExecutorsListCommand");
				var executors = ann.Wait<ExecutorsViewModel>();
				Harness.Until(() => executors.Contacts.Count == 2, "people");
				ann.Do("pick Contacts " + executors.Contacts.ToList().FindIndex(c => c.Title == "Bob"));
				Harness.Until(() => task.Executor == "Bob", "Bob as executor");
				ann.Do("set NewComment Yours now", "do OkCommand");
				Harness.Until(() => task.TaskEventData.status == TaskStatus.@new, "sent anew");
				Harness.Until(() => ann.Screen is TasksViewModel list && list.MyTasks.All(t => t.Title != "Report"), "gone from my tasks");
				ann.Do("back").Sync();

				bob.Sync(true);
				var bobs = MyTasks(bob, 1).MyTasks[0].TaskEventData;
				Assert.Equal((TaskStatus.@new, "Report"), (bobs.status, bobs.title));
				Assert.Equal(new[] { "Yours now" }, bobs.comments.Select(c => c.text));

				// Back to Ann herself: work at once, and gone from Bob's list after his sync.
				ann.Sync(true);
				var list = ContactTasks(ann, "Bob");
				Harness.Until(() => list.MyTasks.Count == 1, "Bob's task");
				var again = Open<UserTaskViewModel>(ann, list, "Report");
				ann.Do("do OpenExecutorsListCommand");
				executors = ann.Wait<ExecutorsViewModel>();
				Harness.Until(() => executors.Contacts.Count == 2, "people");
				ann.Do("pick Contacts 0");
				Harness.Until(() => again.Executor == Strings.ToMe, "me as executor");
				ann.Do("do OkCommand");
				Harness.Until(() => again.TaskEventData.status == TaskStatus.work, "work");
				ann.Do("back", "back");
				Assert.Equal("Report", MyTasks(ann, 1).MyTasks[0].Title);
				ann.Do("back").Sync();
				bob.Sync(true);
				Assert.Empty(Screen<TasksViewModel>(bob, 1).MyTasks);
			});
		}
	}
}
