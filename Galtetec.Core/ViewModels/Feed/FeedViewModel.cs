/*
 * Loads the activity feed in pages of PageSize from the feed service and wraps each event in an
 * EventViewModel, with the author named from the contacts list. Events is the flat list of these
 * items, and GroupedList is rebuilt from it as one FeedGroup per day. FindSections then gives the
 * first item of each day its section text. LoadEvents replaces the list and turns failures into an
 * error string, while LoadAndAddEvents appends the next page and lets exceptions reach its caller.
 * IsBusy frames both loads, and HasRemain tells the view whether another page exists.
 */
namespace Galtetec.Core.ViewModels.Feed
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using MvvmCross.Core.ViewModels;
    using MvvmCross.Plugins.Messenger;
    using Galtetec.Core.Models;
    using Galtetec.Core.Services;
    using Galtetec.Core.ViewModels.Tasks;
    using MvvmCross.Platform;
    using Galtetec.Core.Properties;
    using System.Linq;
    using System.Globalization;
    #endregion

    public class FeedViewModel : MvxViewModel
    {
        #region Fields
        private readonly IGaltetecService _galtetecService;
        private const int PageSize = 40;
        private ObservableCollection<EventViewModel> _events;

        private List<FeedGroup> _groupedList = new List<FeedGroup>();

        private EventViewModel _selectedItem;

        private bool _hasRemain;

        private bool _isBusy;

        private MvxCommand _openCommand;

        private MvxCommand _selectItemCommand;

        private ISyncService _syncService;

        /// <summary>
        /// Filled by both load methods before any EventViewModel is built, because GetUserName
        /// reads it for every event.
        /// </summary>
        private List<Contact> _users;

        private MvxSubscriptionToken _synchronizedSubscriptionToken;
        #endregion

        public FeedViewModel(IGaltetecService galtetecService, ISyncService syncService)
        {
            _galtetecService = galtetecService;
            _syncService = syncService;
            Events = new ObservableCollection<EventViewModel>();
            var messenger = Mvx.Resolve<IMvxMessenger>();
        }

        public List<FeedGroup> GroupedList
        {
            get { return _groupedList; }
            set { _groupedList = value;
            RaisePropertyChanged(() => GroupedList);
            }
        }

        /// <summary>
        /// The current profile's id maps to the localized "Me"; an id with no matching contact
        /// gives an empty string. If two contacts share the id, SingleOrDefault throws, and
        /// LoadEvents turns that into the connection error.
        /// </summary>
        private string GetUserName(string scheduler)
        {
            if (scheduler == GaltetecSingletone.Profile.id)
            {
                return Strings.Me;
            }

            var user = _users.SingleOrDefault(u => u.id.Equals(scheduler));
            if (user == null)
            {
                return "";
            }

            return user.Name; 
        }

        /// <summary>
        /// Returns an empty string on success or Strings.ConnectionError on any exception from the
        /// fetch or the mapping; IsBusy is cleared in either case.
        /// </summary>
        public async Task<string> LoadEvents()
        {
            try{
                IsBusy = true;
                // Passing -1 as the last argument requests the newest page, not the page after a
                // given event.
                var res = await _galtetecService.GetFeed(GaltetecSingletone.Token, PageSize, -1);
                _users = await _syncService.GetContacts();

                Events = new ObservableCollection<EventViewModel>(res.Events.Select((e)=> new EventViewModel(e, GetUserName(e.eventAuthor), _syncService)));
                // Items are grouped by the date formatted as a string in the current culture;
                // GroupBy keeps groups in the order their first item appears. For example, three
                // events from Monday then two from Sunday give two FeedGroups, with three items
                // and two items.
                GroupedList = Events.GroupBy(e => e.CreateDate.Date.ToString("d", CultureInfo.CurrentCulture)).Select(g => new FeedGroup(g.Key.ToString(), g.ToList())).ToList();
                FindSections();
                HasRemain = res.Remain > 0;
                return "";
            } catch (Exception) {
                return Strings.ConnectionError;
            } finally {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Appends the page after the last loaded event, or loads the first page when the list is
        /// empty. It rebuilds the grouping over all items and returns whether more remain. It has
        /// no catch, so a failed fetch reaches the caller after IsBusy is cleared.
        /// </summary>
        public async Task<bool> LoadAndAddEvents()
        {
            try
            {
                IsBusy = true;

                _users = await _syncService.GetContacts();
                Models.Feed res;
                int last = -1;
                if(Events.Count > 0) {
                    // The id of the last item acts as the paging cursor; each appended item raises
                    // its own collection change on the existing collection.
                    last = Events[Events.Count-1].EventId;
                    res = await _galtetecService.GetFeed(GaltetecSingletone.Token, PageSize, last);
                    foreach (var e in res.Events)
                    {
                        Events.Add(new EventViewModel(e, GetUserName(e.eventAuthor), _syncService));
                    }
                } else {
                    res = await _galtetecService.GetFeed(GaltetecSingletone.Token, PageSize, -1);
                    Events = new ObservableCollection<EventViewModel>(res.Events.Select((e) => new EventViewModel(e, GetUserName(e.eventAuthor), _syncService)));
                }
                GroupedList = Events.GroupBy(e => e.CreateDate.Date.ToString("d", CultureInfo.CurrentCulture)).Select(g => new FeedGroup(g.Key.ToString(), g.ToList())).ToList();
                FindSections();
                HasRemain = res.Remain > 0;
            }
            finally
            {
                IsBusy = false;
            }
            return HasRemain;
        }

        /// <summary>
        /// Gives SectionText to the first item of each calendar day, in list order. For example,
        /// events at 10:00 and 09:00 today and one yesterday mark the first and third. Values set
        /// earlier are never cleared, so an appended event on a day already shown gets none.
        /// </summary>
        public void FindSections() 
        {
            foreach (var ev in Events.GroupBy(ev => ev.CreateDate.Date).Select(g => g.First()).ToList())
            {
                ev.SectionText = ev.CreateDate.ToString("d");
            }
        }

        #region ViewModel property

        public ObservableCollection<EventViewModel> Events
        {
            get { return _events; }
            set
            {
                _events = value;
                RaisePropertyChanged(() => Events);
            }
        }

        public EventViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        public bool HasRemain
        {
            get { return _hasRemain; }
            set
            {
                _hasRemain = value;
                RaisePropertyChanged(() => HasRemain);
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        #endregion
        #region Commands

        public ICommand OpenCommand
        {
            get
            {
                _openCommand = _openCommand ?? new MvxCommand(DoOpenCommand);
                return _openCommand;
            }
        }

        private void DoOpenCommand()
        {
        }
        #endregion
    }
}
