/*
 * Keeps the contact screen's list of people and groups, each wrapped with per-entry task counters,
 * plus a three-section grouped view built from that list. RefreshItems rebuilds everything from
 * the sync service and the local database. The messenger handlers patch the list in place after
 * collection changes and deletions, and reload it after syncs and notification changes. Contacts
 * is the shared source, and changes to it are followed by UpdateGroupedList, which rebuilds
 * GroupedList and announces it. The delete and approve commands post a server event through the
 * sync service, update the local list, then persist the change.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

using Galtetec.Core.Models;
using Galtetec.Core.Services;
using Galtetec.Core.Helpers;
using Galtetec.Core.Properties;

using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;

namespace Galtetec.Core.ViewModels.Contacts
{
	public class ContactsViewModel : MvxViewModel, IDisposable
	{
		readonly ISyncService _syncService;

		// Token от Mvx.Messenger
		private MvxSubscriptionToken _collectionChangeSubscriptionToken;
		private MvxSubscriptionToken _notificationsChangeSubscriptionToken;
		private MvxSubscriptionToken _synchronizedSubscriptionToken;
		private MvxSubscriptionToken _contactDeletedMvxSubscriptionToken;


		/// <summary>
		/// All four subscriptions are made here, and their tokens are kept in fields so that
		/// Dispose can end each one.
		/// </summary>
		public ContactsViewModel(ISyncService syncService, IMvxMessenger messenger )
		{
			_syncService = syncService;

			// Подписка на сообщение об изменении коллекции или сообщение о синхронизации
			_collectionChangeSubscriptionToken = messenger.Subscribe<ContactsCollectionChangedMessage>(CollectionChanged);
			_synchronizedSubscriptionToken = messenger.Subscribe<SynchronizedMessage>(Syncronized);
			_notificationsChangeSubscriptionToken = messenger.Subscribe<NotificationsChangedMessage>(NotificationsChanged);
			_contactDeletedMvxSubscriptionToken = messenger.Subscribe<ContactDeletedMessage>(ContactDeleted);
		}

		private void ContactDeleted(ContactDeletedMessage message)
		{
			// A deleted entry matches by id or, for anything that is not a group, by phone number,
			// so a contact held under another id but with the same phone is still removed.
			var contact = Contacts.FirstOrDefault(t => t.Contact.id == message.Contact.id || 
												  (t.Contact.ContactType != ContactType.Group && t.Contact.phone == message.Contact.phone));

			if (contact != null)
				Contacts.Remove(contact);
			// The grouped list is rebuilt even when no entry matched.
			UpdateGroupedList();
		}

		/// <summary>
		/// Syncs and notification changes both reload the list without showing the loading
		/// indicator.
		/// </summary>
		private async void Syncronized(SynchronizedMessage message)
		{
			await RefreshItems(false);
		}
		
		private async void NotificationsChanged(NotificationsChangedMessage message)
		{
			await RefreshItems(false);
		}

		private void CollectionChanged(ContactsCollectionChangedMessage message)
		{
			// Если пользователя нет, то добавить его
			var contact = Contacts.FirstOrDefault(t => t.Contact.id == message.Contact.id ||
												 (t.Contact.ContactType == ContactType.Contact && t.Contact.phone == message.Contact.phone));
			// A matched wrapper keeps its place and only receives the new model; phone matching
			// here applies only to entries of type Contact.
			if (contact != null)
				Contacts[Contacts.IndexOf(contact)].Contact = message.Contact;
			else
			{ 
				if (message.Contact.ContactType == ContactType.Contact)
					Contacts.Insert(0, new ContactWrapper(message.Contact as Contact, this));
				else
					Contacts.Insert(0, new GroupWrapper(message.Contact as Group, this));
			}
			// OrderByDescending is stable, so a new entry inserted at index 0 stays ahead of
			// existing entries with an equal activityTime. Building a new collection raises the
			// Contacts change for the view.
			Contacts = new ObservableCollection<IContactWrapper>(Contacts.OrderByDescending(c => c.Contact.activityTime));
			UpdateGroupedList();
		}

		public override async void Start()
		{
			base.Start();
			// The first load after start shows the loading indicator.
			await RefreshItems(true);
		}

		bool _isLoading;
		public bool IsLoading
		{
			get { return _isLoading; }
			set
			{
				_isLoading = value;
				RaisePropertyChanged(() => IsLoading);
			}
		}

		List<ContactsGroup> _groupedList = new List<ContactsGroup>();
		public List<ContactsGroup> GroupedList
		{
			get { return _groupedList; }
			// The setter raises no change, which is why UpdateGroupedList announces GroupedList
			// itself after replacing it.
			set { _groupedList = value; }
		}

		/// <summary>
		/// Row shape for the raw SQL query in RefreshItems. The database layer fills properties by
		/// column name, so the names must match the selected columns. The join gives one row per
		/// task and participant.
		/// </summary>
		class GroupData
		{
			public string id { get; set; }
			public TaskStatus status { get; set; }
			public string friend_group_id { get; set; }
			public double time_activityTime { get; set; }
			public bool notifications_sTask { get; set; }
			public bool notifications_sComment { get; set; }
			public double time_begin { get; set; }
		}

		public async System.Threading.Tasks.Task RefreshItems(bool showProgress)
		{
			var mvxMessenger = Mvx.Resolve<IMvxMessenger>();

			// Показать индикатор загрузки
			if (showProgress)
				IsLoading = true;

			// The finally block clears IsLoading even when showProgress was false or loading
			// throws; exceptions still reach the caller.
			try
			{
				// Загрузить контакты
				var contacts = await _syncService.GetContacts();

				var connection = await Mvx.Resolve<IDatabaseService>().GetConnection();

				var groups = await connection.Table<Group>().ToListAsync();

				// The current time as a Unix timestamp, compared with time_begin to split pending
				// tasks from scheduled ones.
				var currentTime = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow);

				await connection.RunInTransactionAsync(connect => {
						// Personal tasks are tasks the profile scheduled for someone else, not
						// archived and outside any group, counted per executor. With currentTime
						// 1000, a work or repeat task with time_begin 900 counts as Pending and
						// one with 1100 counts as Work.
						var tasksByUser = connect.Table<TaskEventData>()
										   .Where(t => t.archive_scheduler == false &&
				                           t.scheduler == GaltetecSingletone.Profile.id &&
				                           t.executor != GaltetecSingletone.Profile.id &&
				                           (t.friend_group_id == null || t.friend_group_id == ""))
				                            .GroupBy(g => g.executor)
				                           .Select(g => new
				                           {
												Executor = g.Key,
				                                Notifications = g.Count(t => t.notifications_sTask || t.notifications_sComment),
				                                New = g.Count(t => t.status == TaskStatus.@new),
				                                Pending = g.Count(t => (t.status == TaskStatus.work || t.status == TaskStatus.repeat) && t.time_begin <= currentTime),
				                                Work = g.Count(t => (t.status == TaskStatus.work || t.status == TaskStatus.repeat) && t.time_begin > currentTime),
				                                Completed = g.Count(t => t.status == TaskStatus.compl),
			                               }).ToList();
					
					// Group tasks are first grouped by task id, which folds the participants into
					// one status list, then grouped by friend group. For example, statuses [new,
					// work] count only as new, and [work, compl] with time_begin not after now
					// count as pending. Completed means no participant has new or work status.
					var tasksByGroup = (connect.Query<GroupData>(@"select taskeventdata.id, taskeventdata.friend_group_id, taskuser.status, taskeventdata.notifications_sTask, taskeventdata.notifications_sComment, taskeventdata.time_activityTime, taskeventdata.time_begin from taskeventdata
					join taskuser on taskeventdata.id = taskuser.taskid where taskeventdata.scheduler = ? and taskeventdata.friend_group_id IS NOT NULL and taskeventdata.friend_group_id <> """"", GaltetecSingletone.Profile.id))
						                    .GroupBy(g => g.id)
						                    .Select(g => new
						{
							id = g.Key,
							friend_group_id = g.Select(u => u.friend_group_id).First(),
							notification = g.Any(u => u.notifications_sComment || u.notifications_sTask),
							activityTime = g.Select(u => u.time_activityTime).Max(),
							time_begin = g.Select(u => u.time_begin).First(),
							statuses = g.Select(u => u.status).ToList()
						})
						                    .GroupBy(t => new { t.friend_group_id })
						                    .Select(grp => new {
							                          friend_group_id = grp.Key.friend_group_id,
							                          activityTime = grp.Max(u => u.activityTime),
							                          notifications = grp.Count(t => t.notification),
													  newTasks = grp.Count(t => t.statuses.Any(s => s == TaskStatus.@new)),
													  pending = grp.Count(t =>
					                                                       t.statuses.All(s => s != TaskStatus.@new) && 
					                                                       t.statuses.Any(s => s == TaskStatus.work) && 
					                                                       t.time_begin <= currentTime),
					                                  work = grp.Count(t =>
					                                                   t.statuses.All(s => s != TaskStatus.@new) &&
					                                                   t.statuses.Any(s => s == TaskStatus.work) &&
					                                                   t.time_begin > currentTime),
								                          completed = grp.Count(t => t.statuses.All(s => s != TaskStatus.@new) && t.statuses.All(s => s != TaskStatus.work)),
							                          })
						.ToList();



						// There is one wrapper per contact from the sync service and per stored
						// group. Entries without matching tasks keep their default counters.
						var items = new List<IContactWrapper>();

						foreach (var contact in contacts)
						{
							var wrapper = new ContactWrapper(contact, this);

							// Grouping by executor leaves at most one entry per contact id.
							var contactTasks = tasksByUser.FirstOrDefault(c => c.Executor == contact.id);
							if (contactTasks != null)
							{
								wrapper.NotificationsCounter = contactTasks.Notifications;
								wrapper.NewTasksCount = contactTasks.New;
								wrapper.PendingTasksCount = contactTasks.Pending;
								wrapper.WorkTasksCount = contactTasks.Work;
								wrapper.CompletedTasksCount = contactTasks.Completed;
							}

							items.Add(wrapper);
						}

						foreach (var group in groups)
						{
							var wrapper = new GroupWrapper(group, this);

							var groupTasks = tasksByGroup.FirstOrDefault(c => c.friend_group_id == group.id);
							if (groupTasks != null)
							{
								// A group's activityTime becomes the latest activity among its
								// tasks, stored as a string, so groups and contacts share one
								// ordering.
								wrapper.Contact.activityTime = groupTasks.activityTime.ToString();
							    wrapper.NotificationsCounter = groupTasks.notifications;
							    wrapper.NewTasksCount = groupTasks.newTasks;
							    wrapper.PendingTasksCount = groupTasks.pending;
							    wrapper.WorkTasksCount = groupTasks.work;
							    wrapper.CompletedTasksCount = groupTasks.completed;
							}

							items.Add(wrapper);
						}

						items = items.OrderByDescending(c => c.Contact.activityTime).ToList();

						// Contacts is assigned inside the transaction callback, and
						// UpdateGroupedList runs only after the transaction completes.
						Contacts = new ObservableCollection<IContactWrapper>(items);
			
					});

				UpdateGroupedList();
			}
			finally
			{
				IsLoading = false;
			}

		}


		/// <summary>
		/// Builds three sections in a fixed order: incoming requests, then accepted, registered and
		/// not busy contacts, then outgoing requests together with busy or unregistered entries.
		/// Each section is ordered by activityTime, newest first.
		/// </summary>
		void UpdateGroupedList()
		{
			GroupedList = new List<ContactsGroup>();

			var incomingRequests = Contacts.Where(t => t.Contact.request == RequestType.Incoming)
										  .OrderByDescending(t => t.Contact.activityTime);

			var activeGroup = Contacts.Where(t => t.Contact.request == RequestType.None && !t.Contact.IsBusy && t.IsRegistered)
										  .OrderByDescending(t => t.Contact.activityTime);
			var notRegistredGroup= Contacts.Where(t => t.Contact.request == RequestType.Outgoing || t.Contact.IsBusy || !t.IsRegistered)
										.OrderByDescending(t => t.Contact.activityTime);

			GroupedList.Add(new ContactsGroup(Strings.Incoming, incomingRequests));
			GroupedList.Add(new ContactsGroup(Strings.Contacts, activeGroup));
			GroupedList.Add(new ContactsGroup(Strings.Outgoing, notRegistredGroup));
			// The property name is passed as a string because the GroupedList setter does not
			// notify.
			RaisePropertyChanged("GroupedList");
		}


		ObservableCollection<IContactWrapper> _contacts = new ObservableCollection<IContactWrapper>();
		/// <summary>
		/// The setter notifies, so replacing the collection rather than editing it is how re-sorted
		/// lists reach the view.
		/// </summary>
		public ObservableCollection<IContactWrapper> Contacts
		{
			get { return _contacts; }
			set
			{
				_contacts = value;
				RaisePropertyChanged(() => Contacts);
			}
		}

		IContactWrapper _selectedItem;
		public IContactWrapper SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				_selectedItem = value;
				RaisePropertyChanged(() => SelectedItem);
			}
		}

		bool _isEdited;
		public bool IsEdited
		{
			get { return _isEdited; }
			set {
				_isEdited = value;
				RaisePropertyChanged(() => IsEdited);
			}
		}

		// Удаление контакта
		public async void DoDeleteCommand(Contact contact)
		{
			// The server event is queued first, then the wrapper leaves the list, then the local
			// record is deleted.
			var removetEventData = new RemoveUserFromFriendsPostEventData() { title = contact.Name, phone_number = contact.phone };
			var removetEvent = RemoveContactPostEvent.CreateRemoveContactPostEvent(removetEventData);
			await _syncService.AddEvent(new PostData { @event = removetEvent, token = GaltetecSingletone.Token });

			// Wrappers are matched by reference to the same Contact instance, so an equal contact
			// held in another object is not removed. SingleOrDefault throws if two wrappers share
			// the instance.
			var wrapper = Contacts.SingleOrDefault(t => t.Contact == contact);
			if (wrapper != null)
				Contacts.Remove(wrapper);
			UpdateGroupedList();

			await _syncService.DeleteContact(contact);
		}

		// Подтвердить запрос на добавление в друзья
		public async void DoApproveCommand(Contact contact)
		{
			// Approving sets the request to None, which moves the contact into the accepted
			// section on the next rebuild.
			var addEventData = new ApproveIncomingUserEventData() { title = contact.Name, userId = contact.id, phone= contact.phone };
			var addEvent = ApproveContactPostEvent.CreateApproveContactPostEvent(addEventData);
			await _syncService.AddEvent(new PostData { @event = addEvent, token = GaltetecSingletone.Token});

			var wrapper = Contacts.SingleOrDefault(t => t.Contact == contact);
			if (wrapper != null)
				(wrapper.Contact as Contact).request = RequestType.None;

			// Raising Contacts notifies bindings without replacing the collection.
			RaisePropertyChanged(() => Contacts);
			await _syncService.UpdateOrInsertContact(contact);
		}

		// Опубликовать команду открытия контакта
		public void DoOpenCommand(IContact contact)
		{
			OpenContact(contact);
		}

		// Опубликовать команду редактирования контакта
		public void DoEditCommand(IContact contact)
		{
			// Editing leaves edit mode before navigating. For accepted contacts this opens the
			// profile, whereas opening shows their tasks.
			IsEdited = false;

			if (contact.ContactType == ContactType.Group)
				ShowViewModel<SelectUsersViewModel>(new { groupId = contact.id });
			else
			{
				// Contacts are opened by id. A request value
				// other than the three shown opens nothing.
				if (contact.request == RequestType.None)
					ShowViewModel<ContactProfileViewModel>(new { userId = contact.id });
				else if (contact.request == RequestType.Incoming)
					ShowViewModel<ContactProfileIncomingViewModel>(new { userId = contact.id });
				else if (contact.request == RequestType.Outgoing)
					ShowViewModel<ContactProfileOutgoingViewModel>(new { userId = contact.id });
			}
		}

		bool _isVisible;
		public bool IsVisible
		{
			get { return _isVisible; }
			set {
				_isVisible = value;
				RaisePropertyChanged(() => IsVisible);
			}
		}

		MvxCommand _openTasksCommand;
		public ICommand OpenTasksCommand
		{
			get
			{
				// The command is created on first access and reused afterwards.
				_openTasksCommand = _openTasksCommand ?? new MvxCommand(DoOpenTasksCommand);
				return _openTasksCommand;
			}
		}

		private void DoOpenTasksCommand()
		{
			// SelectedItem must be set before this command runs.
			OpenContact(SelectedItem.Contact);
		}

		void OpenContact(IContact contact)
		{
			// Groups and accepted contacts open the task list, and groups pass isGroup so that the
			// id is read as a group id. Pending requests open the same profile views as editing
			// does.
			IsEdited = false;

			if (contact.ContactType == ContactType.Group)
				ShowViewModel<ContactTasksViewModel>(new { userId = contact.id, isGroup = true });
			else
			{
				if (contact.request == RequestType.None)
					ShowViewModel<ContactTasksViewModel>(new { userId = contact.id });
				else if (contact.request == RequestType.Incoming)
					ShowViewModel<ContactProfileIncomingViewModel>(new { userId = contact.id });
				else if (contact.request == RequestType.Outgoing)
					ShowViewModel<ContactProfileOutgoingViewModel>(new { userId = contact.id });
			}
		}

		#region dispose pattern

		public void Dispose()
		{
			// Each token disposal ends one subscription, after which that handler stops receiving
			// messages.
			_collectionChangeSubscriptionToken.Dispose();
			_notificationsChangeSubscriptionToken.Dispose();
			_synchronizedSubscriptionToken.Dispose();
			_contactDeletedMvxSubscriptionToken.Dispose();
		}

		#endregion

		public async void DoDeleteGroupCommand(Group group)
		{
			// Доступность удаления
			var taskCount = await _syncService.GetUserTasksCount(group.id);

			// A group that still has any tasks is not deleted; an alert names the group instead.
			if (taskCount > 0)
				Mvx.Resolve<IAlertDialogService>().ShowAlert(Strings.AppName, string.Format(Strings.UnableToDeleteGroup, group.title));
			else
			{
				// This follows the same order as contact deletion, but the wrapper is matched by
				// id rather than by reference.
				var removeEventData = new GroupEventData() { title = group.title, id = group.id };
				var removeEvent = PostGroupEvent.CreateDeleteGroupPostEvent(removeEventData);
				await _syncService.AddEvent(new PostData { @event = removeEvent, token = GaltetecSingletone.Token });

				var wrapper = Contacts.SingleOrDefault(t => t.Contact.id == group.id);
				if (wrapper != null)
					Contacts.Remove(wrapper);
				UpdateGroupedList();

				await _syncService.DeleteGroup(group);
			}

		}

		public void DoEditGroupCommand(Group group)
		{
			// Navigation happens before edit mode is cleared, the reverse of DoEditCommand.
			ShowViewModel<SelectUsersViewModel>(new { groupId = group.id });
			IsEdited = false;

		}

	}
}
