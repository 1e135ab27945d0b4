using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;

namespace Galtetec.Core.Models
{
    /// <summary>
    /// The task: payload of task events and the SQLite row. TaskConverter maps the nested time,
    /// archive and notifications objects to the flat columns.
    /// </summary>
    [JsonConverter(typeof(TaskConverter))]
    public class TaskEventData
    {
        [PrimaryKey]
        public string id { get; set; }

        public string title { get; set; }

        public string description { get; set; }

        public string friend_group_id { get; set; }

        public string ext_data { get; set; }

        public int comments_count { get; set; }

        public TaskStatus status { get; set; }

        public string scheduler { get; set; }

        public string executor { get; set; }

        public string recurrence { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.CascadeInsert)]
        public List<CommentObj> comments { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.CascadeInsert)]
        public List<FileObj> files { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.CascadeInsert)]
        public List<SubClausesObj> subclauses { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.CascadeInsert)]
        public List<TaskUser> users { get; set; }

        [Ignore]
        public Time time { get; set; }

        [Ignore]
        public Notifications notifications { get; set; }

        [Ignore]
        public Archive archive { get; set; }

        /// <summary>
        /// Set only while an event is built; TaskConverter reads it to choose how a group task's
        /// executor is written.
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public EventType EventType { get; set; }

        public bool archive_executor { get; set; }
        public bool archive_scheduler { get; set; }

        public double time_activityTime { get; set; }
        public double time_begin { get; set; }
        public double time_end { get; set; }

        public bool notifications_eTask { get; set; }
        public bool notifications_sTask { get; set; }
        public bool notifications_eComment { get; set; }
        public bool notifications_sComment { get; set; }

        public TaskEventData()
        {
            comments = new List<CommentObj>();
            files = new List<FileObj>();
            subclauses = new List<SubClausesObj>();
            users = new List<TaskUser>();
            time = new Time();
            notifications = new Notifications();
            archive = new Archive();
        }

        /// <summary>
        /// True when the current user's own side is archived: the executor side for the executor,
        /// the scheduler side for anyone else.
        /// </summary>
        public bool IsArchiveTask(string scheduler, string executor)
        {
            return executor == GaltetecSingletone.Profile.id ? archive_executor : archive_scheduler;
        }
    }
}
