using System;
using System.Collections.Generic;
using Galtetec.Core.Helpers;

namespace Galtetec.Core.Models
{
    public class PostProfileEvent : PostEvent
    {
        public ProfileResult eventData { get; set; }

        private static PostProfileEvent CreateBaseProfileEvent(ProfileResult eventData)
        {
            var newEvent = new PostProfileEvent();
            newEvent.eventCreated = DateTime.UtcNow.ConvertToUnixTimestamp();
            newEvent.eventAuthor = GaltetecSingletone.Profile.id;
            newEvent.eventUID = Guid.NewGuid().ToString().Replace("-", "");

            // No participants are added, so the list stays empty.
            newEvent.eventParticipants = new List<string>();

            // eventData is held by reference, so later changes to that ProfileResult show up in
            // the event until it is serialized.
            newEvent.eventData = eventData;
            return newEvent;
        }

        public static PostProfileEvent CreateEditProfilePostEvent(ProfileResult eventData)
        {
            var newEvent = CreateBaseProfileEvent(eventData);
            newEvent.eventType = EventType.editProfileEvent;
            return newEvent;
        }
    }
}
