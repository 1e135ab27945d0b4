/*
 * Lets the user choose which stored contacts belong to one group, and saves each change to that
 * choice. Init sets the group id and the back-button flag, the constructor subscribes to sync and
 * contact-change messages, and Start runs the first LoadData. LoadData reads the group and all
 * contacts from SQLite and builds two separate sets of SelectableContact wrappers: a flat list and
 * a list of sections keyed by letter. A contact is marked selected when its id is among the
 * group's contacts. Toggling a wrapper's Selected calls Save(false), which writes the group's
 * members, queues a modify-group event with the sync service and stores the group. Dispose
 * releases both messenger subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using SQLite.Net.Async;
using SQLiteNetExtensionsAsync.Extensions;
using Galtetec.Core.Helpers;
using Galtetec.Core.Models;
using Galtetec.Core.Services;

namespace Galtetec.Core.ViewModels.Contacts
{
    /// <summary>
    /// A list of selectable contacts that carries a section key.
    /// </summary>
    public class SelectableUsersGroup : List<SelectableContact>
    {
        public string Key { get; set; }

        public SelectableUsersGroup(string key, IEnumerable<SelectableContact> items) : base(items)
        {
            Key = key;
        }
    }

    /// <summary>
    /// Wraps one stored contact with a selection flag, and saves the parent's group every time that
    /// flag changes.
    /// </summary>
    public class SelectableContact : MvxViewModel
    {
        private Contact _contact;

        private bool _selected;

        private SelectUsersViewModel _parent;

        public string Id
        {
            get { return _contact.id; }
            set { _contact.id = value; }
        }

        public string Name
        {
            get { return _contact.Name; }
            set { _contact.Name = value; }
        }

        public string AvatarUrl
        {
            get
            {
                return _contact.AvatarUrl;
            }
        }

        public Contact Contact
        {
            get
            {
                return _contact;
            }
            set
            {
                _contact = value;
            }
        }

        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;
                RaisePropertyChanged(() => Selected);
                // Saves on every toggle; Save is not awaited here, so the setter returns before
                // the group is written.
                Save();
            }
        }

        /// <summary>
        /// Calls the parent's Save with close set to false, so the selection screen stays open.
        /// </summary>
        async private void Save()
        {
            await _parent.Save(false);
        }

        public bool IsBusy
        {
            get { return _contact.IsBusy; }
        }

        public string ImageResource
        {
            get
            {
                return "res:preloader_new";
            }
        }

        public string ImagePath
        {
            get
            {
                return "res:Images/preloader_new";
            }
        }

        /// <summary>
        /// The constructor sets the field directly, not Selected, so building the lists during
        /// LoadData does not start a save for each contact.
        /// </summary>
        public SelectableContact(Contact contact, bool selected, SelectUsersViewModel parent)
        {
            _contact = contact;
            _selected = selected;
            _parent = parent;
        }
    }

    public class SelectUsersViewModel : MvxViewModel, IDisposable
    {
        private string _groupId;

        private Contact _selectedItem;
        private Group _group;

        private MvxSubscriptionToken _synchronizedSubscriptionToken;
        private MvxSubscriptionToken _collectionChangeSubscriptionToken;
        private bool _shouldSelectOnBackButton = false;

        /// <summary>
        /// Must be called before Start, because LoadData looks up the group by this id.
        /// </summary>
        public void Init(string groupId, bool shouldSelectOnBackButton)
        {
            _groupId = groupId;
            _shouldSelectOnBackButton = shouldSelectOnBackButton;
        }

        private List<SelectableContact> _contacts = new List<SelectableContact>();
        private List<SelectableUsersGroup> _groupedList = new List<SelectableUsersGroup>();

        public SelectUsersViewModel()
        {
            var messenger = Mvx.Resolve<IMvxMessenger>();

            // The subscription tokens are kept in fields so that Dispose can end both
            // subscriptions.
            _synchronizedSubscriptionToken = messenger.Subscribe<SynchronizedMessage>(Syncronized);
            _collectionChangeSubscriptionToken = messenger.Subscribe<ContactsCollectionChangedMessage>(CollectionChanged);

        }

        /// <summary>
        /// Keeps the flat Contacts list up to date when a contact is added or changed elsewhere;
        /// messages about groups are ignored.
        /// </summary>
        private void CollectionChanged(ContactsCollectionChangedMessage message)
        {
            if (message.Contact.ContactType == ContactType.Group)
            {
                return;
            }

            // A contact counts as the same one when either its id or its phone matches.
            var sameUser = Contacts.FirstOrDefault(t => t.Id == message.Contact.id || t.Contact.phone == message.Contact.phone);

            if (sameUser != null)
            {
                // Only the wrapped Contact is replaced, so the existing wrapper keeps its Selected
                // state.
                Contacts[Contacts.IndexOf(sameUser)].Contact = (Contact)message.Contact;
            }
            else
            {
                // New contacts are added unselected. GroupedList is not changed here.
                Contacts.Add(new SelectableContact((Contact)message.Contact, false, this));
            }

            // The list was changed in place, not replaced, so its setter never ran and the
            // notification has to be raised by hand.
            RaisePropertyChanged(() => Contacts);
        }

        /// <summary>
        /// Runs LoadData again after a sync. Because _group is cached, this rebuilds the contact
        /// lists but keeps the group already held in memory.
        /// </summary>
        private async void Syncronized(SynchronizedMessage message)
        {
            await LoadData();
        }

        public override async void Start()
        {
            base.Start();

            await LoadData();
        }

        public async Task LoadData()
        {
            var databaseService = Mvx.Resolve<IDatabaseService>();
            var syncService = Mvx.Resolve<ISyncService>();
            SQLiteAsyncConnection connection = await databaseService.GetConnection();

            // The group is fetched with its child rows, which include its contacts, and only when
            // it is not already cached.
            _group = _group ?? await connection.FindWithChildrenAsync<Group>(_groupId);

            // An unknown group id closes the view and builds no lists.
            if (Group == null)
            {
                Close();
                return;
            }

            RaisePropertyChanged(() => Title);

            var contacts = await connection.Table<Contact>().OrderBy<string>(c => c.Name).ToListAsync();

            // Sections are sorted by the first letter, e.g. "Anna" and "Alex" share section "A"; a
            // contact with no name goes to section "".
            GroupedList = contacts.GroupBy<Contact, string>(c => string.IsNullOrEmpty(c.Name) ? "" : c.Name[0].ToString()).Select(g =>
            {
                return new SelectableUsersGroup(g.Key.ToString(), g.Select(c =>
                {
                    // The sections and the flat list each create their own wrapper for every
                    // contact, so selecting a contact in one does not change the other; this is
                    // why Save reads from a different list depending on the platform.
                    return new SelectableContact (c, Group.contacts.Any(u => u.id == c.id), this);
                }).ToList());
            }).OrderBy(g => g.Key).ToList();

            Contacts = contacts.Select(c =>
            {
                return new SelectableContact(c, Group.contacts.Any(u => u.id == c.id), this);
            }).ToList();
        }

        public List<SelectableContact> Contacts
        {
            get { return _contacts; }
            set
            {
                _contacts = value;
                RaisePropertyChanged(() => Contacts);
            }
        }

        public string Title
        {
            get
            {
                // Null while the group is not loaded yet.
                return Group?.title;
            }
            set
            {
                if (Group != null)
                {
                    Group.title = value;
                }

                RaisePropertyChanged(() => Title);
            }
        }

        public List<SelectableUsersGroup> GroupedList
        {
            get { return _groupedList; }
            set
            {
                _groupedList = value;
                RaisePropertyChanged(() => GroupedList);
            }
        }

        public Group Group
        {
            get
            {
                return _group;
            }
        }

        /// <summary>
        /// With close true, the view closes before the save work runs and the save still completes.
        /// With no group id nothing is saved and the view is closed either way, so even Save(false)
        /// from a toggle closes it in that case.
        /// </summary>
        public async Task Save(bool close = true)
        {
            if (close)
                Close();

            if (_groupId == null)
            {
                if (!close)
                    Close();
                return;
            }

            var platform = Mvx.Resolve<IDeviceInfoService>();

            List<string> ids = new List<string>();

            // iOS takes selections from the sectioned list; every other platform takes them from
            // the flat list.
            if (platform.GetPlatform() == "ios")
            {
                ids = GroupedList.SelectMany(g => g.Where(c => c.Selected).Select(c => c.Id)).ToList();

                Group.contacts = GroupedList.SelectMany(g => g.Where(c => c.Selected).Select(c => c.Contact)).ToList();
            }
            else
            {
                ids = Contacts.Where(c => c.Selected).Select(c => c.Id).ToList();

                Group.contacts = Contacts.Where(c => c.Selected).Select(c => c.Contact).ToList();
            }

            // The event carries the group's title and id, together with the full list of selected
            // ids, not only the change just made.
            PostGroupEvent groupEvent = PostGroupEvent.CreateModifyGroupPostEvent(new GroupEventData()
            {
                title = Group.title,
                id = Group.id,
                users = ids
            });

            var syncService = Mvx.Resolve<ISyncService>();

            await syncService.AddEvent(new PostData() { @event = groupEvent, token = GaltetecSingletone.Token });

            // The current UTC time, converted to a Unix timestamp and stored as a string, marks
            // the group's latest activity.
            Group.activityTime = GaltetecUtils.ConvertToUnixTimestamp(DateTime.UtcNow).ToString();

            await syncService.UpdateOrInsertGroup(Group, false);
        }

        /// <summary>
        /// When Init asked for it, the group is published in an ExecutorChangedMessage before
        /// closing.
        /// </summary>
        public void Close()
        {
            if (_shouldSelectOnBackButton)
            {
                Mvx.Resolve<IMvxMessenger>().Publish(new ExecutorChangedMessage(this, _group, false));
            }

            base.Close(this);
        }

        /// <summary>
        /// Each token is disposed only when it is set; after this, no further sync or
        /// contact-change messages reach this instance.
        /// </summary>
        public void Dispose()
        {
            if (_synchronizedSubscriptionToken != null)
                _synchronizedSubscriptionToken.Dispose();

            if (_collectionChangeSubscriptionToken != null)
                _collectionChangeSubscriptionToken.Dispose();

        }
    }
}
