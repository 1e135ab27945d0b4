using Newtonsoft.Json;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;

namespace Galtetec.Core.Models
{
    /// <summary>
    /// One member of a group task with that member's own status; id is the user's id, so the row
    /// key is separate.
    /// </summary>
    public class TaskUser
    {
        [PrimaryKey, AutoIncrement]
        [JsonIgnore]
        public int rowId { get; set; }

        [ForeignKey(typeof(TaskEventData))]
        [JsonIgnore]
        public string taskId { get; set; }

        public string id { get; set; }

        public TaskStatus status { get; set; }

        public double activityTime { get; set; }

        [JsonIgnore]
        public string UserName { get; set; }
    }
}
