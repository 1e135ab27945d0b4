/*
 * Describes a data response like AllData, but with per-kind counts, deleted task ids and disk
 * usage; GetDataResultWithLog keeps the parsed result together with its raw text.
 */
using System.Collections.Generic;

namespace Galtetec.Core.Models
{
	public class GetData
	{
		public string status { get; set; }
		public GetDataResult result { get; set; }
	}

	public class GetDataResultWithLog
	{
		public string RawData { get; set; }
		public GetDataResult GetData { get; set; }
	}

	public class GetDataResult
	{
		/// <summary>
		/// Starts tasks, users, taskDelete and disk_space as empty objects, so they stay non-null
		/// when a Newtonsoft.Json payload leaves those keys out; group_tasks and groups start null.
		/// </summary>
		public GetDataResult()
		{
			tasks = new List<TaskEventData>();
			users = new List<Contact>();
			taskDelete = new List<string>();
			disk_space = new DiskSpace();
		}

		public List<TaskEventData> tasks { get; set; }
		public List<TaskEventData> group_tasks { get; set; }
		public int tasksCount { get; set; }
		public int groupTasksCount { get; set; }
		public List<Contact> users { get; set; }
		public List<GroupEventData> groups { get; set; }
		public int usersCount { get; set; }
		public int commentCount { get; set; }
		public int groupTasksCommentsCount { get; set; }
		public List<string> taskDelete { get; set; }
		public ProfileResult initMe { get; set; }
		public DiskSpace disk_space { get; set; }
	}
}
