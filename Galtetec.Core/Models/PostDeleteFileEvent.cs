using System;
using System.Collections.Generic;
using Galtetec.Core.Helpers;

namespace Galtetec.Core.Models
{
    public class PostDeleteFileEvent : PostEvent
    {
        public DeleteFileEventData eventData {get;set;}

        public static PostDeleteFileEvent CreatePostDeleteFileEvent(DeleteFileEventData eventData, TaskEventData taskEventData)
        {
            var newEvent = new PostDeleteFileEvent();
            newEvent.eventCreated = DateTime.UtcNow.ConvertToUnixTimestamp();
            newEvent.eventAuthor = GaltetecSingletone.Profile.id;
            newEvent.eventUID = Guid.NewGuid().ToString().Replace("-", "");

            newEvent.eventParticipants = new List<string>();
            // Participants come from the task, scheduler first and executor second, not from the
            // signed-in profile; if one user fills both roles, that id appears twice.
            newEvent.eventParticipants.Add(taskEventData.scheduler);
            newEvent.eventParticipants.Add(taskEventData.executor);

            newEvent.eventData = eventData;
            newEvent.eventType = EventType.deleteFileEvent;
            return newEvent;
        }
    }
}
