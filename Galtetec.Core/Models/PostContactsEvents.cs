/*
 * Declares outgoing contact events for approving an incoming user and for removing a friend, plus
 * a removal payload whose userId is left out of JSON when it is null.
 */
using Newtonsoft.Json;

namespace Galtetec.Core.Models
{
	public class ApproveIncomingUserEvent : PostEvent
	{
		public ApproveIncomingUserEventData eventData { get; set; }
	}

	public class RemoveUserFromFriendsPostEventData
	{
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string userId { get; set; }

		public string title { get; set; }
		public string phone_number { get; set; }
	}

	public class RemoveUserFromFriendsEvent : PostEvent
	{
		public RemoveUserFromFriendsEventData eventData { get; set; }
	}
}
