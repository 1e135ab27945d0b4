/*
 * Builds an outgoing new-comment event for a task. The scheduler is always the first participant;
 * further recipients are chosen from the comment's group flag and its recipient field.
 */
using Galtetec.Core.Helpers;
using System;
using System.Collections.Generic;

namespace Galtetec.Core.Models
{	
	/// <summary>
	/// Евент на добавление комментария
	/// </summary>
	public class PostCreateNewCommentEvent : PostEvent
	{
		public CommentObj eventData
		{
			get;
			set;
		}

		public static PostCreateNewCommentEvent CreatePostCreateNewCommentEvent(CommentObj eventData, TaskEventData taskEventData)
		{
			PostCreateNewCommentEvent postEvent = new PostCreateNewCommentEvent();
			postEvent.eventCreated = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow);
			postEvent.eventAuthor = GaltetecSingletone.Profile.id;
			postEvent.eventUID = Guid.NewGuid().ToString().Replace("-", string.Empty);
			postEvent.eventParticipants = new List<string>();
			postEvent.eventParticipants.Add(taskEventData.scheduler);

			postEvent.eventData = eventData;
			postEvent.eventType = EventType.createNewCommentEvent;

			// For a group comment, every user in taskEventData.users is added. A null users list
			// throws when iterated, and a scheduler who is also in that list appears twice.
			if (eventData.group_comment)
			{
				foreach (var user in taskEventData.users)
				{
					postEvent.eventParticipants.Add(user.id);
				}
			}
			else
			{
				// Otherwise exactly one more participant is added: recipient when it is non-empty,
				// else the executor. An empty string counts as absent.
				if (!string.IsNullOrEmpty(eventData.recipient))
					postEvent.eventParticipants.Add(eventData.recipient);
				else
					postEvent.eventParticipants.Add(taskEventData.executor);
			}

			return postEvent;
		}		
	}
}
