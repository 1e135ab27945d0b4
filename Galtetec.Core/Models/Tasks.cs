/*
 * Envelope for a JSON reply that carries a status string and a list of TaskEventData tasks.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using Galtetec.Core.Models;

namespace Galtetec.Core.Models
{
    public class Tasks
    {
        public string status { get; set; }
        public List<TaskEventData> result { get; set; }
    }
}
