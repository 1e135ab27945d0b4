using Galtetec.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using TaskStatus = Galtetec.Core.Models.TaskStatus;

namespace Galtetec.Tests
{
	/// <summary>The rules the model types carry: the task and event converters.</summary>
	public class ModelTests
	{
		[Fact]
		public void TaskConverterReadsNestedObjectsIntoColumnsAndWritesThemBack()
		{
			var task = JsonConvert.DeserializeObject<TaskEventData>(@"{""id"":""t1"",""title"":""T"",""status"":""work"",""executor"":""u2"",
				""time"":{""activityTime"":1,""begin"":2,""end"":3},""archive"":{""executor"":true},""notifications"":{""eTask"":true,""sComment"":true}}");
			Assert.Equal(TaskStatus.work, task.status);
			Assert.Equal((1.0, 2.0, 3.0), (task.time_activityTime, task.time_begin, task.time_end));
			Assert.Equal((true, false), (task.archive_executor, task.archive_scheduler));
			Assert.Equal((true, false, false, true), (task.notifications_eTask, task.notifications_sTask, task.notifications_eComment, task.notifications_sComment));

			// A stored task has only the columns: writing fills the nested objects from them.
			task.time_end = 9;
			task.archive_scheduler = true;
			var json = JObject.Parse(JsonConvert.SerializeObject(task));
			Assert.Equal(9, (double)json["time"]["end"]);
			Assert.True((bool)json["archive"]["scheduler"]);
			Assert.True((bool)json["notifications"]["sComment"]);
			Assert.Equal("work", (string)json["status"]);
			Assert.Equal("u2", (string)json["executor"]);
			Assert.Null(json["users"]);
		}

		[Fact]
		public void TaskConverterWritesGroupTaskExecutorByEventType()
		{
			JObject Write(EventType type, params string[] users) => JObject.Parse(JsonConvert.SerializeObject(new TaskEventData
			{
				id = "t1", friend_group_id = "g1", executor = "g1", EventType = type,
				users = users.Select(u => new TaskUser { id = u }).ToList()
			}));

			var modified = Write(EventType.modifyTaskEvent, "u1", "u2");
			Assert.Equal("u1", (string)modified["executor"]);
			Assert.Null(modified["users"]);
			Assert.Equal("g1", (string)Write(EventType.modifyTaskEvent)["executor"]);

			var created = Write(EventType.createGroupTask, "u1", "u2");
			Assert.Equal("g1", (string)created["executor"]);
			Assert.Equal(new[] { "u1", "u2" }, created["users"].Select(u => (string)u["id"]));
		}

		[Fact]
		public void EventConverterChoosesEventByType()
		{
			var result = JsonConvert.DeserializeObject<SyncDataResponce>(@"{""status"":""ok"",""result"":{""lastEventId"":3,""newEvents"":[
				{""eventId"":1,""eventType"":""task_changed_time"",""eventData"":{""id"":""t1"",""time"":{""begin"":5}}},
				{""eventId"":2,""eventType"":""somethingNew"",""eventData"":{""id"":""x""}},
				{""eventId"":3,""eventType"":""removeUserFromFriendsEvent"",""eventData"":{""userId"":""u1"",""sender"":{""phone_number"":""79001""}}}]}}", new EventConverter());

			var events = result.result.newEvents;
			var task = Assert.IsType<TaskEvent>(events[0]);
			Assert.Equal(EventType.task_changed_time, task.eventType);
			Assert.Equal(5, task.eventData.time_begin);
			// An unknown type still reads, as a bare event, and does not stop the ones after it.
			Assert.Equal(0, Assert.IsType<Event>(events[1]).eventId);
			var removed = Assert.IsType<RemoveContactEvent>(events[2]);
			Assert.Equal(("u1", "79001"), (removed.eventData.userId, removed.eventData.sender.phone_number));
		}
	}
}
