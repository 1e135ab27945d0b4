/*
 * Builds outgoing events that add a user to a group task or remove one from it, and declares the
 * payloads for those events and for file deletion. Both factories read scheduler and executor from
 * the TaskUserEventData itself, not from a task. They stamp the header from the clock, the
 * signed-in profile and a new GUID, and differ only in eventType.
 */
using Galtetec.Core.Helpers;
using System;
using System.Collections.Generic;

namespace Galtetec.Core.Models
{
	public class PostTaskUserEvent : PostEvent
	{
		public TaskUserEventData eventData
		{
			get;
			set;
		}

		public static PostTaskUserEvent AddUserToGroupTaskPostEvent(TaskUserEventData eventData)
		{
			var postEvent = new PostTaskUserEvent();
			postEvent.eventCreated = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow);
			postEvent.eventAuthor = GaltetecSingletone.Profile.id;
			postEvent.eventUID = Guid.NewGuid().ToString().Replace("-", string.Empty);
			postEvent.eventParticipants = new List<string>();
			// Unlike CreateBaseTaskEvent, no group member list is consulted: only these two ids
			// are listed, and a shared id is listed twice.
			postEvent.eventParticipants.Add(eventData.scheduler);
			postEvent.eventParticipants.Add(eventData.executor);

			postEvent.eventData = eventData;
			postEvent.eventType = EventType.addUserToGroupTask;

			return postEvent;
		}

		public static PostTaskUserEvent DeleteUserFromGroupTaskPostEvent(TaskUserEventData eventData)
		{
			var postEvent = new PostTaskUserEvent();
			postEvent.eventCreated = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow);
			postEvent.eventAuthor = GaltetecSingletone.Profile.id;
			postEvent.eventUID = Guid.NewGuid().ToString().Replace("-", string.Empty);
			postEvent.eventParticipants = new List<string>();
			postEvent.eventParticipants.Add(eventData.scheduler);
			postEvent.eventParticipants.Add(eventData.executor);

			postEvent.eventData = eventData;
			postEvent.eventType = EventType.deleteUserFromGroupTask;

			return postEvent;
		}
	}
	
	public class DeleteFileEventData
	{
		public DeleteFileEventData()
		{
			// name starts as an empty string, so it serializes as "" rather than null when never
			// set; the other fields stay null.
			name = "";
		}

		public string id { get; set; }
		public string author { get; set; }
		public string task_id { get; set; }
		public string name { get; set; }
		public string type { get; set; }	
	}

	public class TaskUserEventData
	{
		public string id { get; set; }
		public string scheduler { get; set; }
		public string executor { get; set; }
		public double activityTime { get; set; }
	}
}
