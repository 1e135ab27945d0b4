using Newtonsoft.Json;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using System;

namespace Galtetec.Core.Models
{
    public class FileObj
    {
        [PrimaryKey]
        public string id { get; set; }

        public string type { get; set; }

        public string name { get; set; }

        public string href { get; set; }

        [ForeignKey(typeof(TaskEventData))]
        public string task_id { get; set; }

        public int size { get; set; }

        public bool ready { get; set; }

        public string author { get; set; }

        public double date { get; set; }

        /// <summary>
        /// Neither stored in SQLite nor serialized to JSON; it exists only on the object in memory.
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public Notifications notifications { get; set; }

        [ManyToOne]
        [JsonIgnore]
        public TaskEventData TaskEventData { get; set; }

        public FileObj()
        {
            // A new file gets a random 32-character hex id and empty notifications.
            this.id = Guid.NewGuid().ToString().Replace("-", "");
            this.notifications = new Notifications();
        }
    }
}
