using Galtetec.Core;
using Galtetec.Core.Models;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels;
using Galtetec.Core.ViewModels.Contacts;
using Galtetec.Core.ViewModels.Tasks;
using MvvmCross.Platform;
using Xunit;
using TaskStatus = Galtetec.Core.Models.TaskStatus;

namespace Galtetec.Tests
{
	/// <summary>Jobs on an existing task between two contacts: lifecycle, archive, comments, files, reminders, unread marks.</summary>
	public class TaskLifecycleTests
	{
		// ---- helpers ----

		static string Id(Device device) => Harness.Server.State.FindUser(device.Phone).Id;

		static TaskEventData Stored(string id) => Mvx.Resolve<ISyncService>().GetTaskById(id).Result;

		static Device _live;

		static Device Home(Device device) => _live = device.Sync(true);

		/// <summary>A opens B's tasks from Contacts and adds a task for B there; B receives it.</summary>
		static (Device A, Device B, string TaskId) TaskForB(string title = "Paint the fence", params string[] fields)
		{
			var (a, b) = Harness.People("Bob");
			var contacts = a.Do("pick MenuItems 2").Wait<ContactsViewModel>();
			Harness.Until(() => contacts.Contacts.Any(c => c.Contact.request == RequestType.None), "contact Bob");
			var i = contacts.Contacts.ToList().FindIndex(c => c.Contact.request == RequestType.None);
			a.Do($"do Contacts[{i}].OpenCommand").Wait<ContactTasksViewModel>();
			var add = a.Do("do AddUserTaskCommand").Wait<AddTaskViewModel>();
			var id = add.TaskEventData.id;
			a.Do(fields.Prepend("set Title " + title).Append("do OkCommand").ToArray());
			Harness.Until(() => Stored(id) != null, "task stored");
			a.Sync();
			Home(b);
			Assert.Equal(TaskStatus.@new, Stored(id).status);
			return (a, b, id);
		}

		/// <summary>B's My Tasks, or A's list of B's tasks (Contacts, then the contact).</summary>
		static TasksViewModel List(Device device, bool contactsTasks = false)
		{
			if (device != _live)
				Home(device);
			if (!contactsTasks)
				return device.Do("pick MenuItems 1").Wait<TasksViewModel>();
			var contacts = device.Do("pick MenuItems 2").Wait<ContactsViewModel>();
			Harness.Until(() => contacts.Contacts.Any(c => c.Contact.request == RequestType.None), "contact");
			return device.Do($"do Contacts[{contacts.Contacts.ToList().FindIndex(c => c.Contact.request == RequestType.None)}].OpenCommand").Wait<ContactTasksViewModel>();
		}

		static int Row(TasksViewModel list, string id)
		{
			Harness.Until(() => list.MyTasks.Any(t => t.TaskEventData.id == id), "task in list");
			return list.MyTasks.ToList().FindIndex(t => t.TaskEventData.id == id);
		}

		/// <summary>Opens the task from a list, as a row tap does, and waits until it is loaded.</summary>
		static T Open<T>(Device device, string id, bool contactsTasks = false) where T : TaskViewModel
		{
			var list = List(device, contactsTasks);
			device.Do("pick MyTasks " + Row(list, id), "do EditCommand");
			var screen = device.Wait<T>();
			Harness.Until(() => !screen.IsLoading, "task loaded");
			Assert.Equal(id, screen.TaskEventData.id);
			return screen;
		}

		/// <summary>The device acts; the change is stored there, then synced; the other device syncs and sees the status.</summary>
		static void Sees(Device actor, Device other, string id, TaskStatus? status)
		{
			Harness.Until(() => Stored(id)?.status is var s && (s == status || s == null), "stored " + status);
			actor.Sync();
			Home(other);
			Assert.Equal(status, Stored(id)?.status);
		}

		// ---- J9 lifecycle ----

		[Fact]
		public void LifecycleFromTaskScreens()
		{
			var (a, b, id) = TaskForB();
			Open<NewTaskViewModel>(b, id);
			b.Do("do RejectCommand");
			Sees(b, a, id, TaskStatus.dis_app);
			Open<RejectTaskViewModel>(a, id, true);
			a.Do("do RepeatCommand");
			Sees(a, b, id, TaskStatus.@new);
			Open<NewTaskViewModel>(b, id);
			b.Do("do AcceptCommand");
			Sees(b, a, id, TaskStatus.work);
			Open<WorkTaskViewModel>(b, id);
			b.Do("do CompleteCommand");
			Sees(b, a, id, TaskStatus.compl);
			Open<CompleteUserTaskViewModel>(a, id, true);
			a.Do("do ResendCommand");
			Sees(a, b, id, TaskStatus.work);
			Open<WorkTaskViewModel>(b, id);
			b.Do("do UncompleteCommand");
			Sees(b, a, id, TaskStatus.un_compl);
			Open<CompleteUserTaskViewModel>(a, id, true);
			a.Do("do DeleteCommand");
			Sees(a, b, id, null);
		}

		[Fact]
		public void LifecycleFromListRows()
		{
			var (a, b, id) = TaskForB();
			b.Do($"do MyTasks[{Row(List(b), id)}].ApplyCommand");
			Sees(b, a, id, TaskStatus.work);
			b.Do($"do MyTasks[{Row(List(b), id)}].CompleteCommand");
			Sees(b, a, id, TaskStatus.compl);
			a.Do($"do MyTasks[{Row(List(a, true), id)}].ResendCommand");
			Sees(a, b, id, TaskStatus.work);
			b.Do($"do MyTasks[{Row(List(b), id)}].UncompleteCommand");
			Sees(b, a, id, TaskStatus.un_compl);
			a.Do($"do MyTasks[{Row(List(a, true), id)}].RepeatCommand");
			Sees(a, b, id, TaskStatus.@new);
			b.Do($"do MyTasks[{Row(List(b), id)}].DeleteCommand");
			Sees(b, a, id, TaskStatus.dis_app);
			a.Do($"do MyTasks[{Row(List(a, true), id)}].DeleteCommand");
			Harness.Until(() => Stored(id) == null, "deleted");
		}
	
		// ---- J10 archive and restore ----

		[Fact]
		public void ArchiveAndRestore()
		{
			var (a, b, id) = TaskForB();
			b.Do($"do MyTasks[{Row(List(b), id)}].ApplyCommand", $"do MyTasks[{Row(List(b), id)}].CompleteCommand");
			var done = Open<CompleteTaskViewModel>(b, id);
			Assert.False(done.IsArchive);
			b.Do("do ArchiveCommand");
			Harness.Until(() => Stored(id).archive_executor, "archived");
			Sees(b, a, id, TaskStatus.compl);
			Assert.False(Stored(id).archive_scheduler);

			var list = List(b);
			Harness.Until(() => list.MyTasks.Any(t => t.IsLoadArchiveButton), "archive row");
			Assert.DoesNotContain(list.MyTasks, t => t.TaskEventData.id == id);
			b.Do($"do MyTasks[{list.MyTasks.ToList().FindIndex(t => t.IsLoadArchiveButton)}].EditCommand");
			b.Do("pick MyTasks " + Row(list, id), "do EditCommand");
			var archived = b.Wait<CompleteTaskViewModel>();
			Harness.Until(() => !archived.IsLoading, "loaded");
			Assert.True(archived.IsArchive);
			b.Do("do ExtractFromArchiveCommand");
			Harness.Until(() => !Stored(id).archive_executor, "restored");
			b.Sync();
			Home(b);
			Assert.False(Stored(id).archive_executor);
		}

		[Fact]
		public void ExecutorsDeleteLeavesTheSchedulersCopy()
		{
			var (a, b, id) = TaskForB();
			b.Do($"do MyTasks[{Row(List(b), id)}].ApplyCommand", $"do MyTasks[{Row(List(b), id)}].CompleteCommand");
			Open<CompleteTaskViewModel>(b, id);
			b.Do("do DeleteCommand");
			Harness.Until(() => Stored(id) == null, "deleted");
			b.Sync();
			// The start's own sync brings no delete.
			a.Restart().Wait<HomeViewModel>();
			Assert.Equal(TaskStatus.compl, Stored(id)?.status);
		}

		// ---- J11 comments ----

		[Fact]
		public void CommentsReachOtherUser()
		{
			var (a, b, id) = TaskForB();
			Open<NewTaskViewModel>(b, id);
			b.Do("set NewComment   When?  ", "do SendCommentCommand");
			Sees(b, a, id, TaskStatus.@new);
			var comment = Assert.Single(Stored(id).comments);
			Assert.Equal(("When?", Id(b)), (comment.text, comment.userId));
			Assert.True(Stored(id).notifications_sComment);

			var screen = Open<UserTaskViewModel>(a, id, true);
			Assert.Equal("When?", Assert.Single(screen.Comments).CommentObj.text);
			a.Do("do MarkCommentsAsRead");
			Harness.Until(() => !Stored(id).notifications_sComment, "comments read");
			a.Do("set NewComment Today", "do SendCommentCommand");
			a.Sync();
			Home(b);
			Assert.Equal(new[] { "When?", "Today" }, Stored(id).comments.OrderBy(c => c.time).Select(c => c.text));
		}

		/// <summary>A's comment on a second task reaches B's sync while B shows the first: the first keeps its unread marks.</summary>
		[Fact]
		public void CommentOnAnotherTaskLeavesTheShownTasksMarks()
		{
			var (a, b, first) = TaskForB();
			var list = List(a, true);
			var second = a.Do("do AddUserTaskCommand").Wait<AddTaskViewModel>().TaskEventData.id;
			a.Do("set Title Second", "do OkCommand");
			a.Do("pick MyTasks " + Row(list, second), "do EditCommand");
			Harness.Until(() => a.Screen is UserTaskViewModel s && !s.IsLoading, "second loaded");
			a.Do("set NewComment Hello", "do SendCommentCommand");
			a.Sync();
			// B's phone starts offline, so the comment arrives while the first task is shown.
			Harness.Offline(() => b.Restart().Wait<HomeViewModel>());
			_live = b;
			var screen = Open<NewTaskViewModel>(b, first);
			b.Sync();
			Harness.Until(() => Stored(second)?.comments.Count == 1, "comment synced");
			Assert.False(screen.eComment);
		}

		[Fact]
		public void GroupCommentsToAllAndToOneMember()
		{
			var (a, b) = Harness.People("Bob");
			HomeViewModel.AddGroup("Team").Wait();
			var members = a.Wait<SelectUsersViewModel>();
			Harness.Until(() => members.Contacts?.Count > 0, "members");
			a.Do("set Contacts[0].Selected true", "back");
			var contacts = a.Do("pick MenuItems 2").Wait<ContactsViewModel>();
			Harness.Until(() => contacts.Contacts.Any(c => c.Contact.ContactType == ContactType.Group), "group");
			a.Do($"do Contacts[{contacts.Contacts.ToList().FindIndex(c => c.Contact.ContactType == ContactType.Group)}].OpenCommand").Wait<ContactTasksViewModel>();
			var add = a.Do("do AddUserTaskCommand").Wait<AddTaskViewModel>();
			Harness.Until(() => add.TaskUsers?.Count == 1, "group members");
			var id = add.TaskEventData.id;
			a.Do("set Title Team work", "do OkCommand");
			Harness.Until(() => Stored(id) != null, "group task stored");
			var list = a.Wait<ContactTasksViewModel>();
			a.Do("pick MyTasks " + Row(list, id), "do EditCommand");
			var screen = a.Wait<GroupTaskViewModel>();
			Harness.Until(() => !screen.IsLoading, "loaded");
			Assert.True(screen.IsGroupTask);
			a.Do("set NewComment To all", "do SendCommentCommand", "do TaskUsers[0].ReplyCommand", "To Bob only");
			Harness.Until(() => screen.Comments.Count == 2, "two comments");
			a.Sync();
			Home(b);
			var comments = Stored(id).comments.ToDictionary(c => c.text);
			Assert.True(comments["To all"].group_comment);
			Assert.Equal((false, Id(b)), (comments["To Bob only"].group_comment, comments["To Bob only"].recipient));
		}

		// ---- J12, J13, J14, J15 files ----

		static string LocalFile(string name, int size)
		{
			var path = Path.Combine(Harness.Folder(), name);
			File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)i).ToArray());
			return path;
		}

		/// <summary>B attaches a local file to the task on its screen.</summary>
		static (Device A, Device B, string TaskId, FileObj File) Attached(int size = 100)
		{
			var (a, b, id) = TaskForB();
			var screen = Open<NewTaskViewModel>(b, id);
			b.Do("do DoAddFileCommand " + LocalFile("plan.txt", size));
			Harness.Until(() => Stored(id).files.Count == 1, "file stored");
			return (a, b, id, Assert.Single(screen.Files).FileObj);
		}

		[Fact]
		public void AttachFileUploadsAndReachesOtherUser()
		{
			var (a, b, id, file) = Attached();
			Assert.Equal(Enumerable.Range(0, 100).Select(i => (byte)i), Harness.Server.State.File(file.id).Data);
			b.Sync();
			Home(a);
			Assert.Equal(("plan.txt", 100), (Assert.Single(Stored(id).files).name, Stored(id).files[0].size));

			// A recording (m4a) shows the audio icon.
			var screen = Open<UserTaskViewModel>(a, id, true);
			a.Do("do DoAddFileCommand " + LocalFile("memo.m4a", 10));
			Assert.Equal("res:music", screen.Files.Single(f => f.Title == "memo.m4a").ImageResource);
		}

		[Fact]
		public void OpenAttachedFileDownloadsIt()
		{
			var (a, b, id, file) = Attached();
			b.Sync();
			var screen = Open<UserTaskViewModel>(Home(a), id, true);
			a.Do("do Files[0].OpenCommand");
			var local = Path.Combine(a.DataDir, "files", file.id + "_plan.txt");
			Harness.Until(() => a.Output.ToString().Contains("open file: " + local), "opened");
			Assert.Equal(Harness.Server.State.File(file.id).Data, File.ReadAllBytes(local));
		}

		[Fact]
		public void DeleteAttachedFile()
		{
			var (a, b, id, file) = Attached();
			b.Do("do Files[0].DeleteFileCommand");
			Harness.Until(() => Stored(id).files.Count == 0, "file deleted");
			Sees(b, a, id, TaskStatus.@new);
			Assert.Empty(Stored(id).files);
			Assert.Null(Harness.Server.State.File(file.id).Data);
		}

		[Fact]
		public void FilesOverviewShowsStorageUsed()
		{
			var (a, b, id, file) = Attached((int)(GaltetecServer.ServerState.MaxFileSize / 50));
			var files = Home(b).Do("pick MenuItems 4").Wait<Galtetec.Core.ViewModels.Files.FilesViewModel>();
			Harness.Until(() => files.Files?.Count == 1 && files.StorageUsedPercents > 0, "file listed and counted");
			Assert.Equal(("plan.txt", "Paint the fence"), (files.Files[0].Title, files.Files[0].TaskName));
			Assert.Equal(2, files.StorageUsedPercents);

			// With premium (given by the server only) the size is shown instead.
			Harness.Server.State.SetPremium(b.Phone, DateTimeOffset.UtcNow.AddDays(30).ToUnixTimeSeconds());
			files = Home(b).Do("pick MenuItems 4").Wait<Galtetec.Core.ViewModels.Files.FilesViewModel>();
			Harness.Until(() => files.Files?.Count == 1 && files.StorageUsedPercents > 0, "file listed and counted");
			Assert.Equal("Used: 2 MB of 100 MB", files.StorageUsed);
		}

		// ---- J16 reminders and the daily report ----

		[Fact]
		public void RemindersAndDailyReportSetAlarms()
		{
			// An hour ahead, so the start is still to come when the alarms are set.
			var (a, b, id) = TaskForB("Paint the fence", $"set BeginDate {DateTime.Now.AddHours(1):s}");
			b.Do("pick MenuItems 0").Wait<ProfileViewModel>();
			b.Do("set TaskReminderWhenTaskStarted true");
			Harness.Until(() => b.Output.ToString().Contains($"for \"Paint the fence\" ({id})"), "task alarm");
			b.Do("set DailyLocalNotifications true");
			Harness.Until(() => b.Output.ToString().Contains("alarm: daily report at"), "daily report");
			b.Do("set DailyLocalNotifications false");
			Harness.Until(() => b.Output.ToString().Contains("alarm: daily report cancelled"), "report cancelled");
		}

		// ---- J17 unread markers and counters ----

		[Fact]
		public void UnreadMarkersAndCounters()
		{
			var (a, b, id) = TaskForB();
			var home = (HomeViewModel)b.Screen;
			var list = List(b);
			var row = Row(list, id);
			Assert.True(list.MyTasks[row].Highlighted);
			// The drawer counts unread tasks only from senders who are not approved contacts.
			Assert.Equal(0, home.MyTasksNotificationsCounter);
			var contacts = b.Do("back", "pick MenuItems 2").Wait<ContactsViewModel>();
			Harness.Until(() => contacts.Contacts.Any(c => c.Contact.request == RequestType.None), "contact Ann");
			b.Do($"do Contacts[{contacts.Contacts.ToList().FindIndex(c => c.Contact.request == RequestType.None)}].DeleteCommand");
			home = (HomeViewModel)Home(b).Screen;
			Harness.Until(() => home.MyTasksNotificationsCounter == 1 && home.NotificationsCounter == 1, "counted");

			Open<NewTaskViewModel>(b, id);
			Harness.Until(() => !Stored(id).notifications_eTask && home.MyTasksNotificationsCounter == 0, "read");
			Home(b);
			Assert.False(Stored(id).notifications_eTask);
		}

		[Fact]
		public void TaskOpensFromFeed()
		{
			var (a, b, id) = TaskForB();
			var feed = b.Do("pick MenuItems 3", "do LoadEvents").Wait<Galtetec.Core.ViewModels.Feed.FeedViewModel>();
			Harness.Until(() => feed.Events?.Any(e => e.EventType == EventType.createNewTaskEvent) == true, "feed event");
			b.Do($"do Events[{feed.Events.ToList().FindIndex(e => e.EventType == EventType.createNewTaskEvent)}].NavigateToEventCommand");
			var screen = b.Wait<NewTaskViewModel>();
			Harness.Until(() => !screen.IsLoading, "loaded");
			Assert.Equal(id, screen.TaskEventData.id);
		}

		[Fact]
		public void TaskOpensFromNotification()
		{
			var (a, b, id) = TaskForB();
			b.Do("do NavigateTo createNewTaskEvent " + Guid.NewGuid().ToString("N"));
			Assert.IsType<HomeViewModel>(b.Screen);
			b.Do("do NavigateTo createNewTaskEvent " + id);
			var screen = b.Wait<NewTaskViewModel>();
			Harness.Until(() => !screen.IsLoading, "loaded");
			Assert.Equal(id, screen.TaskEventData.id);
		}

		// ---- rules: file limits ----

		static string SparseFile(string name, long size)
		{
			var path = LocalFile(name, 0);
			using (var stream = File.OpenWrite(path))
				stream.SetLength(size);
			return path;
		}

		[Fact]
		public void AttachRefusedOverFileAndStorageLimits()
		{
			var (a, b, id) = TaskForB();
			var screen = Open<NewTaskViewModel>(b, id);
			b.Do("do DoAddFileCommand " + SparseFile("huge.bin", 78643201));
			Assert.Contains(Galtetec.Core.Properties.Strings.AttachSizeErrorMessage, b.Output.ToString());
			b.Do("do DoAddFileCommand " + SparseFile("one.bin", 55 << 20), "do DoAddFileCommand " + SparseFile("two.bin", 55 << 20));
			Assert.Contains(Galtetec.Core.Properties.Strings.NotEnoughStorage, b.Output.ToString());
			Assert.Equal(new[] { "one.bin" }, screen.Files.Select(f => f.Title));
			Harness.Until(() => Stored(id).files.Count == 1, "one file stored");
		}

		// ---- rules: which screen and which actions a role and status allow ----

		static TaskEventData Local(string scheduler, string executor, TaskStatus status)
		{
			var task = new TaskEventData { id = Guid.NewGuid().ToString("N"), title = status + " task", scheduler = scheduler, executor = executor, status = status };
			Mvx.Resolve<ISyncService>().UpdateOrInsertTask(task, false).Wait();
			return task;
		}

		[Fact]
		public void ScreenFollowsStatusAndRole()
		{
			var me = Device.SignUp("Ann");
			var my = GaltetecSingletone.Profile.id;
			var cases = new (TaskEventData Task, Type Mine, Type Contacts)[]
			{
				(Local("other", my, TaskStatus.@new), typeof(NewTaskViewModel), typeof(UserTaskViewModel)),
				(Local(my, my, TaskStatus.work), typeof(MyWorkTaskViewModel), typeof(UserTaskViewModel)),
				(Local("other", my, TaskStatus.work), typeof(WorkTaskViewModel), typeof(UserTaskViewModel)),
				(Local(my, my, TaskStatus.compl), typeof(CompleteMyTaskViewModel), typeof(CompleteUserTaskViewModel)),
				(Local("other", my, TaskStatus.un_compl), typeof(CompleteTaskViewModel), typeof(CompleteUserTaskViewModel)),
				(Local("other", my, TaskStatus.dis_app), typeof(RejectTaskViewModel), typeof(RejectTaskViewModel)),
			};
			var list = me.Do("pick MenuItems 1").Wait<TasksViewModel>();
			Harness.Until(() => list.MyTasks.Count(t => t.TaskEventData.id != null) == cases.Length, "tasks listed");
			foreach (var (task, mine, contacts) in cases)
			{
				foreach (var (from, expected) in new[] { (list, mine), (new ContactTasksViewModel(Mvx.Resolve<ISyncService>(), Mvx.Resolve<MvvmCross.Plugins.Messenger.IMvxMessenger>()), contacts) })
				{
					from.DoEditCommand(task);
					var screen = (TaskViewModel)me.Screen;
					Assert.IsType(expected, screen);
					Harness.Until(() => !screen.IsLoading, "loaded");
					Assert.Equal(task.id, screen.TaskEventData.id);
					me.Do("back");
				}
			}
		}

		[Fact]
		public void ActionsFollowRoleAndStatus()
		{
			Device.SignUp("Ann");
			var my = GaltetecSingletone.Profile.id;
			var preferences = Mvx.Resolve<ISharedPreferenceManager>();
			// (scheduler, executor, status, action) -> the event sent and the status kept, or null when the task is gone; no event when nothing is allowed.
			var cases = new (string Scheduler, string Executor, TaskStatus Status, TaskActions Action, EventType? Event, TaskStatus? After)[]
			{
				("other", my, TaskStatus.@new, TaskActions.Positive, EventType.acceptTaskEvent, TaskStatus.work),
				("other", my, TaskStatus.@new, TaskActions.Negative, EventType.rejectTaskEvent, null),
				("other", my, TaskStatus.work, TaskActions.Positive, EventType.completeTaskEvent, TaskStatus.compl),
				("other", my, TaskStatus.work, TaskActions.Negative, EventType.incompleteTaskEvent, TaskStatus.un_compl),
				(my, my, TaskStatus.work, TaskActions.Negative, EventType.deleteTaskEvent, null),
				("other", my, TaskStatus.compl, TaskActions.Positive, EventType.resendTaskEvent, TaskStatus.work),
				("other", my, TaskStatus.compl, TaskActions.Negative, null, TaskStatus.compl),
				("other", my, TaskStatus.dis_app, TaskActions.Positive, null, TaskStatus.dis_app),
				(my, "other", TaskStatus.@new, TaskActions.Positive, null, TaskStatus.@new),
				(my, "other", TaskStatus.work, TaskActions.Positive, null, TaskStatus.work),
				(my, "other", TaskStatus.work, TaskActions.Negative, EventType.deleteTaskEvent, null),
				(my, "other", TaskStatus.un_compl, TaskActions.Positive, EventType.resendTaskEvent, TaskStatus.work),
				(my, "other", TaskStatus.dis_app, TaskActions.Positive, EventType.repeatTaskEvent, TaskStatus.@new),
				(my, "other", TaskStatus.dis_app, TaskActions.Negative, EventType.deleteTaskEvent, null),
			};
			foreach (var c in cases)
			{
				var task = Local(c.Scheduler, c.Executor, c.Status);
				preferences.WriteString("events", "[]");
				// As the notification's action buttons do.
				var vm = new GenericTaskViewModel(Mvx.Resolve<ISyncService>());
				vm.Init(task.id).Wait();
				List<EventType> Queued() => Newtonsoft.Json.Linq.JArray.Parse(preferences.ReadString("events")).Select(e => e["event"]["eventType"].ToObject<EventType>()).ToList();
				// Offline, so the event is queued when its send fails, and read here.
				var sent = Harness.Offline(() =>
				{
					vm.DoAction(c.Action).Wait();
					Harness.Until(() => Stored(task.id)?.status == c.After && Queued().Count == (c.Event == null ? 0 : 1), $"{c}: status");
					return Queued();
				});
				Assert.True(c.Event == null ? sent.Count == 0 : sent.SequenceEqual(new[] { c.Event.Value }), $"{c}: sent {string.Join(",", sent)}");
			}
		}
	}
}
