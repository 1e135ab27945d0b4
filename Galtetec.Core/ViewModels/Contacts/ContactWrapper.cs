/*
 * Wraps a Contact model for display in a contacts list. Name and Avatar read and write straight
 * through to the wrapped model, while the task and notification counters live only in the wrapper.
 * Every command forwards the wrapped contact to the matching method on the parent
 * ContactsViewModel, so the parent owns all actions on the list.
 */
using Galtetec.Core.Models;
using MvvmCross.Core.ViewModels;
using System.ComponentModel;
using System.Linq.Expressions;


namespace Galtetec.Core.ViewModels.Contacts
{
	public class ContactWrapper: MvxViewModel, INotifyPropertyChanged, IContactWrapper
	{
		/// <summary>
		/// Backs every pass-through member, and the constructor does not check it for null.
		/// </summary>
		private Galtetec.Core.Models.Contact _contact;
		private ContactsViewModel _parent;
		private string _sectionText;
		private bool _edited;
		private int _notificationsCounter;
		private int _workTasksCount;
		private int _newTasksCount;
		private int _completedTasksCount;
		private int _pendingTasksCount;

		public string SectionText
		{
			get { return _sectionText; }
			set
			{
				_sectionText = value;
				RaisePropertyChanged(() => SectionText);
			}
		}
		public string Name
		{
			get
			{ return _contact.Name; }
			set 
			{
				_contact.Name = value;
				RaisePropertyChanged(() => Name);
			}
		}

		public bool IsRegistered
		{
			get 
			{
				return _contact.isRegistered;
			}
		}

		public string AvatarUrl
		{
			get 
			{
				if (!string.IsNullOrWhiteSpace(_contact.Avatar))
				{
					// A relative avatar path is joined to the API base URL; for example,
					// "img/1.png" becomes ApiUrl + "img/1.png".
					return Services.GaltetecService.ApiUrl + _contact.Avatar;
				}
				else
				{
					// Contacts with no avatar, or one that is only whitespace, fall back to the
					// bundled image resource.
					return "res:avatar.png";
				}
			}
			set
			{
				// The raw value is stored unchanged, so the getter adds the API URL prefix to
				// whatever is assigned here.
				_contact.Avatar = value;
				RaisePropertyChanged(() => AvatarUrl);
			}
		}

		public string DefaultAvatar
		{
			get
			{
				return _contact.DefaultAvatar;
			}
		}

		public ContactWrapper(Galtetec.Core.Models.Contact contact, ContactsViewModel parent)
		{
			_contact = contact;
			_parent = parent;
		}

		public int NotificationsCounter
		{
			get { return _notificationsCounter; }
			set
			{
				_notificationsCounter = value;
				RaisePropertyChanged(() => NotificationsCounter);
			}
		}

		public int WorkTasksCount
		{
			get { return _workTasksCount; }
			set
			{
				_workTasksCount = value;
				RaisePropertyChanged(() => WorkTasksCount);
			}
		}

		public int PendingTasksCount
		{
			get { return _pendingTasksCount; }
			set
			{
				_pendingTasksCount = value;
				RaisePropertyChanged(() => PendingTasksCount);
			}
		}

		public int NewTasksCount
		{
			get { return _newTasksCount; }
			set
			{
				_newTasksCount = value;
				RaisePropertyChanged(() => NewTasksCount);
			}
		}

		public int CompletedTasksCount
		{
			get { return _completedTasksCount; }
			set
			{
				_completedTasksCount = value;
				RaisePropertyChanged(() => CompletedTasksCount);
			}
		}



		public IMvxCommand DeleteCommand
		{
			get 
			{ 
				// A new command instance is built on every read rather than cached.
				return new MvxCommand(() =>
					{
						_parent.DoDeleteCommand(_contact);
					});
			}
		}

		public IMvxCommand CompleteCommand
		{
			get 
			{ 
				return new MvxCommand(() =>
					{
						_parent.DoApproveCommand(_contact);
					});
			}
		}

		public IMvxCommand OpenCommand
		{
			get 
			{ 
				return new MvxCommand(() =>
					{
						_parent.DoOpenCommand(_contact);
					});
			}
		}

		public IMvxCommand EditCommand
		{
			get 
			{ 
				return new MvxCommand(() =>
					{
						_parent.DoEditCommand(_contact);
					});
			}
		}

		/// <summary>
		/// A value that is not a Galtetec Contact sets the field to null, after which Name,
		/// AvatarUrl and the other pass-through members throw.
		/// </summary>
		public IContact Contact 
		{
			get
			{ 
				return _contact;
			}
			set
			{
				_contact = value as Galtetec.Core.Models.Contact;
				// Replacing the model changes every pass-through value at once, so all bindings
				// are refreshed together.
				this.RaiseAllPropertiesChanged();
			}
		}

		public bool IsEdited
		{
			get{ return _edited; }
			set
			{
				_edited = value;
				RaisePropertyChanged(() => IsEdited);
			}
		}
	}
   
}
