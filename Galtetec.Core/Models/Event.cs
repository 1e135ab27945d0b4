using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Galtetec.Core.Models
{
    [JsonConverter(typeof(EventConverter))]
    public class Event
    {
        public int eventId { get; set; }
        public double eventCreated { get; set; }
        public EventType eventType { get; set; }
        public string eventAuthor { get; set; }
        public string eventUID { get; set; }
        public List<string> eventParticipants { get; set; }
    }

    public class EventConverter : JsonCreationConverter<Event>
    {
        protected override Event Create(Type objectType, JObject jObject)
        {
            // Matches the eventType text with surrounding whitespace trimmed, so that key must be
            // present; several names share a class, e.g. both "taskToArchiveEvent" and
            // "taskFromArchiveEvent" become ArchiveEvent.
            switch (jObject["eventType"].ToString().Trim())
            {
                case "createNewTaskEvent":
                case "createGroupTask":
                case "acceptTaskEvent":
                case "modifyTaskEvent":
                case "task_changed_description_time":
                case "task_changed_description":
                case "task_changed_time":
                case "rejectTaskEvent":
                case "completeTaskEvent":
                case "incompleteTaskEvent":
                case "deleteTaskEvent":
                case "repeatTaskEvent":
                case "resendTaskEvent":
                    return new TaskEvent();
                case "createNewCommentEvent":
                    return new CommentEvent();
                case "addNewFileEvent":
                    return new AddFileEvent();
                case "deleteFileEvent":
                    return new DeleteFileEvent();
                case "addContactEvent":
                case "directAddContactEvent":
                    return new ContactEvent();
                case "editProfileEvent":
                    return new EditProfileEvent();
                case "approveIncomingUserEvent":
                    return new ApproveContactEvent();
                case "removeUserFromFriendsEvent":
                    return new RemoveContactEvent();
                case "editContactName":
                    return new EditContactNameEvent();
                case "removeNotificationEvent":
                    return new NotificationEvent();
                case "taskToArchiveEvent":
                case "taskFromArchiveEvent":
                    return new ArchiveEvent();
                case "createGroupEvent":
                case "deleteGroupEvent":
                case "modifyGroupEvent":
                    return new GroupEvent();
                case "addUserToGroupTask":
                case "deleteUserFromGroupTask":
                    return new TaskUserEvent();
                // Any other name, including one that differs only in letter case, falls back to
                // the base Event.
                default:
                    return new Event();
            }
        }

        private bool FieldExists(string fieldName, JObject jObject)
        {
            return jObject[fieldName] != null;
        }

        /// <summary>
        /// Only reads: the base WriteJson writes through the serializer, which would pick this
        /// converter again, endlessly; so events are written as they are.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Base for converters that pick the concrete type from the loaded JSON before filling it in;
    /// subclasses supply only Create.
    /// </summary>
    public abstract class JsonCreationConverter<T> : JsonConverter
    {
        protected abstract T Create(Type objectType, JObject jObject);

        public override bool CanConvert(Type objectType)
        {
            // True only when T derives from objectType; T itself does not match, because
            // IsSubclassOf excludes the type itself.
            return typeof(T).GetTypeInfo().IsSubclassOf(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);
            T target = Create(objectType, jObject);

            // A bare Event means the type name was not recognized, so it comes back with every
            // property at its default instead of the JSON values.
            if (target.GetType() == typeof(Event))
            {
                return target;
            }

            // A fresh reader over the buffered JObject lets the JSON be inspected by Create first
            // and then read a second time here.
            serializer.Populate(jObject.CreateReader(), target);
            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
