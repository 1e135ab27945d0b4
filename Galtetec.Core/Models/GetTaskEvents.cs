/*
 * Defines the payloads of incoming events and one Event subclass per payload type. Each subclass
 * exposes its payload through a public eventData field, so a reader picks the subclass that
 * matches an event and gets its typed data. Sender details, user ids and phone numbers identify
 * who an event concerns. The JsonProperty attributes make Newtonsoft.Json leave sender out when it
 * is null.
 */
using Newtonsoft.Json;

namespace Galtetec.Core.Models
{
	public class AddContactEventData
	{
		public AddContactRequestFrom requestFrom { get; set; }
		public string title { get; set; }
		public string phone { get; set; }
	}

	public class ArchiveEventData
	{
		public string id { get; set; }
	}
		
	public class EventSender
	{
		public string id { get; set; }
		public string phone_number { get; set; }
	}

	public class ApproveIncomingUserEventData
	{
		/// <summary>
		/// With NullValueHandling.Ignore, a null sender is left out when serializing, and a JSON
		/// null is skipped when reading, so the property keeps its current value.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public EventSender sender { get; set; }

		public string title { get; set; }
		public string userId { get; set; }
		public string phone { get; set; }
	}

	public class RemoveUserFromFriendsEventData
	{
		/// <summary>
		/// Same handling as in ApproveIncomingUserEventData: sender is dropped from the output
		/// while it is null.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public EventSender sender { get; set; }

		public string userId { get; set; }
		public string title { get; set; }
		public string phone_number { get; set; }
	}

	public class EditContactNameEventData
	{
		public string token { get; set; }
		public string name { get; set; }
		public string userId { get; set; }
	}

	/// <summary>
	/// eventData is a public field, not a property; Newtonsoft.Json still maps public fields by
	/// default, as it does for every wrapper below.
	/// </summary>
	public class ContactEvent : Event
	{		
		public ContactEventData eventData;
	}

	public class ApproveContactEvent : Event
	{
		public ApproveIncomingUserEventData eventData;
	}

	public class EditContactNameEvent : Event
	{
		public EditContactNameEventData eventData;
	}

	public class RemoveContactEvent : Event
	{
		public RemoveUserFromFriendsEventData eventData;
	}	

	public class NotificationEvent : Event
	{
		public NotificationEventData eventData;
	}

	public class NotificationEventData
	{
		public string type { get; set; }
		public string id { get; set; }
	}

	public class AddContactEvent : Event
	{
		public AddContactEventData eventData;
	}

	public class TaskEvent : Event
	{
		public TaskEventData eventData;
	}

	public class CommentEvent : Event
	{
		public CommentObj eventData;
	}

	public class AddFileEvent : Event
	{
		public FileObj eventData;
	}

	public class DeleteFileEvent : Event
	{
		public DeleteFileEventData eventData;
	}

	public class TaskUserEvent : Event
	{
		public TaskUserEventData eventData;
	}

	/// <summary>
	/// Wraps CommentObj under a comment key, while CommentEvent carries CommentObj directly as its
	/// eventData.
	/// </summary>
	public class CommentEventData
	{
		public CommentObj comment { get; set; }
	}

	public class ArchiveEvent : Event
	{
		public ArchiveEventData eventData;
	}

	public class GroupEvent : Event
	{
		public GroupEventData eventData;
	}

	public class CommentEventObj
	{
		public string id { get; set; }
		public string text { get; set; }
		public double time { get; set; }
	}

	public class Notifications
	{
		public bool eTask { get; set; }
		public bool sTask { get; set; }
		public bool eComment { get; set; }
		public bool sComment { get; set; }
	}

	public class Archive
	{
		public bool scheduler { get; set; }
		public bool executor { get; set; }
	}
}
