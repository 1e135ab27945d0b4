/*
 * Builds an outgoing add-file event. It stamps the current UTC time, the signed-in profile id as
 * author and a 32-hex-digit id from a new GUID, then addresses the task's scheduler and executor.
 */
using Galtetec.Core.Helpers;
using System;
using System.Collections.Generic;

namespace Galtetec.Core.Models
{
	public class PostAddFileEvent : PostEvent
	{
		public FileObj eventData
		{
			get;
			set;
		}

		public static PostAddFileEvent CreatePostAddFileEvent(FileObj eventData, TaskEventData taskEventData)
		{
			var postEvent = new PostAddFileEvent();
			postEvent.eventCreated = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow);
			postEvent.eventAuthor = GaltetecSingletone.Profile.id;
			postEvent.eventUID = Guid.NewGuid().ToString().Replace("-", string.Empty);
			postEvent.eventParticipants = new List<string>();
			// When scheduler and executor hold the same id, that id is listed twice.
			postEvent.eventParticipants.Add(taskEventData.scheduler);
			postEvent.eventParticipants.Add(taskEventData.executor);

			postEvent.eventData = eventData;
			postEvent.eventType = EventType.addNewFileEvent;
			return postEvent;
		}
	}
}
