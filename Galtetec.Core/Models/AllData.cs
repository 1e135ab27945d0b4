/*
 * Holds a full data response: a status string plus a result carrying tasks, group tasks, contacts,
 * groups, the user's own profile and lastEventId.
 */
using System.Collections.Generic;

namespace Galtetec.Core.Models
{
	public class AllData
	{
		public string status { get; set; }
		public AllDataResult result { get; set; }
	}

	public class AllDataResult
	{
		public List<TaskEventData> tasks { get; set; }
		public List<TaskEventData> group_tasks { get; set; }
		public int lastEventId { get; set; }
		public List<Contact> users { get; set; }
		public List<GroupEventData> groups { get; set; }
		public ProfileResult initMe { get; set; }
	}
}
