/*
 * Converts TaskEventData to and from JSON while keeping two layouts in step: the JSON nests
 * archive, time and notifications objects, and the class also has flat copies of their fields.
 * Reading populates the object and then copies the nested values out to the flat fields. Writing
 * copies the flat values back in and builds the JSON by hand, and the executor and users keys
 * depend on friend_group_id and the event type.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using Galtetec.Core.Models;
using Galtetec.Core.ViewModels.Tasks;

namespace Galtetec.Core.Models
{
    public class TaskConverter : JsonConverter
    {

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);
            TaskEventData taskEvent = new TaskEventData();

            // Archive, time and notifications sub-objects absent from the JSON keep the
            // constructor's empty defaults.
            serializer.Populate(jObject.CreateReader(), taskEvent);
            // The flat copies are refreshed from the nested objects, so they match what was just
            // read.
            taskEvent.archive_executor = taskEvent.archive.executor;
            taskEvent.archive_scheduler = taskEvent.archive.scheduler;
            taskEvent.time_activityTime = taskEvent.time.activityTime;
            taskEvent.time_begin = taskEvent.time.begin;
            taskEvent.time_end = taskEvent.time.end;

      
            taskEvent.notifications_eTask = taskEvent.notifications.eTask;
            taskEvent.notifications_sTask = taskEvent.notifications.sTask;
            taskEvent.notifications_eComment = taskEvent.notifications.eComment;
            taskEvent.notifications_sComment = taskEvent.notifications.sComment;


            return taskEvent;
        }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {

            var task = value as TaskEventData;
            // Flat values are written back into the nested objects of the task that was passed in,
            // which changes it, so the flat fields are the source for the JSON built below.
            task.archive.executor = task.archive_executor;
            task.archive.scheduler = task.archive_scheduler;
            task.time.activityTime = task.time_activityTime;
            task.time.begin = task.time_begin;
            task.time.end = task.time_end;

            task.notifications.eTask = task.notifications_eTask;
            task.notifications.sTask = task.notifications_sTask;
            task.notifications.eComment = task.notifications_eComment;
            task.notifications.sComment = task.notifications_sComment;

            // Only these keys plus executor, and sometimes users, are written; any other
            // TaskEventData member is left out.
            var jObject = new JObject(
                    new JProperty("id", task.id),
                    new JProperty("title", task.title),
                    new JProperty("description", task.description),
                    new JProperty("friend_group_id", task.friend_group_id),
                    new JProperty("ext_data", task.ext_data),
                    new JProperty("comments", JArray.FromObject(task.comments)),
                    new JProperty("comments_count", task.comments_count),
                    new JProperty("files", JArray.FromObject(task.files)),
                    new JProperty("time", JObject.FromObject(task.time)),
                    new JProperty("status", JToken.FromObject(task.status)),
                    new JProperty("scheduler", task.scheduler),
                    new JProperty("recurrence", task.recurrence),
                    new JProperty("notifications", JObject.FromObject(task.notifications)),
                    new JProperty("archive", JObject.FromObject(task.archive)));

            // With no group id, the plain executor is sent. With a group id, a modify event sends
            // one executor and no users, while every other event type sends the users array and
            // the executor.
            if (!string.IsNullOrEmpty(task.friend_group_id))
            {
                if (task.EventType == EventType.modifyTaskEvent)
                {
                    if (task.users != null && task.users.Count > 0)
                    {
                        // For example, users [A, B] send A as executor, and a null or empty list
                        // sends the group id itself as executor.
                        jObject.Add(new JProperty("executor", task.users[0].id));
                    }
                    else
                    {
                        jObject.Add(new JProperty("executor", task.friend_group_id));
                    }
                }
                else
                {
                    jObject.Add(new JProperty("users", JArray.FromObject(task.users)));
                    jObject.Add(new JProperty("executor", task.executor));
                }
            }
            else
            {
                jObject.Add(new JProperty("executor", task.executor));
            }


            jObject.WriteTo(writer);

        }

        public override bool CanConvert(Type objectType)
        {
            // Matches TaskEventData exactly, not its subclasses.
            return (objectType == typeof(TaskEventData));
        }

    }
}
