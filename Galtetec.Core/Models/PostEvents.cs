using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Galtetec.Core.ViewModels.Contacts;
using Galtetec.Core.ViewModels.Tasks;

namespace Galtetec.Core.Models
{
    public class PostEvent
    {
        /// <summary>
        /// Unlike Event.eventId, which is an int, this id is a string, and none of the factories
        /// set it.
        /// </summary>
        public string eventId { get; set; }
        public double eventCreated { get; set; }
        public EventType eventType { get; set; }
        public string eventAuthor { get; set; }
        public string eventUID { get; set; }
        public List<string> eventParticipants { get; set; }
    }

    public class EventsResult
    {
        public List<Event> events { get; set; }
        public int remain { get; set; }
    }

    public class Events
    {
        public string status { get; set; }
        public EventsResult result { get; set; }
    }

    public class PostFileRequestResult
    {
        public string status { get; set; }
        public int size { get; set; }
        public int full_size { get; set; }
        public int max_size { get; set; }
    }

    public class PostData
    {
        public string token { get; set; }
        public string deviceId { get; set; }
        public PostEvent @event { get; set; }

        public PostData()
        {
            // The device id is copied from the shared singleton at construction, so it must be set
            // before any PostData is created.
            this.deviceId = GaltetecSingletone.DeviceId;
        }
    }

    public class EventForSend
    {
        public Guid Id { get; set; }

        public string Json { get; set; }
    }

    public class SyncData
    {
        public string token { get; set; }
        public List<PostData> events { get; set; }
        public int lastEventId { get; set; }
        public string timeStamp { get; set; }
        public string deviceId { get; set; }
    }

    public class SyncDataResult
    {
        public string token { get; set; }
        public List<Event> newEvents { get; set; }
        public int lastEventId { get; set; }
        public string premium_date_end { get; set; }

        /// <summary>
        /// A plain field rather than a property, kept out of JSON and starting as an empty string.
        /// </summary>
        [JsonIgnore]
        public string RawData = "";
    }

    public class SyncDataResponce
    {
        public string status { get; set; }
        public SyncDataResult result { get; set; }
    }
}
