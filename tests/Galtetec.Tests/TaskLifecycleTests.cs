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

		static void Sync(Device device) => Mvx.Resolve<ISyncService>().Sync(true).Wait();

		static TaskEventData Stored(string id) => Mvx.Resolve<ISyncService>().GetTaskById(id).Result;

		static Device _live;

		static Device Home(Device device)
		{
			// Lets the screens of the device that ran before finish reloading after its sync (async void handlers).
			Thread.Sleep(200);
			device.Restart().Wait<HomeViewModel>();
			Sync(device);
			return _live = device;
		}

		/// <summary>A asks B by phone (HomeViewModel.AddUser), B approves the incoming request in Contacts.</summary>
		static (Device A, Device B) Contacts()
		{
			var a = Device.SignUp("Ann");
			var b = Device.SignUp("Bob");
			Home(a);
			HomeViewModel.AddUser(new AddedUser { Phone = b.Phone, Name = "Bob" }).Wait();
			Sync(a);
			var contacts = Home(b).Do("pick MenuItems 2").Wait<ContactsViewModel>();
			Harness.Until(() => contacts.Contacts.Any(c => c.Contact.request == RequestType.Incoming), "incoming request");
			var i = contacts.Contacts.ToList().FindIndex(c => c.Contact.request == RequestType.Incoming);
			b.Do($"do Contacts[{i}].CompleteCommand");
			Sync(b);
			Home(a);
			return (a, b);
		}

		/// <summary>A opens B's tasks from Contacts and adds a task for B there; B receives it.</summary>
		static (Device A, Device B, string TaskId) TaskForB(string title = "Paint the fence")
		{
			var (a, b) = Contacts();
			var contacts = a.Do("pick MenuItems 2").Wait<ContactsViewModel>();
			Harness.Until(() => contacts.Contacts.Any(c => c.Contact.request == RequestType.None), "contact Bob");
			var i = contacts.Contacts.ToList().FindIndex(c => c.Contact.request == RequestType.None);
			a.Do($"do Contacts[{i}].OpenCommand").Wait<ContactTasksViewModel>();
			var add = a.Do("do AddUserTaskCommand").Wait<AddTaskViewModel>();
			var id = add.TaskEventData.id;
			a.Do("set Title " + title, "do OkCommand");
			Harness.Until(() => Stored(id) != null, "task stored");
			Sync(a);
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
			Sync(actor);
			Home(other);
			Assert.Equal(status, Stored(id)?.status);
		}

		// ---- J9 lifecycle ----

		[Fact]
		public void LifecycleFromTaskScreens()
		{
			var (a, b, id) = TaskForB();
			Open<NewTaskViewModel>(b, id).RejectCommand.Execute(null);
			Sees(b, a, id, TaskStatus.dis_app);
			Open<RejectTaskViewModel>(a, id, true).RepeatCommand.Execute(null);
			Sees(a, b, id, TaskStatus.@new);
			Open<NewTaskViewModel>(b, id).AcceptCommand.Execute(null);
			Sees(b, a, id, TaskStatus.work);
			Open<WorkTaskViewModel>(b, id).CompleteCommand.Execute(null);
			Sees(b, a, id, TaskStatus.compl);
			Open<CompleteUserTaskViewModel>(a, id, true).ResendCommand.Execute(null);
			Sees(a, b, id, TaskStatus.work);
			Open<WorkTaskViewModel>(b, id).UncompleteCommand.Execute(null);
			Sees(b, a, id, TaskStatus.un_compl);
			Open<CompleteUserTaskViewModel>(a, id, true).DeleteCommand.Execute(null);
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
	}
}
