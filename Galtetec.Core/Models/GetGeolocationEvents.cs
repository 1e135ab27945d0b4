/*
 * Declares data shapes for contact, group and profile-edit events: the request sender's details,
 * time ranges held as doubles, and payloads that the event wrapper classes carry in an eventData
 * field.
 */
using System.Collections.Generic;

namespace Galtetec.Core.Models
{	
	public class RequestFrom
	{
		public Profile profile { get; set; }
		public string lang { get; set; }
		public bool show { get; set; }
		public bool sp { get; set; }
		public string phone { get; set; }
		public string token { get; set; }
		public Location location { get; set; }
		public string id { get; set; }
	}

	public class Time
	{
		public double activityTime { get; set; }
		public double begin { get; set; }
		public double end { get; set; }
	}

	public class ContactEventData
	{
		public Contact requestFrom { get; set; }
		public string title { get; set; }
		public string phone { get; set; }
	}

	public class GroupEventData
	{
		public GroupEventData()
		{
			// users starts empty, so a group's member list can be read or appended to without a
			// null check.
			users = new List<string>();
		}

		public string id { get; set; }
		public string title { get; set; }
		/// <summary>
		/// activityTime is a string here, while Time and TaskUserEventData hold it as a double.
		/// </summary>
		public string activityTime { get; set; }
		public List<string> users { get; set; }
	}

	public class EditProfileEventData
	{
		public ContactProfile profile { get; set; }
		public string id { get; set; }
		public string phone { get; set; }
	}

	public class EditProfileEvent : Event
	{
		public EditProfileEventData eventData;
	}
}
