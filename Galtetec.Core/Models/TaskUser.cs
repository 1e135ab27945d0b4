using System;
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;

namespace Galtetec.Core.Models
{
    /// <summary>
    /// One member of a group task with that member's own status; id is the user's id, so the row
    /// has its own key, a dash-free GUID like the other stored models.
    /// </summary>
    public class TaskUser
    {
        [PrimaryKey]
        [JsonIgnore]
        public string rowId { get; set; }

        [ForeignKey(typeof(TaskEventData))]
        [JsonIgnore]
        public string taskId { get; set; }

        public string id { get; set; }

        public TaskStatus status { get; set; }

        public double activityTime { get; set; }

        [JsonIgnore]
        public string UserName { get; set; }

        public TaskUser()
        {
            this.rowId = Guid.NewGuid().ToString().Replace("-", "");
        }
    }
}
