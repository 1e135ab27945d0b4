using Galtetec.Core;
using Galtetec.Core.Models;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels;
using Galtetec.Core.ViewModels.Contacts;
using Galtetec.Core.ViewModels.Tasks;
using MvvmCross.Platform;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galtetec.Tests
{
	/// <summary>SqlSyncService against the in-process server: the queue, the exchange and the offline path.</summary>
	public class SyncTests
	{
		static ISyncService Store => Mvx.Resolve<ISyncService>();

		static JArray Queue => JArray.Parse(Mvx.Resolve<ISharedPreferenceManager>().ReadString("events") ?? "[]");

		/// <summary>Saves a new task from the add-task screen that is open, and waits until it is sent or queued, and stored.</summary>
		static string SaveTask(Device device, string title)
		{
			var add = device.Wait<AddTaskViewModel>();
			var count = Queue.Count;
			var server = Harness.Server.State;
			device.Do("set Title " + title, "do OkCommand");
			Harness.Until(() => Store.GetTaskById(add.TaskEventData.id).Result != null
				&& (Queue.Count > count || server.TasksOf(server.FindUser(device.Phone)).Any(t => (string)t["id"] == add.TaskEventData.id)), "task saved\n" + device.Output);
			return add.TaskEventData.id;
		}

		[Fact]
		public async Task TaskReachesOtherUserAndLeavesQueueEmpty()
		{
			var (a, b) = Harness.People("Bob");
			var bId = (await Store.GetContacts()).Single(c => c.phone == b.Phone).id;

			var contacts = a.Do("pick MenuItems 2").Wait<ContactsViewModel>();
			Harness.Until(() => contacts.Contacts.Any(c => c.Contact.id == bId), "contact listed\n" + a.Output);
			a.Do("do Contacts[" + contacts.Contacts.ToList().FindIndex(c => c.Contact.id == bId) + "].OpenCommand");
			a.Wait<ContactTasksViewModel>();
			// Sent when it is made: Ann does nothing more, and Bob's start finds it.
			var id = SaveTask(a.Do("do AddUserTaskCommand"), "Buy milk");
			Assert.Empty(Queue);

			b.Restart().Wait<HomeViewModel>();
			Harness.Until(() => Store.GetTaskById(id).Result != null, "task on Bob's start\n" + b.Output);
			var task = await Store.GetTaskById(id);
			Assert.Equal("Buy milk", task.title);
			Assert.Equal(bId, task.executor);
			Assert.Equal(Core.Models.TaskStatus.@new, task.status);
		}

		[Fact]
		public void OfflineAddEventKeepsEventAcrossRestart()
		{
			var a = Device.SignUp("Ann");
			var id = Harness.Offline(() => SaveTask(a.Do("do AddTaskCommand"), "Offline"));
			// Still offline: the restart's own first sync would send it.
			var queued = Harness.Offline(() => { a.Restart().Wait<HomeViewModel>(); return Queue.Single(); });
			Assert.Equal(id, (string)queued["event"]["eventData"]["id"]);
		}

		[Fact]
		public void NextSyncAfterServerIsBackSendsQueuedEvent()
		{
			var a = Device.SignUp("Ann");
			var id = Harness.Offline(() => { var task = SaveTask(a.Do("do AddTaskCommand"), "Offline"); a.Sync(); return task; });
			// The failed sync keeps the event and NeedSync.
			Assert.True(GaltetecSingletone.NeedSync);
			Assert.Single(Queue);
			a.Sync();
			Assert.Empty(Queue);
			Assert.False(GaltetecSingletone.NeedSync);

			var server = Harness.Server.State;
			Assert.Contains(server.TasksOf(server.FindUser(a.Phone)), t => (string)t["id"] == id);
		}
	}
}
