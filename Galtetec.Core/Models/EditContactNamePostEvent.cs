using System;
using System.Collections.Generic;
using Galtetec.Core.Helpers;

namespace Galtetec.Core.Models
{
    public class EditContactNamePostEvent : PostEvent
    {
        public EditContactNameEventData eventData { get; set; }

        /// <summary>
        /// Builds a contact rename event; the rename is local to the current user, so only they
        /// take part.
        /// </summary>
        public static EditContactNamePostEvent CreateEditContactNamePostEvent(EditContactNameEventData eventData)
        {
            var newEvent = new EditContactNamePostEvent();
            newEvent.eventCreated = DateTime.UtcNow.ConvertToUnixTimestamp();
            newEvent.eventAuthor = GaltetecSingletone.Profile.id;
            newEvent.eventUID = Guid.NewGuid().ToString().Replace("-", "");

            newEvent.eventParticipants = new List<string>();
            newEvent.eventParticipants.Add(GaltetecSingletone.Profile.id);

            newEvent.eventData = eventData;
            newEvent.eventType = EventType.editContactName;
            return newEvent;
        }
    }
}
