/*
 * Shows one contact's profile, loaded through the sync service by the id passed to Init. The
 * contact is reloaded on Start and again whenever a ProfileChangedMessage arrives. Init must run
 * before Start, because the reload reads the stored id. Approve, delete and rename each post an
 * event with the session token and then update the local contact store. Approve and delete also
 * close the view, and failures in delete are sent as a diagnostic report.
 */
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;
using Newtonsoft.Json;
using Galtetec.Core.Models;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels.Base;

namespace Galtetec.Core.ViewModels
{
	public class ContactProfileViewModel : BaseViewModel
	{
	    /// <summary>
	    /// Set by Init and read on every reload.
	    /// </summary>
	    private string _userId;

	    private readonly ISyncService _syncService;
        private string _phone;
        private string _email;
        private string _avatarUrl;
        private string _address;
        private string _description;


        private MvxCommand _approveCommand;
        private MvxCommand _deleteCommand;
        private MvxCommand _renameCommand;
	    /// <summary>
	    /// The subscription token is kept in a field, because an MvvmCross messenger subscription
	    /// lasts only while its token is referenced.
	    /// </summary>
	    private MvxSubscriptionToken _subscriptionToken;
	    /// <summary>
	    /// Starts as an empty contact, so bindings that read before the first load completes still
	    /// have an object.
	    /// </summary>
	    private Contact _contact = new Contact();

	    public void Init(string userId = null)
	    {
	        _userId = userId;
	    }

	    public override async void Start()
	    {
	        base.Start();
	        await ReloadData();
	    }

	    private async Task ReloadData()
	    {
	        // If no contact is found for the id, the view closes instead of showing data.
	        _contact = await _syncService.GetUserById(_userId);
	        if (_contact != null)
	        {
	            // The avatar is copied into its own field, because the AvatarUrl setter can
	            // replace it independently of the contact.
	            _avatarUrl = _contact.Avatar;
	            RaisePropertyChanged(()=>UserName);
	            RaisePropertyChanged(()=>Description);
	            RaisePropertyChanged(()=>Phone);
	            RaisePropertyChanged(()=>Email);
	            RaisePropertyChanged(()=>AvatarUrl);
                // Raised by name with no matching property on this class, for bindings that listen
                // for that name.
                RaisePropertyChanged("NeedUpdateConstraints");
	        }
	        else
	        {
	            Close(this);
	        }
	    }

	    public ContactProfileViewModel(ISyncService syncService)
	    {
	        _syncService = syncService;

	        IMvxMessenger messenger = Mvx.Resolve<IMvxMessenger>();

	        // Every profile change triggers a full reload of the contact.
	        _subscriptionToken = messenger.Subscribe<ProfileChangedMessage>(OnProfileChanged);
	    }

	    private async void OnProfileChanged(ProfileChangedMessage message)
	    {
	        await ReloadData();
	    }

	    public string UserName
	    {
	        get { return _contact.Name; }
	        set
	        {
	            _contact.Name = value; RaisePropertyChanged(() => UserName);
	        }
	    }

	    public string Phone
	    {
	        // The stored number is prefixed with "+", so "123" shows as "+123" and a null number
	        // shows as "+".
	        get { return "+"+_contact.phone; }
	        set { _phone = value; RaisePropertyChanged(() => Phone); }
	    }

	    public string Email
	    {
	        get { return _contact.Email; }
	        set { _email = value; RaisePropertyChanged(() => Email); }
	    }

	    public string AvatarUrl
	    {
	        get
	        {
	            // A relative avatar path is appended to the API base URL. Unlike ChildTaskWrapper,
	            // a blank avatar yields null here rather than a placeholder image.
	            if (!string.IsNullOrWhiteSpace(_avatarUrl))
	                return GaltetecService.ApiUrl + _avatarUrl;
	            return null;
	        }

	        set
	        {
	            _avatarUrl = value;
	            RaisePropertyChanged(() => AvatarUrl);
	        }
	    }

	    public string Address
	    {
	        get
	        {
	            // Blank fields are shown as "-". Description does the same.
	            if (string.IsNullOrWhiteSpace(_contact.Address))
	                return "-";
	            return _contact.Address;
	        }
            set { _address = value; RaisePropertyChanged(()=>Address); }
	    }

	    public string Description
	    {
            get {
                if(string.IsNullOrWhiteSpace(_contact.Description))
                    return "-";
                return _contact.Description;
            }
            set { _description = value; RaisePropertyChanged(()=>Description);}
	    }


        public ICommand ApproveCommand
        {
            get
            {
                // The command is created lazily once, and later reads return the same instance.
                _approveCommand = _approveCommand ?? new MvxCommand(DoApproveCommand);
                return _approveCommand;
            }
        }
        private async void DoApproveCommand()
        {
            // The view closes before anything else runs. A null contact is reported through the
            // report service and is not approved.
            Close(this);
            if (_contact == null)
            {
                Mvx.Resolve<IReportService>().SendReport("DoApproveCommand() _contact=null", "");
                return;
            }
            // The approve event carries the current name, id and phone. After posting, the request
            // state is cleared, open contact lists are notified through the messenger, and the
            // contact is saved.
            var ev = ApproveContactPostEvent.CreateApproveContactPostEvent(new ApproveIncomingUserEventData() { title = UserName, userId = _contact.id, phone = _contact.phone });
            await _syncService.AddEvent(new PostData() { @event = ev, token = GaltetecSingletone.Token });
            _contact.request = RequestType.None;

            Mvx.Resolve<IMvxMessenger>()?.Publish(new ContactsCollectionChangedMessage(this, _contact));
            await _syncService.UpdateOrInsertContact(_contact, false);
        }
        
        public ICommand DeleteCommand
        {
            get
            {
                _deleteCommand = _deleteCommand ?? new MvxCommand(DoDeleteCommand);
                return _deleteCommand;
            }
        }

        public async void DoDeleteCommand()
        {
            // A line is appended after each completed step, so a failure report shows how far the
            // delete got.
            var trace = new StringBuilder();
            try
            {
                var eventData = new RemoveUserFromFriendsPostEventData { title = UserName, phone_number = _contact.phone };
                trace.AppendLine("var eventData = new RemoveUserFromFriendsPostEventData { title = UserName, phone_number = _contact.phone };");
                var ev = RemoveContactPostEvent.CreateRemoveContactPostEvent(eventData);
                trace.AppendLine("var ev = RemoveContactPostEvent.CreateRemoveContactPostEvent(eventData);");
                // The removal event is queued before the view closes and before the contact is
                // deleted locally.
                await _syncService.AddEvent(new PostData() { @event = ev, token = GaltetecSingletone.Token });
                trace.AppendLine("await _syncService.AddEvent(new PostData() { @event = ev, token = GaltetecSingletone.Token });");
                Close(this);
                trace.AppendLine("Close(this);");

                await _syncService.DeleteContact(_contact, true);
                trace.AppendLine("await _syncService.DeleteContact(_contact, true);");
            }
            catch (System.Exception exception)
            {
                var reportService = Mvx.Resolve<IReportService>();

                string innerExceptionMessage = "";
                string innerExceptionStackTrace = "";
                if (exception.InnerException != null)
                {
                    innerExceptionMessage = exception.InnerException.Message;
                    innerExceptionStackTrace = exception.InnerException.StackTrace;

                }
                // The step trace travels in the report inside the inner-exception stack trace
                // field.
                innerExceptionStackTrace += trace.ToString();
                string contactRawData = "";
                string profileRawData = "";
                // Serialization errors are swallowed, so the report is still sent, with empty raw
                // data.
                try
                {
                    contactRawData = JsonConvert.SerializeObject(_contact);
                    profileRawData = JsonConvert.SerializeObject(GaltetecSingletone.Profile);
                }
                catch (System.Exception)
                {
                    
                }
                reportService.SendReport("DoDeleteCommand()\r\n" + exception.Message +
                    "\r\nStacktrace:" + exception.StackTrace.ToString() +
                    "\r\nInnerException: " + innerExceptionMessage +
                    "\r\nInnerException Stacktrace: " + innerExceptionStackTrace +
                    "\r\nRawData:"+contactRawData+profileRawData
                    , "");
            }
        }

        public ICommand RenameCommand
        {
            get
            {
                _renameCommand = _renameCommand ?? new MvxCommand(DoRenameCommand);
                return _renameCommand;
            }
        }
        
        public async void DoRenameCommand()
        {
            // The event uses the current UserName, which the UserName setter writes onto the
            // contact. The session token is sent both inside the event data and on the PostData.
            var ev = EditContactNamePostEvent.CreateEditContactNamePostEvent(new EditContactNameEventData { name = UserName, userId = _contact.id, token = GaltetecSingletone.Token });
            await _syncService.AddEvent(new PostData() { @event = ev, token = GaltetecSingletone.Token });
            await _syncService.UpdateOrInsertContact(_contact, false);
        }
    }
}
