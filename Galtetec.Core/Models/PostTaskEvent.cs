/*
 * Builds outgoing task events and a remove-notification event. Every PostTaskEvent factory calls
 * CreateBaseTaskEvent, which stamps the time, the author from GaltetecSingletone.Profile and a
 * fresh id, picks the participants and attaches the task; the factory then sets only eventType.
 * CreateNewTaskPostTaskEvent also chooses between a personal and a group creation type, using the
 * same friend_group_id test. PostRemoveNotificationEvent fills the same header but addresses only
 * the signed-in user.
 */
using Galtetec.Core.Helpers;
using System;
using System.Collections.Generic;

namespace Galtetec.Core.Models
{
	/// <summary>
	/// Евент на добавление задачи
	/// </summary>
	public class PostTaskEvent : PostEvent
	{
		public TaskEventData eventData
		{
			get;
			set;
		}

		/// <summary>
		/// Shared by every factory below. eventType is left unset here, so each caller assigns it
		/// afterwards.
		/// </summary>
		private static PostTaskEvent CreateBaseTaskEvent(TaskEventData task)
		{
			var postEvent = new PostTaskEvent();
			// eventCreated is the current UTC time, converted by GaltetecUtils to a Unix
			// timestamp.
			postEvent.eventCreated = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow);
			postEvent.eventAuthor = GaltetecSingletone.Profile.id;
			postEvent.eventUID = Guid.NewGuid().ToString().Replace("-", string.Empty);
			postEvent.eventParticipants = new List<string>();
			// The scheduler is always first in the list, followed by the executor for a personal
			// task or by every group member for a group task.
			postEvent.eventParticipants.Add(task.scheduler);
			if (string.IsNullOrEmpty(task.friend_group_id)) //в таске нет id группы значит это обычный таск
			{
				postEvent.eventParticipants.Add(task.executor);
			}
			else
			{
				// For a group task the executor field is not used. A null users list throws here,
				// and a scheduler who is also a member is listed twice.
				foreach (var user in task.users)
				{
					postEvent.eventParticipants.Add(user.id);
				}
			}
			postEvent.eventData = task;

			return postEvent;
		}

		/// <summary>
		/// Ивент на добавление задачи ПРИНЯТИЯ
		/// </summary>		
		public static PostTaskEvent CreateAcceptPostTaskEvent(TaskEventData task)
		{
			var postEvent = CreateBaseTaskEvent(task);
			postEvent.eventType = EventType.acceptTaskEvent;
			return postEvent;
		}

		/// <summary>
		/// Ивент на добавление задачи РЕДАКТИРОВАНИЯ
		/// </summary>		
		public static PostTaskEvent CreateEditTaskPostTaskEvent(TaskEventData task)
		{
			var postEvent = CreateBaseTaskEvent(task);
			postEvent.eventType = EventType.modifyTaskEvent;
			return postEvent;
		}

		/// <summary>
		/// Ивент на добавление новой задачи
		/// </summary>
		public static PostTaskEvent CreateNewTaskPostTaskEvent(TaskEventData task)
		{
			var postEvent = CreateBaseTaskEvent(task);
			// Same test as in CreateBaseTaskEvent. For example, friend_group_id "g1" with three
			// users gives createGroupTask and four participants: the scheduler plus the three
			// users.
			if (string.IsNullOrEmpty(task.friend_group_id))
			{
				postEvent.eventType = EventType.createNewTaskEvent;
			}
			else
			{
				postEvent.eventType = EventType.createGroupTask;
			}
			return postEvent;
		}

		/// <summary>
		/// Ивент на добавление задачи ОТКЛОНЕНИЯ
		/// </summary>		
		public static PostTaskEvent CreateRejectPostTaskEvent(TaskEventData task)
		{
			var postEvent = CreateBaseTaskEvent(task);
			postEvent.eventType = EventType.rejectTaskEvent;
			return postEvent;
		}

		/// <summary>
		/// Ивент на добавление задачи УДАЛЕНИЯ
		/// </summary>		
		public static PostTaskEvent CreateDeletePostTaskEvent(TaskEventData task)
		{
			var postEvent = CreateBaseTaskEvent(task);
			postEvent.eventType = EventType.deleteTaskEvent;
			return postEvent;
		}

		/// <summary>
		/// Ивент на добавление задачи ЗАВЕРШЕНИЯ
		/// </summary>		
		public static PostTaskEvent CreateCompletePostTaskEvent(TaskEventData task)
		{
			var postEvent = CreateBaseTaskEvent(task);
			postEvent.eventType = EventType.completeTaskEvent;
			return postEvent;
		}

		/// <summary>
		/// Ивент на добавление задачи ПОВТОРНОЙ ОТПРАВКИ
		/// </summary>		
		public static PostTaskEvent CreateResendPostTaskEvent(TaskEventData task)
		{
			var postEvent = CreateBaseTaskEvent(task);
			postEvent.eventType = EventType.resendTaskEvent;
			return postEvent;
		}

		/// <summary>
		/// Ивент на добавление задачи ПОВТОРЕНИЯ
		/// </summary>		
		public static PostTaskEvent CreateRepeatPostTaskEvent(TaskEventData task, string executor = null)
		{
			var postEvent = CreateBaseTaskEvent(task);
			postEvent.eventType = EventType.repeatTaskEvent;
			return postEvent;
		}

		/// <summary>
		/// Ивент на добавление задачи НЕЗАВЕРШЕНИЯ
		/// </summary>		
		public static PostTaskEvent CreateUncompletePostTaskEvent(TaskEventData task)
		{
			var postEvent = CreateBaseTaskEvent(task);
			postEvent.eventType = EventType.incompleteTaskEvent;
			return postEvent;
		}
	}

	public class PostRemoveNotificationEvent : PostEvent
	{
		public NotificationEventData eventData
		{
			get;
			set;
		}

		public static PostRemoveNotificationEvent CreateRemoveNotificationPostEvent(NotificationEventData eventData)
		{
			var postEvent = new PostRemoveNotificationEvent();
			postEvent.eventCreated = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow);
			postEvent.eventAuthor = GaltetecSingletone.Profile.id;
			postEvent.eventUID = Guid.NewGuid().ToString().Replace("-", string.Empty);
			postEvent.eventParticipants = new List<string>();			
			// The signed-in user is both the author and the only participant.
			postEvent.eventParticipants.Add(GaltetecSingletone.Profile.id);
			postEvent.eventData = eventData;
			postEvent.eventType = EventType.removeNotificationEvent;

			return postEvent;
		}
	}
}
