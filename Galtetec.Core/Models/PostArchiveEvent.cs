/*
 * Builds outgoing events that move a task into or out of the archive. Both factories fill the same
 * header from the current UTC time, the signed-in profile in GaltetecSingletone and a fresh GUID.
 * They differ only in eventType.
 */
using Galtetec.Core.Helpers;
using System;
using System.Collections.Generic;

namespace Galtetec.Core.Models
{
	public class PostArchiveEvent : PostEvent
	{
		public ArchiveEventData eventData
		{
			get;
			set;
		}

		public static PostArchiveEvent CreateTaskToArchivePostEvent(ArchiveEventData eventData)
		{
			var postEvent = new PostArchiveEvent();
			postEvent.eventCreated = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow);
			postEvent.eventAuthor = GaltetecSingletone.Profile.id;
			// Removing the hyphens from the GUID's default 36-character form leaves 32 hex digits.
			postEvent.eventUID = Guid.NewGuid().ToString().Replace("-", string.Empty);
			postEvent.eventParticipants = new List<string>();
			// Only the author is listed as a participant; the task's scheduler and executor are
			// not added, unlike in the task and file events.
			postEvent.eventParticipants.Add(GaltetecSingletone.Profile.id);

			postEvent.eventData = eventData;
			postEvent.eventType = EventType.taskToArchiveEvent;

			return postEvent;
		}		

		public static PostArchiveEvent CreateTaskFromArchivePostEvent(ArchiveEventData eventData)
		{
			var postEvent = new PostArchiveEvent();
			postEvent.eventCreated = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow);
			postEvent.eventAuthor = GaltetecSingletone.Profile.id;
			postEvent.eventUID = Guid.NewGuid().ToString().Replace("-", string.Empty);
			postEvent.eventParticipants = new List<string>();
			postEvent.eventParticipants.Add(GaltetecSingletone.Profile.id);

			postEvent.eventData = eventData;
			postEvent.eventType = EventType.taskFromArchiveEvent;

			return postEvent;
		}
	}	
}
