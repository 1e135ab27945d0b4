using System;
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using Galtetec.Core.Models;

namespace Galtetec.Core.Models
{
    public class CommentObj
    {
        [PrimaryKey]
        public string id { get; set; }

        public string text { get; set; }

        public double time { get; set; }

        public string userId { get; set; }

        [ForeignKey(typeof(TaskEventData))]
        public string taskId { get; set; }

        /// <summary>
        /// JsonIgnore keeps the parent task out of the comment's JSON, so the comment carries only
        /// taskId.
        /// </summary>
        [ManyToOne]
        [JsonIgnore]
        public TaskEventData TaskEventData { get; set; }

        public string title { get; set; }

        /// <summary>
        /// Kept out of the SQLite table but still serialized to JSON.
        /// </summary>
        [Ignore]
        public Notifications notifications { get; set; }

        public bool group_comment { get; set; }

        public string recipient { get; set; }


        public CommentObj()
        {
            // A new comment gets a random 32-character hex id, which JSON population or a database
            // load can replace.
            this.id = Guid.NewGuid().ToString().Replace("-", "");
            this.notifications = new Notifications();
        }
    }
}
