/*
 * Defines the message types sent through the MvvmCross messenger to tell subscribers that tasks,
 * contacts, files, comments, notifications, the profile or the loading state have changed. Every
 * class derives from MvxMessage and passes its sender to the base constructor, so receivers can
 * tell where a message came from. Some messages carry no data and only act as signals. Others copy
 * their constructor arguments into fields or properties that subscribers read.
 */
using MvvmCross.Plugins.Messenger;
using Galtetec.Core.Models;
using Galtetec.Core.ViewModels.Contacts;

namespace Galtetec.Core.Services
{
	public class TasksCollectionChangedMessage : MvxMessage
	{
		/// <summary>
		/// A public field rather than a property, assigned only by the constructor; subscribers
		/// read the changed task's event data from it.
		/// </summary>
		public TaskEventData Task;

		public TasksCollectionChangedMessage(object sender, TaskEventData task) : base(sender)
		{
			Task = task;
		}
	}

	/// <summary>
	/// Carries nothing beyond the sender, so it only signals that a change happened.
	/// </summary>
	public class TasksSortOrderChangedMessage : MvxMessage
	{
		public TasksSortOrderChangedMessage(object sender) : base(sender)
		{}
	}

	public class ContactsCollectionChangedMessage : MvxMessage
	{
		public IContact Contact;

		public ContactsCollectionChangedMessage(object sender, IContact contact) : base(sender)
		{
			Contact = contact;
		}
	}

	public class SynchronizedMessage : MvxMessage
	{
		public SynchronizedMessage(object sender) : base(sender)
		{}
	}

	public class ContactTasksCollectionChangedMessage : MvxMessage
	{
		public ContactTasksCollectionChangedMessage(object sender)
			: base(sender)
		{
		}
	}

	public class TaskDeletedMessage : MvxMessage
	{
		public TaskEventData Task { get; set; }

		public TaskDeletedMessage(object sender, TaskEventData task) : base(sender)
		{
			Task = task;
		}
	}

	public class ContactDeletedMessage : MvxMessage
	{
		public IContact Contact { get; set; }

		public ContactDeletedMessage(object sender, IContact contact) : base(sender)
		{
			Contact = contact;
		}
	}

	public class UpdateContactTasksMessage : MvxMessage
	{
		public UpdateContactTasksMessage(object sender): base(sender)
		{ }
	}

	public class UpdateFilesMessage : MvxMessage
	{
		public UpdateFilesMessage(object sender) : base(sender)
		{
		}
	}

	/// <summary>
	/// Bundles the task id string, the comment and the notifications object so one message delivers
	/// all three; any of them is null if the caller passes null.
	/// </summary>
	public class NewCommentMessage : MvxMessage
	{
		public string TaskId { get; set; }
		public CommentObj Comment { get; set; }
		public Notifications Notifications { get; set; }

		public NewCommentMessage(object sender, string taskId, CommentObj comment, Notifications notifications) : base(sender)
		{
			TaskId = taskId;
			Comment = comment;
			Notifications = notifications;
		}
	}

	public class NewFileMessage : MvxMessage
	{
		public string TaskId { get; set; }
		public FileObj File { get; set; }

		public NewFileMessage(object sender, string taskId, FileObj file) : base(sender)
		{
			TaskId = taskId;
			File = file;
		}
	}

	/// <summary>
	/// Identifies the removed file only by id strings, unlike NewFileMessage, which carries the
	/// FileObj itself.
	/// </summary>
	public class FileDeletedMessage : MvxMessage
	{
		public string TaskId { get; set; }
		public string FileId { get; set; }

		public FileDeletedMessage(object sender, string taskId, string fileId) : base(sender)
		{
			TaskId = taskId;
			FileId = fileId;
		}
	}

	public class TaskUserStatusChangedMessage : MvxMessage
	{
		public string TaskId { get; set; }
		public TaskUser TaskUser { get; set; }

		public TaskUserStatusChangedMessage(object sender, string taskId, TaskUser taskUser) : base(sender)
		{
			TaskId = taskId;
			TaskUser = taskUser;
		}
	}

	public class TaskUserDeletedMessage : MvxMessage
	{
		public string TaskId { get; set; }
		public TaskUser TaskUser { get; set; }

		public TaskUserDeletedMessage(object sender, string taskId, TaskUser taskUser) : base(sender)
		{
			TaskId = taskId;
			TaskUser = taskUser;
		}
	}

	public class NotificationsChangedMessage : MvxMessage
	{
		public NotificationsChangedMessage(object sender) : base(sender)
		{}
	}

	public class CountryChangedMessage : MvxMessage
	{
		public Country Country { get; set; }

		public CountryChangedMessage(object sender, Country country) : base(sender)
		{
			Country = country;
		}
	}

	/// <summary>
	/// The constructor takes only the sender, so EventType, Id, Self and AddInfo stay null unless
	/// the publisher sets them after construction, for example with an object initializer.
	/// </summary>
	public class NotificationReceivedMessage : MvxMessage
	{
		public string EventType { get; set; }
		public string Id { get; set; }
		public string Self { get; set; }
		public string AddInfo { get; set; }

		public NotificationReceivedMessage(object sender) : base(sender)
		{}
	}

	public class LoadingStatusChangedMessage : MvxMessage
	{
		/// <summary>
		/// Public field copied from the constructor argument, reporting whether loading is on or
		/// off.
		/// </summary>
		public bool Loading;

		public LoadingStatusChangedMessage(object sender, bool loading) : base(sender)
		{
			Loading = loading;
		}
	}
	
	public class ExecutorChangedMessage : MvxMessage
	{
		public IContact Contact { get; set; }
		public bool AddUser { get; set; }

		/// <summary>
		/// addUser defaults to false, so callers that omit it publish a message with AddUser false.
		/// </summary>
		public ExecutorChangedMessage(object sender, IContact contact, bool addUser = false) : base(sender)
		{
			Contact = contact;
			AddUser = addUser;
		}
	}

	public class GroupChangedMessage : MvxMessage
	{
		public Group Group { get; set; }

		public GroupChangedMessage(object sender, Group group) : base(sender)
		{
			Group = group;
		}
	}

	public class ContactRenamedMessage : MvxMessage
	{
		public ContactRenamedMessage(object sender) : base(sender)
		{}
	}

	public class ProfileChangedMessage : MvxMessage
	{
		public ProfileChangedMessage(object sender)
			: base(sender)
		{ }
	}
}
