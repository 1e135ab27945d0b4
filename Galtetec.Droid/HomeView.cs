/*
 * Hosts the app's main screen: a navigation drawer over a content frame whose fragment is chosen
 * by HomeViewModel's selected menu item. Lifecycle callbacks keep shared state in step: they
 * register a connectivity receiver that triggers push registration and sync, report the last
 * activity, and set GaltetecService.IsVisible while the screen is in the foreground. Notification
 * extras become ViewModel.StartIntent in OnNewIntent, and OnCreate or OnResume consumes it through
 * Navigate exactly once. The action bar menu is rebuilt per content view model, with custom action
 * views for adding tasks and contacts and saving the profile, and contacts can be picked from the
 * address book and checked by ValidatePhone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android;
using Android.Accounts;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.Gms.Maps;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Text;
using Android.Text.Format;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Com.Androidquery;
using Com.Androidquery.Callback;
using Com.Androidquery.Util;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Plugins.Visibility;
using Newtonsoft.Json;
using Galtetec.Core;
using Galtetec.Core.Models;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels;
using Galtetec.Core.ViewModels.Contacts;
using Galtetec.Droid.Helpers;
using Galtetec.Droid.Push;
using Galtetec.Droid.Services;
using Galtetec.Droid.Views;
using Galtetec.Droid.Views.Fragments;
using Math = System.Math;
using Result = Android.App.Result;
using Timer = System.Timers.Timer;

namespace Galtetec.Droid
{
    [Activity(Label = "Galtetec", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop, Icon = "@drawable/icon", Name = "com.galtetec.HomeView")]
    public class HomeView : FixedMvxCachingFragmentActivity<HomeViewModel>, INavigationDrawerView, Android.Support.V4.App.FragmentManager.IOnBackStackChangedListener
    {
        /// <summary>
        /// Reads base.ViewModel once and caches it in m_ViewModel, so later reads return the same
        /// instance.
        /// </summary>
        public HomeViewModel ViewModel => m_ViewModel ?? (m_ViewModel = base.ViewModel);
        public static String AUTHORITY = "com.galtetec.GaltetecProvider";
        public static string ACCOUNT_TYPE = "galtetec.com";

        public static string ACCOUNT = "dummyaccount";

        Account mAccount;
        public static Account _account;

        DrawerLayout _drawer;
        MyActionBarDrawerToggle _drawerToggle;
	    string _drawerTitle;
	    string _title;
	    MvxListView _drawerList;
	    
        private HomeViewModel m_ViewModel;
        private NetworkStatusBroadcastReceiver _networkStatusBroadcastReceiver;
        private NotificatonActionBroadcastReceiver _notificatonActionBroadcastReceiver;
        private AlarmReceiver _alarmReceiver;
        private HomeViewModel.Section _section;
        DroidSharedPreferenceManager _sharedPref;

        private IMvxViewModel _currentViewModel;
        private TasksView _mainView;
        private ContactsView _contactsView;
        private FeedView _feedView;
        private ProfileView _profileView;
        private Intent _activityIntent;

        /// <summary>
        /// With LaunchMode SingleTop, an intent sent while this activity is on top arrives here
        /// instead of creating a new instance. The extras are only stored in ViewModel.StartIntent,
        /// and the navigation itself happens in the OnResume that follows.
        /// </summary>
        protected override async void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            Log.Debug("TASKDBG", "OnNewIntent()");

            // An activity reopened from the recent tasks list gets its old intent back, so any
            // pending StartIntent is dropped to avoid replaying a stale notification.
            if (intent.Flags.HasFlag(ActivityFlags.LaunchedFromHistory))
            {
                Log.Debug("TASKDBG", "OnNewIntent: LaunchedFromHistory = true");
                ViewModel.StartIntent = null;
                return;
            }

            // Only intents with a non-empty eventType replace StartIntent; any other intent leaves
            // an earlier pending value in place.
            var eventType = intent.GetStringExtra("eventType");
            if (!String.IsNullOrEmpty(eventType))
            {
                var id = intent.GetStringExtra("id");
                var self = intent.GetStringExtra("self");
                var addinfo = intent.GetStringExtra("addinfo");
                ViewModel.StartIntent = new StartIntent { EventType = eventType, Id = id, Addinfo = addinfo, Self = self };
            }
        }

        /// <summary>
        /// The receiver is created and registered only once per instance (guarded by the null
        /// check) and is unregistered in OnDestroy, not in OnStop.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            if (_networkStatusBroadcastReceiver == null)
            {
                _networkStatusBroadcastReceiver = new NetworkStatusBroadcastReceiver();
                _networkStatusBroadcastReceiver.ConnectionStatusChanged += NetworkStatusBroadcastReceiverOnConnectionStatusChanged;
                var connectionsFilter = new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE");
                RegisterReceiver(_networkStatusBroadcastReceiver, connectionsFilter);
            }

            // Reports the last activity together with the device's time zone ID (for example
            // "Europe/Berlin") and clears posted notifications, because the user is now in the
            // app. Any failure is sent as a crash report with the app's version name instead of
            // stopping startup.
            try
            {
                var service = Mvx.Resolve<IGaltetecService>();
                var timeZone = Java.Util.TimeZone.Default.ID;
                service.SetLastActivity(GaltetecSingletone.Token, timeZone);
                PushHandlerService.RemoveAllNotifications(this);
            }
            catch (Exception ex)
            {
                Helpers.Reporting.SendCrashReport($"{ex.Message}\nStackTrace:{ex.StackTrace}", ApplicationContext.PackageManager.GetPackageInfo(ApplicationContext.PackageName, 0).VersionName);
            }
        }

        /// <summary>
        /// Stores the current section as its integer value; OnCreate reads it back under the same
        /// "_section" key after a rotation or process restore.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutInt("_section", (Int32)ViewModel.CurrentSection);
            base.OnSaveInstanceState(outState);
        }
        
        /// <summary>
        /// The flag set here is cleared again in OnPause, so it reports whether this screen is in
        /// the foreground.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();

            Log.Debug("TASKDBG", $"OnResume: {Intent.Extras}");
            GaltetecService.IsVisible = true;
            // The pending navigation is consumed in a finally block, so even if Navigate throws,
            // the same notification is not navigated to again on the next resume.
            if (ViewModel.StartIntent == null)
                return;
            try
            {
                await Navigate(ViewModel.StartIntent);
            }
            finally
            {
                ViewModel.StartIntent = null;
            }
        }

        /// <summary>
        /// Acts only when the event is not the user's own, i.e. Self is the string "false". For the
        /// four contact-related event types it syncs first when GaltetecSingletone.NeedSync is set
        /// and then selects the menu item at index 2. All other types are passed to
        /// ViewModel.NavigateTo with their id and addinfo.
        /// </summary>
        private async Task Navigate(StartIntent intent)
        {
            if (intent == null)
                return;
            Log.Debug("TASKDBG", $"Navigate():  intent = {intent}");

            var type = intent.EventType;

            if (!string.IsNullOrEmpty(type))
            {
                var id = intent.Id;
                var self = intent.Self;
                var addinfo = intent.Addinfo;
                if (self.Equals("false"))
                {
                    if (type == "addContactEvent"
                        || type == "approveIncomingUserEvent"
                        || type == "removeUserFromFriendsEvent"
                        || type == "directAddContactEvent"
                    )
                    {
                        // The sync is awaited so the selected list is built from synced data.
                        if (GaltetecSingletone.NeedSync)
                        {
                            var syncService = Mvx.Resolve<ISyncService>();
                            if (syncService != null)
                            {
                                await syncService.Sync(false, true);
                            }
                        }
                        ViewModel.SelectMenuItemCommand.Execute(ViewModel.MenuItems[2]);
                    }
                    else
                    {
                        await ViewModel.NavigateTo(type, id, addinfo);
                        // NeedSync is checked after navigating; if it is still set, a long toast
                        // with the TRY_STATION_SETTINGS text is shown.
                        if (GaltetecSingletone.NeedSync)
                            Toast.MakeText(this, GetString(Resource.String.TRY_STATION_SETTINGS),
                                ToastLength.Long).Show();
                    }
                }
            }
        }
        protected override void OnPause()
        {
            base.OnPause();
            GaltetecService.IsVisible = false;
        }

        /// <summary>
        /// Runs on each connectivity broadcast but acts only when an active network is connected.
        /// Push registration is retried only while it has not succeeded, and a sync is started
        /// without being awaited.
        /// </summary>
        private void NetworkStatusBroadcastReceiverOnConnectionStatusChanged(object sender, EventArgs eventArgs)
        {
            var connManager = (ConnectivityManager)GetSystemService(ConnectivityService);
            var netInfo = connManager.ActiveNetworkInfo;
            if (netInfo != null && netInfo.IsConnected)
            {
                if (!GaltetecSingletone.IsPushRegistered)
                {
                    var pushService = Mvx.Resolve<IPushService>();
                    pushService?.RegisterPush();
                }

                var syncService = Mvx.Resolve<ISyncService>();
                syncService.Sync(false, false);
            }
        }

        /// <summary>
        /// Builds the drawer and action bar, selects the initial section and then handles a pending
        /// StartIntent. Because this is async void, the framework continues with OnStart and
        /// OnResume at the first await.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            SetContentView(Resource.Layout.Main);

            // Looks up the platform's own action bar title view by name to change its font; where
            // the platform has no such view, the title keeps its default font.
            var titleId = Resources.GetIdentifier("action_bar_title", "id", "android");
            var actionBarTitle = FindViewById<TextView>(titleId);
            var tf = Typeface.CreateFromAsset(ApplicationContext.Assets, "fonts/RobotoCondensed-Regular.ttf");
            actionBarTitle?.SetTypeface(tf, TypefaceStyle.Bold);

            // Both titles start as the activity title; the drawer events below switch
            // ActionBar.Title between them.
            _title = _drawerTitle = Title;
            _drawer = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            _sharedPref = new DroidSharedPreferenceManager(ApplicationContext);

            _drawerList = FindViewById<MvxListView>(Resource.Id.left_drawer);
            _drawer.SetDrawerShadow(Resource.Drawable.drawer_shadow_reversed, GravityCompat.Start);
            ActionBar.SetIcon(Resource.Drawable.ic_action_settings_white);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            ActionBar.SetHomeButtonEnabled(true);
            FindViewById<ImageView>(Android.Resource.Id.Home)?.SetPadding(5, 0, 5, 0);
            
            // Closing or opening the drawer calls InvalidateOptionsMenu, which runs
            // OnPrepareOptionsMenu again so the menu items are hidden while the drawer is open.
            // Opening the drawer also hides the keyboard.
            _drawerToggle = new MyActionBarDrawerToggle(this, _drawer, 
                                                        Resource.Drawable.ic_drawer_dark, 
                                                        Resource.String.action_drawer_open, 
                                                        Resource.String.action_drawer_close);
            _drawerToggle.DrawerClosed += (o, args) =>
            {
                ActionBar.Title = _title;
                InvalidateOptionsMenu();
            };
            
            _drawerToggle.DrawerOpened += (o, args) =>
            {
                HideSoftKeyboard();
                ActionBar.Title = _drawerTitle;
                InvalidateOptionsMenu();
            };
            _drawer.AddDrawerListener(_drawerToggle);
            
            // Gives the view model this activity as its INavigationDrawerView so it can call back
            // into it, for example CloseDrawers.
            ViewModel.NavigationDrawerView = this;

            // Registers this activity's OnBackStackChanged, which finishes the activity when the
            // back stack becomes empty.
            SupportFragmentManager.AddOnBackStackChangedListener(this);

            // The pending intent is taken and cleared before the first await. The OnResume that
            // runs while OnCreate is suspended then finds StartIntent null, so the notification is
            // handled only once, here, after the initial section is shown.
            var startIntent = ViewModel.StartIntent;
            ViewModel.StartIntent = null;

	        // The section saved in OnSaveInstanceState picks the menu item of that section (the
	        // menu's order is not the enum's). It falls back to 1 (Main) if the key has no value.
	        if (savedInstanceState !=null && savedInstanceState.ContainsKey("_section"))
	        {
                // восстановление состояния при повороте экрана
		        var sectionIndex = savedInstanceState.GetInt("_section", 1);
		        // List.Find returns null when no menu item has the saved section value, and that
		        // null is what gets passed to the command.
		        await ViewModel.ExecuteSelectMenuItemCommand(ViewModel.MenuItems.Find(m => (int)m.Section == sectionIndex));
            }
            else
            {
                // Without saved state, the menu item at index 1 is selected.
                await ViewModel.ExecuteSelectMenuItemCommand(ViewModel.MenuItems[1]);
            }

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // When the activity was reopened from recent tasks, the intent it started with is
            // stale and is not navigated to.
            if (!Intent.Flags.HasFlag(ActivityFlags.LaunchedFromHistory))
            {
                if (startIntent != null)
                    await Navigate(startIntent);
            }
        }

        /// <summary>
        /// Mirrors NotificationsCounter in the action bar icon. Zero restores the plain settings
        /// icon; any other count is drawn as text on the notifications_counter drawable at 128 by
        /// 128 pixels, e.g. 3 gives a badge reading "3".
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NotificationsCounter")
            {
                if (ViewModel.NotificationsCounter == 0)
                    ActionBar.SetIcon(Resource.Drawable.ic_action_settings_white);
                else
                {
                    var actionBarIcon = Resources.GetDrawable(Resource.Drawable.notifications_counter);
                    ActionBar.SetIcon(DrawHelpers.CreateIcon(actionBarIcon, ViewModel.NotificationsCounter.ToString(), 128, 128));
                }
            }
        }

        /// <summary>
        /// Public entry point that lets other code open a task by id through the view model.
        /// </summary>
        public async void NavigateTo(string id)
        {
            await ViewModel.NavigateToTask(id);
        }

        /// <summary>
        /// Syncs the drawer indicator after the state is restored, so it matches whether the drawer
        /// is open.
        /// </summary>
        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            _drawerToggle.SyncState();
        }

        /// <summary>
        /// Passes configuration changes to the drawer toggle so that it can update its indicator.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            _drawerToggle.OnConfigurationChanged(newConfig);
        }

        /// <summary>
        /// Chooses the menu by the view model type of the fragment currently in content_frame:
        /// TasksViewModel, ContactsViewModel or ProfileViewModel. Each menu uses a custom action
        /// view, so its clicks go to the Click handlers attached here rather than to
        /// OnOptionsItemSelected. Errors in these handlers are sent through IReportService with the
        /// inner exception and the app version rather than thrown.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            var topMostFragmentType = (this.SupportFragmentManager.FindFragmentById(Resource.Id.content_frame) as MvxFragment).ViewModel.GetType();

            if (topMostFragmentType == typeof(TasksViewModel))
            {
                MenuInflater.Inflate(Resource.Menu.add_task, menu);

                var view = menu.FindItem(Resource.Id.action_add_task).ActionView;
                var textView = view.FindViewById<TextView>(Resource.Id.textAddTask);
                textView.SetTypeface(TypefaceCache.GetTypeface(), TypefaceStyle.Bold);

                // Records that the add-task tutorial was seen, runs AddTaskCommand and then hides
                // the tutorial hint image and releases its bitmap.
                view.Click += (sender, args) =>
                {
                    try
                    {
                        _sharedPref.WriteInt("MyTaskTutorialShown", 1);
                        ViewModel.AddTaskCommand.Execute(null);
                        var hint = FindViewById<ImageView>(Resource.Id.AddTaskHint);
                        if (hint != null)
                        {
                            hint.Visibility = ViewStates.Gone;
                            hint.SetImageBitmap(null);
                        }
                    }
                    catch (Exception e)
                    {
                        var reportService = Mvx.Resolve<IReportService>();
                        var messageInner = "";
                        var stackTraceInner = "";
                        if (e.InnerException != null)
                        {
                            messageInner = e.InnerException.Message;
                            stackTraceInner = e.InnerException.StackTrace;
                        }
                        reportService.SendReport("actionAddTask.Click\r\n" + e.Message + "\r\nStacktrace:" + e.StackTrace + "\r\nInnerException: " + messageInner + "\r\nInnerException Stacktrace: " + stackTraceInner + "\r\nRawData:" ?? "",
                            ApplicationContext.PackageManager.GetPackageInfo(ApplicationContext.PackageName, 0).VersionName);
                    }
                };
            }
            else if (topMostFragmentType == typeof(ContactsViewModel))
            {
                MenuInflater.Inflate(Resource.Menu.add_contact, menu);
                var actionAddContactTitle = menu.FindItem(Resource.Id.action_add_contact);
                var view = actionAddContactTitle.ActionView;
                var textView = view.FindViewById<TextView>(Resource.Id.textAddContact);
                textView.SetTypeface(TypefaceCache.GetTypeface(), TypefaceStyle.Bold);

                // Marks the add-contact tutorial as seen and hides its hint, then opens a popup
                // with the ways of adding a contact; MenuOnMenuItemClick handles the choice.
                // rawData is added to the error report.
                view.Click += (sender, args) =>
                {
                    String rawData = "";
                    try
                    {
                        _sharedPref.WriteInt("AddContactTutorialShown", 1);
                        if (_sharedPref == null)
                        {
                            rawData += "_sharedPref is NULL";
                        }
                        var hint = FindViewById<ImageView>(Resource.Id.AddContactHint);
                        if (hint != null)
                        {
                            hint.Visibility = ViewStates.Gone;
                            hint.SetImageBitmap(null);
                        }

                        PopupMenu moreMenu = new PopupMenu(this, view);

                        moreMenu.Inflate(Resource.Menu.menu_more_contacts);
                        moreMenu.Show();
                        moreMenu.MenuItemClick += MenuOnMenuItemClick;
                    }
                    catch (Exception e)
                    {
                        var reportService = Mvx.Resolve<IReportService>();
                        var messageInner = "";
                        var stackTraceInner = "";
                        if (e.InnerException != null)
                        {
                            messageInner = e.InnerException.Message;
                            stackTraceInner = e.InnerException.StackTrace;
                        }
                        reportService.SendReport("actionAddContactTitle.Click\r\n" + e.Message + "\r\nStacktrace:" + e.StackTrace + "\r\nInnerException: " + messageInner + "\r\nInnerException Stacktrace: " + stackTraceInner + "\r\nRawData:" + rawData,
                            ApplicationContext.PackageManager.GetPackageInfo(ApplicationContext.PackageName, 0).VersionName);
                    }
                };
            }
            else if (topMostFragmentType == typeof(ProfileViewModel))
            {
                MenuInflater.Inflate(Resource.Menu.save_profile, menu);
                var view = menu.FindItem(Resource.Id.save_profile).ActionView;
                var textView = view.FindViewById<TextView>(Resource.Id.textSaveProfile);
                textView.SetTypeface(TypefaceCache.GetTypeface(), TypefaceStyle.Bold);
                // The handler is async so that exceptions from SaveProfile are caught here and
                // reported.
                view.Click += async (sender, args) =>
                {
                    try
                    {
                        var inputMethodManager = (InputMethodManager) GetSystemService(Context.InputMethodService);
                        // Closes the keyboard, if a view has focus, before saving so that pending
                        // input is committed and the screen is not covered.
                        if (CurrentFocus != null)
                            inputMethodManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.None);
                        await ViewModel.SaveProfile();
                    }
                    catch (Exception e)
                    {
                        var reportService = Mvx.Resolve<IReportService>();
                        var messageInner = "";
                        var stackTraceInner = "";
                        if (e.InnerException != null)
                        {
                            messageInner = e.InnerException.Message;
                            stackTraceInner = e.InnerException.StackTrace;
                        }
                        reportService.SendReport("actionView.Click\r\n" + e.Message + "\r\nStacktrace:" + e.StackTrace + "\r\nInnerException: " + messageInner + "\r\nInnerException Stacktrace: " + stackTraceInner + "\r\nRawData:" ?? "",
                            ApplicationContext.PackageManager.GetPackageInfo(ApplicationContext.PackageName, 0).VersionName);
                    }
                };
            }

            switch (ViewModel.CurrentSection)
            {
                case HomeViewModel.Section.Notifications:
                    {
                        break;
                    }
                case HomeViewModel.Section.Feed:
                    {
                        break;
                    }
                case HomeViewModel.Section.Contacts:
                    {
                        break;
                    }
                default:
                    break;
            }
            return base.OnCreateOptionsMenu(menu);
        }
        
        /// <summary>
        /// Handles the add-contact popup. The address book option starts a phone picker with
        /// request code 101, which OnActivityResult handles. The manual option shows a name and
        /// phone dialog, and the group option shows a one-line name dialog.
        /// </summary>
        private void MenuOnMenuItemClick(object sender, PopupMenu.MenuItemClickEventArgs e)
        {
            if (e.Item.ItemId == Resource.Id.action_add_contact_from_addr_book)
            {
                Intent intent = new Intent(Intent.ActionPick, ContactsContract.CommonDataKinds.Phone.ContentUri);
                StartActivityForResult(intent, 101);
            }
            else if (e.Item.ItemId == Resource.Id.action_add_contact_manually)
            {
                var alert = new AlertDialog.Builder(this);
                alert.SetTitle(Resources.GetString(Resource.String.CONTACTS_ADD_CONTACT));

                var dialogView = LayoutInflater.FromContext(this).Inflate(Resource.Layout.alert_add_contact, null);
                var inputName = dialogView.FindViewById<EditText>(Resource.Id.txtAlertAddContactName);
                var inputPhone = dialogView.FindViewById<EditText>(Resource.Id.txtAlertAddContactPhone);
                alert.SetView(dialogView);
                alert.SetPositiveButton("OK", async (o, eventArgs) =>
                {
                    var addedUser = new AddedUser
                    {
                        Name = inputName.Text,
                        Phone = inputPhone.Text
                    };

                    await HomeViewModel.AddUser(addedUser);
                });
                alert.SetNegativeButton(Resources.GetString(Resource.String.SIDEBAR_CANCEL), (o, eventArgs) =>
                {
                });
                var dialog = alert.Create();
                dialog.Show();
                // The buttons are read after Show, because an AlertDialog exposes them only once
                // it has been shown. OK starts disabled until the input passes the check below.
                Button positiveButton = dialog.GetButton((int)DialogButtonType.Positive);
                positiveButton.Enabled = false;
                // Both watchers test only the phone, so OK is enabled with any name, including an
                // empty one, once the phone matches ValidatePhone.
                inputPhone.TextChanged += (o, eventArgs) =>
                {
                    positiveButton.Enabled = ValidatePhone(inputPhone.Text) && inputPhone.Text.Length > 0;
                };
                inputName.TextChanged += (o, eventArgs) =>
                {
                    positiveButton.Enabled = ValidatePhone(inputPhone.Text) && inputPhone.Text.Length > 0;
                };
            }
            else if (e.Item.ItemId == Resource.Id.action_add_contact_group)
            {
                // OK stays disabled until the group name has a non-whitespace character; the name
                // is passed to HomeViewModel.AddGroup as typed, without trimming.
                var alert = new AlertDialog.Builder(this);
                alert.SetTitle(Resources.GetString(Resource.String.ADD_NEW_GROUP));
                var input = new EditText(this);
                alert.SetView(input);
                input.SetSingleLine(true);
                input.InputType = InputTypes.ClassText | InputTypes.TextVariationPersonName | InputTypes.TextFlagCapSentences;
                alert.SetPositiveButton("OK", async (o, eventArgs) =>
                {
                    await HomeViewModel.AddGroup(input.Text, true, false);
                });
                alert.SetNegativeButton(Resources.GetString(Resource.String.SIDEBAR_CANCEL), (o, eventArgs) =>
                {
                });
                var dialog = alert.Create();
                dialog.Show();
                Button positiveButton = dialog.GetButton((int)DialogButtonType.Positive);
                positiveButton.Enabled = false;
                input.TextChanged += (o, eventArgs) =>
                {
                    positiveButton.Enabled = !string.IsNullOrWhiteSpace(input.Text);
                };
                // Requests the soft keyboard to stay visible when the input's focus changes, so
                // the user can type the group name straight away.
                input.FocusChange += (o, eventArgs) =>
                {
                    dialog.Window.SetSoftInputMode(Android.Views.SoftInput.StateAlwaysVisible);
                };
            }
        }

        /// <summary>
        /// Hides every item while the drawer is open and shows them again when it closes; the
        /// drawer events call this through InvalidateOptionsMenu.
        /// </summary>
        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            bool drawerOpen = _drawer.IsDrawerOpen(_drawerList);

            for (int i = 0; i < menu.Size(); i++)
                menu.GetItem(i).SetVisible(!drawerOpen);

            return base.OnPrepareOptionsMenu(menu);
        }

        /// <summary>
        /// Only a successful result for request code 101, the phone picker, is handled; other
        /// results and cancellations are ignored.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == 101
                && resultCode == Result.Ok)
            {
                await AddContactFromAddressBookHandler(data, this);
            }
        }

        /// <summary>
        /// Reads the picked phone rows and adds each one through HomeViewModel.AddUser. Phone
        /// digits are stripped of parentheses, hyphens and whitespace first. The first number that
        /// fails ValidatePhone opens an editable error dialog and ends processing, so any later
        /// rows are not read. It is static and takes a Context, so it does not depend on this
        /// activity instance.
        /// </summary>
        public static async Task AddContactFromAddressBookHandler(Intent data, Context context)
             {
                if (data == null || data.Data == null)
                    return;
                string[] PROJECTION = new[]
                {
                    BaseColumns.Id,
                    ContactsContract.CommonDataKinds.Phone.InterfaceConsts.DisplayName,
                    ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Number
                };
                // LoadInBackground is called directly, so the query runs synchronously on the
                // calling thread.
                var loader = new CursorLoader(context, data.Data, PROJECTION, null, null, null);
                var cursor = (ICursor)loader.LoadInBackground();
                List<Contact> newContacts = new List<Contact>();
                if (cursor.MoveToFirst())
                {
                    do
                    {
                        long contactId = cursor.GetLong(cursor.GetColumnIndex(PROJECTION[0]));
                        string displayName = cursor.GetString(cursor.GetColumnIndex(PROJECTION[1]));
                        string phone = cursor.GetString(cursor.GetColumnIndex(PROJECTION[2]));
                        // For example, "+7 (999) 123-45-67" becomes "+79991234567", which passes
                        // ValidatePhone.
                        phone = Regex.Replace(phone, @"[()\-\s]", "");
                        // An invalid number is shown pre-filled in a phone-type input; OK adds the
                        // contact with the edited number and the name from the address book.
                        if (!ValidatePhone(phone))
                        {
                            var alert = new AlertDialog.Builder(context);
                            alert.SetTitle(context.Resources.GetString(Resource.String.ERROR_TITLE));
                            alert.SetMessage(string.Format(context.Resources.GetString(Resource.String.ERROR_MESSAGE_WRONG_PHONE), phone));
                            var input = new EditText(context);
                            alert.SetView(input);
                            input.SetSingleLine(true);
                            input.InputType = InputTypes.ClassPhone;
                            input.Text = phone;
                            alert.SetPositiveButton("OK", async (o, eventArgs) =>
                            {
                                var addedUser = new AddedUser
                                {
                                    Name = displayName,
                                    Phone = input.Text
                                };
                                await HomeViewModel.AddUser(addedUser);
                            });
                            alert.SetNegativeButton(context.Resources.GetString(Resource.String.SIDEBAR_CANCEL), (o, eventArgs) =>
                            {
                            });
                            var dialog = alert.Create();
                            input.FocusChange += (o, eventArgs) =>
                            {
                                dialog.Window.SetSoftInputMode(Android.Views.SoftInput.StateAlwaysVisible);
                            };
                            // The positive button is read after Show and enabled only while the
                            // edited text is valid; the text watcher looks the button up again
                            // from the dialog on each change.
                            dialog.Show();
                            Button positiveButton = dialog.GetButton((int)DialogButtonType.Positive);
                            positiveButton.Enabled = ValidatePhone(input.Text);
                            input.TextChanged += (o, eventArgs) =>
                            {
                                positiveButton = dialog.GetButton((int)DialogButtonType.Positive);
                                positiveButton.Enabled = ValidatePhone(input.Text);
                            };
                            // The cursor is closed before the early return, because the closing
                            // line after the loop is not reached on this path.
                            cursor.Close();
                            return;
                        }
                        else
                        {
                            var addedUser = new AddedUser
                            {
                                Name = displayName,
                                Phone = phone
                            };

                            await HomeViewModel.AddUser(addedUser);
                        }
                    }
                    while (cursor.MoveToNext());
            }
                cursor.Close();
    }

    /// <summary>
    /// Accepts one or more leading '+' signs followed by 10 to 15 digits and nothing else.
    /// "+79991234567" (11 digits) passes; "89991234567" (no '+') and "+123456789" (9 digits) fail,
    /// and so do null, empty and whitespace-only text.
    /// </summary>
    public static bool ValidatePhone(string phone)
    {
        return !string.IsNullOrWhiteSpace(phone)
                && Regex.IsMatch(phone, @"^\++\d{10,15}$");
    }

    /// <summary>
    /// The drawer toggle gets the item first, so the home button opens and closes the drawer
    /// instead of reaching the switch. The remaining ids map to view model commands or, for
    /// action_add_contact, start the same phone picker (request code 101) as the popup.
    /// </summary>
    public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (_drawerToggle.OnOptionsItemSelected(item))
                return true;

            switch (item.ItemId)
            {
                case Resource.Id.refresh:
                    {
                        ViewModel.RefreshCommand.Execute(null);
                        return true;
                    }
                case Resource.Id.action_add_task:
                    {
                        ViewModel.AddTaskCommand.Execute(null);
                        return true;
                    }
                case Resource.Id.save_profile:
                    {
                        ViewModel.SaveProfile();
                        return true;
                    }
                case Resource.Id.action_add_contact:
                    {
                        Intent intent = new Intent(Intent.ActionPick, ContactsContract.CommonDataKinds.Phone.ContentUri);
                        StartActivityForResult(intent, 101);
                        return true;
                    }
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Dialog id 200 builds a time picker for the daily notification time of the current
        /// ProfileViewModel. The stored time is converted to local time for display, and the picker
        /// uses the device's 12/24-hour setting.
        /// </summary>
        protected override Dialog OnCreateDialog(int id)
        {
            var timeFormat = Android.Provider.Settings.System.GetString(ContentResolver, Android.Provider.Settings.System.Time1224);
            bool is24HourFormat = DateFormat.Is24HourFormat(this);
            switch (id)
            {
                case 200: // time picker popup for notifications settings
                    DateTime notificationsTime = (_currentViewModel as ProfileViewModel).DailyLocalNotificationsTime.ToLocalTime();
                    var timepickerDialog = new Galtetec.Droid.Views.CustomTimePickerDialog(this, OnDailyLocalNotificationsTimeSet, notificationsTime.Hour, notificationsTime.Minute, is24HourFormat);
                    
                    // Removing the dialog when it is dismissed makes the next request build it
                    // again with the current stored time, instead of reusing the cached dialog.
                    timepickerDialog.DismissEvent += (o, args) =>
                    {
                        RemoveDialog(200);
                    };
                    return timepickerDialog;
            }
            return null;
        }

        /// <summary>
        /// Combines the picked hour and minute with today's date in local time and stores the
        /// result as UTC. For example, 09:30 picked on a device at UTC+3 is stored as 06:30 UTC.
        /// </summary>
        private void OnDailyLocalNotificationsTimeSet(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            var notificationTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, e.HourOfDay, e.Minute, 0);
            (_currentViewModel as ProfileViewModel).DailyLocalNotificationsTime = notificationTime.ToUniversalTime();
        }
        
        /// <summary>
        /// Unregisters the connectivity receiver registered in OnStart. The AndroidQuery file cache
        /// is cleaned with the two limits only when this activity is the root of its task.
        /// </summary>
        protected override void OnDestroy()
        {
            if (_networkStatusBroadcastReceiver != null)
                UnregisterReceiver(_networkStatusBroadcastReceiver);
            base.OnDestroy();
            if (IsTaskRoot)
            {
                var softLimit = 6000000L;
                var hardLimit = 4000000L;
                AQUtility.CleanCacheAsync(this, softLimit, hardLimit);
            }
        }

        /// <summary>
        /// Clears AndroidQuery's bitmap cache when the system reports low memory.
        /// </summary>
        public override void OnLowMemory()
        {
            base.OnLowMemory();
            BitmapAjaxCallback.ClearCache();
        }

        /// <summary>
        /// When the drawer is open, it closes the drawer and returns only after a 250 ms delay, so
        /// awaiting callers continue after the drawer has had that time to close. When the drawer
        /// is already closed, it returns at once.
        /// </summary>
        public async Task CloseDrawers()
	    {
	        if (_drawer.IsDrawerOpen(_drawerList))
	        {
	            _drawer.CloseDrawers();
	            await Task.Delay(TimeSpan.FromMilliseconds(250));
	        }
        }

        /// <summary>
        /// Back first closes an open drawer. If the fragment tagged with _firstFragmentTag is
        /// visible, the activity finishes instead of popping that fragment, which would leave an
        /// empty content frame. Otherwise the default back handling runs.
        /// </summary>
        public override void OnBackPressed()
        {
            bool drawerOpen = _drawer.IsDrawerOpen(_drawerList);

            if (_drawer != null && drawerOpen)
            {
	            CloseDrawers();
	            return;
            }

            Log.Debug("TASKDBG", $"ViewModel.CurrentSection = {ViewModel.CurrentSection}");
            Log.Debug("TASKDBG", "_firstFragmentTag = " + _firstFragmentTag);
            var topMostFragment = this.SupportFragmentManager.FindFragmentByTag(_firstFragmentTag);
            if (topMostFragment != null && topMostFragment.IsVisible)
            {
                this.Finish();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// Does nothing when no view has focus; otherwise it hides the keyboard for that view's
        /// window and clears its focus.
        /// </summary>
        public void HideSoftKeyboard()
        {
            if (CurrentFocus == null)
                return;
            InputMethodManager inputMethodManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.None);
            CurrentFocus.ClearFocus();
        }
        /// <summary>
        /// Finishes the activity once the fragment back stack becomes empty, so it never stays open
        /// with nothing in the content frame.
        /// </summary>
        public void OnBackStackChanged()
        {
            if(this.SupportFragmentManager.BackStackEntryCount == 0)
               this.Finish();
        }
    }
}
