using System;
using System.Collections.Generic;
using Galtetec.Core.Helpers;

namespace Galtetec.Core.Models
{
    public class RemoveContactPostEvent : PostEvent
    {
        public RemoveUserFromFriendsPostEventData eventData { get; set; }

        public static RemoveContactPostEvent CreateRemoveContactPostEvent(RemoveUserFromFriendsPostEventData eventData)
        {
            var newEvent = new RemoveContactPostEvent();
            newEvent.eventCreated = DateTime.UtcNow.ConvertToUnixTimestamp();
            newEvent.eventAuthor = GaltetecSingletone.Profile.id;
            newEvent.eventUID = Guid.NewGuid().ToString().Replace("-", "");

            newEvent.eventParticipants = new List<string>();
            // Only the signed-in user is a participant; the removed user is not listed, unlike in
            // the approve event.
            newEvent.eventParticipants.Add(GaltetecSingletone.Profile.id);

            newEvent.eventData = eventData;
            newEvent.eventType = EventType.removeUserFromFriendsEvent;
            return newEvent;
        }
    }
}
