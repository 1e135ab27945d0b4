using System;
using System.Collections.Generic;
using Galtetec.Core.Helpers;

namespace Galtetec.Core.Models
{
    public class PostGroupEvent : PostEvent
    {
        public GroupEventData eventData { get; set; }

        /// <summary>
        /// Shared by all three factories, so eventType is left at its default here and each caller
        /// must assign it.
        /// </summary>
        private static PostGroupEvent CreateBaseGroupEvent(GroupEventData eventData)
        {
            var newEvent = new PostGroupEvent();
            newEvent.eventCreated = DateTime.UtcNow.ConvertToUnixTimestamp();
            newEvent.eventAuthor = GaltetecSingletone.Profile.id;
            newEvent.eventUID = Guid.NewGuid().ToString().Replace("-", "");

            newEvent.eventParticipants = new List<string>();
            // The author is the only participant for every group event type.
            newEvent.eventParticipants.Add(GaltetecSingletone.Profile.id);

            newEvent.eventData = eventData;
            return newEvent;
        }

        public static PostGroupEvent CreateAddGroupPostEvent(GroupEventData eventData)
        {
            var newEvent = CreateBaseGroupEvent(eventData);
            newEvent.eventType = EventType.createGroupEvent;
            return newEvent;
        }

        public static PostGroupEvent CreateDeleteGroupPostEvent(GroupEventData eventData)
        {
            var newEvent = CreateBaseGroupEvent(eventData);
            newEvent.eventType = EventType.deleteGroupEvent;
            return newEvent;
        }

        public static PostGroupEvent CreateModifyGroupPostEvent(GroupEventData eventData)
        {
            var newEvent = CreateBaseGroupEvent(eventData);
            newEvent.eventType = EventType.modifyGroupEvent;
            return newEvent;
        }
    }
}
