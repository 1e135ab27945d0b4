/*
 * Builds the outgoing event that approves an incoming contact request, stamped with the current
 * Unix time, the signed-in profile as author and a GUID with its dashes stripped (32 hex
 * characters) as its id.
 */
using System;
using System.Collections.Generic;
using Galtetec.Core.Helpers;

namespace Galtetec.Core.Models
{
    public class ApproveContactPostEvent : PostEvent
    {
        public ApproveIncomingUserEventData eventData { get; set; }

        public static ApproveContactPostEvent CreateApproveContactPostEvent(ApproveIncomingUserEventData eventData)
        {
            var newEvent = new ApproveContactPostEvent();
            newEvent.eventCreated = DateTime.UtcNow.ConvertToUnixTimestamp();
            newEvent.eventAuthor = GaltetecSingletone.Profile.id;
            newEvent.eventUID = Guid.NewGuid().ToString().Replace("-", "");

            newEvent.eventParticipants = new List<string>();
            // Participants are the signed-in user first and the approved user second, so the event
            // lists both sides.
            newEvent.eventParticipants.Add(GaltetecSingletone.Profile.id);
            newEvent.eventParticipants.Add(eventData.userId);

            newEvent.eventData = eventData;
            newEvent.eventType = EventType.approveIncomingUserEvent;
            return newEvent;
        }
    }
}
