using System;
using System.Collections.Generic;
using Galtetec.Core.Helpers;

namespace Galtetec.Core.Models
{
    public class PostContactEvent : PostEvent
    {
        public AddContactEventData eventData { get; set; }

        private static PostContactEvent CreateBaseContactEvent(AddContactEventData eventData)
        {
            var newEvent = new PostContactEvent();
            newEvent.eventCreated = DateTime.UtcNow.ConvertToUnixTimestamp();
            newEvent.eventAuthor = GaltetecSingletone.Profile.id;
            newEvent.eventUID = Guid.NewGuid().ToString().Replace("-", "");

            // The participant list starts empty, and nothing in this class adds to it.
            newEvent.eventParticipants = new List<string>();

            newEvent.eventData = eventData;
            return newEvent;
        }

        public static PostContactEvent CreateAddContactPostEvent(AddContactEventData eventData)
        {
            var newEvent = CreateBaseContactEvent(eventData);
            newEvent.eventType = EventType.addContactEvent;
            return newEvent;
        }
    }
}
