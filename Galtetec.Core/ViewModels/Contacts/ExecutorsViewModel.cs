/*
 * Lets the user pick an executor from local contacts, groups, or both. LoadData reads both tables
 * from the database, orders the entries by activity, optionally puts a "me" entry first, and then
 * buckets the list by the first letter of the title. Sync and collection-change messages are
 * subscribed in the constructor and keep the list current. Selecting an item closes the view and
 * publishes ExecutorChangedMessage, and Dispose releases the subscriptions.
 */
using System;
using System.Collections.Generic;
using MvvmCross.Core.ViewModels;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Galtetec.Core.Services;
using SQLite.Net.Async;
using System.Windows.Input;
using MvvmCross.Platform;
using Galtetec.Core.Models;
using Galtetec.Core.Properties;

namespace Galtetec.Core.ViewModels.Contacts
{
	public class ExecutorsGroup : System.Collections.Generic.List<IContact>
	{
		public string Key { get; set; }

		public ExecutorsGroup(string key, System.Collections.Generic.IEnumerable<IContact> items)
			: base(items)
		{
			Key = key;
		}
	}
	public class ExecutorsViewModel : MvvmCross.Core.ViewModels.MvxViewModel, IDisposable
	{
		private bool _showGroups, _showPeople, _addUser;

		public bool ShowGroups
		{
			get { return _showGroups; }
		}

		public bool ShowPeople
		{
			get { return _showPeople; }
		}

		/// <summary>
		/// This overwrites the constructor flags with navigation parameters, and MvvmCross calls
		/// Init before Start, so LoadData sees these values.
		/// </summary>
		public void Init(bool showGroups = false, bool showPeople = true, bool addUser = false)
		{
			_showGroups = showGroups;
			_showPeople = showPeople;
			_addUser = addUser;
		}

		public ExecutorsViewModel(bool showGroups = false, bool showPeople = true, bool addUser = false)
		{
			_showGroups = showGroups;
			_showPeople = showPeople;
			_addUser = addUser;

			var messenger = Mvx.Resolve<MvvmCross.Plugins.Messenger.IMvxMessenger>();

			_synchronizedSubscriptionToken =
				messenger.Subscribe<SynchronizedMessage>(Syncronized);

			_collectionChangeSubscriptionToken =
				messenger.Subscribe<ContactsCollectionChangedMessage>(CollectionChanged);
		}

		/// <summary>
		/// Forwards the chosen group as the new executor and then closes the picker.
		/// </summary>
		private void GroupChanged(GroupChangedMessage message)
		{
			var messenger = Mvx.Resolve<MvvmCross.Plugins.Messenger.IMvxMessenger>();

			messenger.Publish<ExecutorChangedMessage>(new ExecutorChangedMessage(this, message.Group, _addUser));
			Close();
		}

		private void CollectionChanged(ContactsCollectionChangedMessage message)
		{
			// A person contact matches on id or on phone, and a group matches on id only; a match
			// is replaced in place, otherwise the contact is appended.
			var contact = Contacts.FirstOrDefault(t => t.id == message.Contact.id || (t.ContactType == ContactType.Contact && t.phone == message.Contact.phone));
			if (contact != null)
				Contacts [Contacts.IndexOf (contact)] = message.Contact;
			else
				Contacts.Add (message.Contact);
			
			UpdateGroupedList ();
		}

		private async void Syncronized (SynchronizedMessage message)
		{
			// Each sync reloads the whole list from the database instead of merging changes.
			await LoadData ();
		}

		public override async void Start()
		{
			base.Start();
			await LoadData ();
		}

		public async Task LoadData()
		{
			var syncService = Mvx.Resolve<ISyncService>();

			var db = await Mvx.Resolve<IDatabaseService>().GetConnection();
			var contacts = await db.Table<Contact>().ToListAsync();
			var groups = await db.Table<Group>().ToListAsync();

			var result = new List<IContact>();
			if (_showPeople)
			{
				result.AddRange(contacts);
			}
			if (_showGroups)
			{
				result.AddRange(groups);
			}

			// The most recently active entries come first.
			result = result.OrderByDescending((IContact c)=> { return c.activityTime; }).ToList ();

			var myProfile = new Contact();
			myProfile.id = GaltetecSingletone.Profile.id;
			myProfile.Name = Strings.Me;
			myProfile.Avatar = GaltetecSingletone.Profile.profile.avatar;
			myProfile.phone = GaltetecSingletone.Profile.phone;

			// The "me" entry is added only when people are shown and the picker is not adding a
			// user, and it goes in after sorting so it always stays first.
			if (_showPeople && !_addUser)
			{
				result.Insert(0, myProfile);
			}

			// The collection is replaced, not cleared, so bindings get one change notification for
			// the new instance.
			Contacts = new MvxObservableCollection<IContact>(result);
			UpdateGroupedList();
		}

		/// <summary>
		/// GroupedList is rebuilt from scratch after both a full load and a single-contact change;
		/// within each group, entries are ordered by Title.
		/// </summary>
		private void UpdateGroupedList()
		{
			// Keys on the first character of Title ("" for an empty Title); keys are
			// case-sensitive, so "a" and "A" form separate groups.
			GroupedList = Contacts.GroupBy(c => string.IsNullOrEmpty(c.Title) ? "" : c.Title[0].ToString())
				.Select(g =>
					new ExecutorsGroup(g.Key.ToString(),
				                            g.OrderBy(c=> c.Title)))
				.OrderBy(g => g.Key)
				.ToList();
		}

		ObservableCollection<IContact> _contacts = new ObservableCollection<IContact> ();
		public ObservableCollection<IContact> Contacts
		{
			get { return _contacts; }
			set
			{
				_contacts = value;
				RaisePropertyChanged(() => Contacts);
			}
		}

		private List<ExecutorsGroup> _groupedList = new List<ExecutorsGroup>();
		public List<ExecutorsGroup> GroupedList
		{
			get { return _groupedList; }
			set
			{
				_groupedList = value;
				RaisePropertyChanged(() => GroupedList);
			}
		}

		MvxCommand _changeExecutorCommand;
		public System.Windows.Input.ICommand ChangeExecutorCommand
		{
			get
			{
				_changeExecutorCommand = _changeExecutorCommand ?? new MvxCommand (DoChangeExecutorCommand);
				return _changeExecutorCommand;
			}
		}

		private void DoChangeExecutorCommand()
		{
		}


		MvxCommand _editCommand;
		public System.Windows.Input.ICommand EditCommand
		{
			get
			{
				_editCommand = _editCommand ?? new MvxCommand (DoEditCommand);
				return _editCommand;
			}
		}

		private void DoEditCommand()
		{
		}

		IContact _selectedItem = null;
		public IContact SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				// Setting the selection closes the view first and then publishes the chosen item
				// along with the add-user flag.
				_selectedItem = value;
				RaisePropertyChanged(() => SelectedItem);
				this.Close ();
				var messenger = Mvx.Resolve<MvvmCross.Plugins.Messenger.IMvxMessenger>();

				messenger.Publish<ExecutorChangedMessage>(new ExecutorChangedMessage(this, _selectedItem, _addUser));
			}
		}

		MvvmCross.Plugins.Messenger.MvxSubscriptionToken _synchronizedSubscriptionToken;
		MvvmCross.Plugins.Messenger.MvxSubscriptionToken _collectionChangeSubscriptionToken;
		MvvmCross.Plugins.Messenger.MvxSubscriptionToken _groupChangedSubscriptionToken;


		public void Close()
		{
			base.Close(this);
		}

		/// <summary>
		/// Each token is checked for null, because a token that was never assigned stays null.
		/// </summary>
		public void Dispose ()
		{
			if (_synchronizedSubscriptionToken != null)
				_synchronizedSubscriptionToken.Dispose ();

			if (_collectionChangeSubscriptionToken != null)
				_collectionChangeSubscriptionToken.Dispose ();
			
			if (_groupChangedSubscriptionToken != null)
				_groupChangedSubscriptionToken.Dispose ();	
		}
	}
}
