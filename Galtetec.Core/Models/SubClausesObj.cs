using System;
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using Galtetec.Core.Models;

namespace Galtetec.Core.Models
{
    public class SubClausesObj
    {
        [PrimaryKey]
        public string id { get; set; }

        public string text { get; set; }

        /// <summary>
        /// TaskId is kept out of JSON, unlike the TaskEventData reference below it.
        /// </summary>
        [JsonIgnore]
        [ForeignKey(typeof(TaskEventData))] 
        public string TaskId { get; set; }

        [ManyToOne]
        public TaskEventData TaskEventData { get; set; }

        public SubClausesObj()
        {
            this.id = Guid.NewGuid().ToString().Replace("-", "");
        }

        public SubClausesObj(string txt)
        {
            this.id = Guid.NewGuid().ToString().Replace("-", "");
            this.text = txt;
        }

        /// <summary>
        /// Reuses a known id, so the same item can be rebuilt instead of getting a new random one.
        /// </summary>
        public SubClausesObj(string uid, string txt)
        {
            this.id = uid;
            this.text = txt;
        }
    }
}
