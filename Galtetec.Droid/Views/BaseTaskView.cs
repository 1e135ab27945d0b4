/*
 * Gives task screens their shared Android activity behaviour: it styles the action bar, wires the
 * comments panel and bottom buttons, builds the options menu from the interfaces the view model
 * implements, and lets the user attach photos, audio, video, files or a picked place.
 * OnViewModelSet does the one-time wiring and subscribes to the view model's PropertyChanged.
 * Changes to IsLoading, Validated and IsGroupTask then rebuild the options menu or switch the
 * executors panel on or off. Pickers are launched from the three-dots popup with numbered request
 * codes, and OnActivityResult turns each result into a path or JSON bytes for the view model's
 * DoAddFileCommand. The camera target URI lives in a field that is kept across activity recreation
 * through the saved instance state.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.IO;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.WeakSubscription;
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Galtetec.Core;
using Galtetec.Core.Models;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels;
using Galtetec.Core.ViewModels.Tasks;
using Galtetec.Droid.Helpers;
using TaskStatus = Galtetec.Core.Models.TaskStatus;
using Result = Android.App.Result;
using TextView = Android.Widget.TextView;
using Uri = Android.Net.Uri;

namespace Galtetec.Droid.Views
{
    public abstract class BaseTaskView : BaseView
    {
        #region Info

        private Button _testButton;
        /// <summary>
        /// Last Validated value seen from the view model, so the options menu is rebuilt only when
        /// the flag really flips. It starts false, so the first change to true triggers a rebuild.
        /// </summary>
        private bool _validated;
        /// <summary>
        /// Shows both executor layouts only for group tasks and hides them otherwise. A null view
        /// model counts as a non-group task. It needs the two layout fields, which OnViewModelSet
        /// fills before its first call. It is called again whenever IsGroupTask changes. The null
        /// checks let layouts that lack these views use this base class.
        /// </summary>
        private void UpdateExecutorsVisibility()
        {
            var task = (BaseTaskViewModel)ViewModel;

            if (task?.IsGroupTask == true)
            {
                if (_linearLayoutExecutors != null)
                {
                    _linearLayoutExecutors.Visibility = ViewStates.Visible;
                }

                if (_executorsLinearLayout != null)
                {
                    _executorsLinearLayout.Visibility = ViewStates.Visible;
                }
            }
            else
            {
                if (_linearLayoutExecutors != null)
                {
                    _linearLayoutExecutors.Visibility = ViewStates.Gone;
                }

                if (_executorsLinearLayout != null)
                {
                    _executorsLinearLayout.Visibility = ViewStates.Gone;
                }
            }
        }
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            // enable back button
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            // disable app icon
            ActionBar.SetDisplayShowHomeEnabled(false);

            // GetIdentifier returns 0 when the platform has no such view, so FindViewById yields
            // null and the typeface line below does nothing.
            var textViewId = Resources.GetIdentifier("action_bar_title", "id", "android");
            var actionBarTitle = FindViewById<TextView>(textViewId);

            var typeFaceBold = Typeface.CreateFromAsset(ApplicationContext.Assets, "fonts/RobotoCondensed-Regular.ttf");

            // Platforms without the action_bar_title view keep the default title font.
            actionBarTitle?.SetTypeface(typeFaceBold, TypefaceStyle.Bold);

            ActionBar.Title = Resources.GetString(Resource.String.title_activity_notifications);
            ActionBar.SetIcon(Resource.Drawable.logo_icon_blue);

            #region three dots menu
            var ivThreeDotsItem = FindViewById(Resource.Id.actionThreeDotsLayout);
            var menuIcon = FindViewById(Resource.Id.menuIcon);

            // Each click first checks the active network. With no connection, or one that is
            // neither connected nor connecting, it only shows an error dialog. Otherwise it builds
            // a fresh popup anchored to the menu icon, and its item clicks go to
            // MenuOnMenuItemClick. Because every click makes a new PopupMenu, each popup gets
            // exactly one handler.
            ivThreeDotsItem.Click += (s, arg) =>
            {
                var connectivityManager = (ConnectivityManager)GetSystemService(ConnectivityService);
                var activeConnection = connectivityManager.ActiveNetworkInfo;
                if ((activeConnection == null) || !activeConnection.IsConnectedOrConnecting)
                {
                    new AlertDialog.Builder(this).SetTitle(Resources.GetString(Resource.String.error)).SetMessage(Resources.GetString(Resource.String.network_state_dialog_message)).SetPositiveButton("OK", (sender, args) =>
                    {
                    }).Show();
                }
                else
                {
                    var popupMenu = new PopupMenu(this, menuIcon);
                    // inflate the menu
                    popupMenu.Inflate(Resource.Menu.menu_add_attachment);

                    // show the menu
                    popupMenu.Show();
                    popupMenu.MenuItemClick += MenuOnMenuItemClick;
                }
            };
            #endregion

            #region Bottom panel binding
            var linearLayoutButtons = FindViewById<LinearLayout>(Resource.Id.linearLayoutBottomControlButtons);
            var showCommentsView = FindViewById<FrameLayout>(Resource.Id.how_comments);
            var hideCommentsView = FindViewById<FrameLayout>(Resource.Id.hide_comments);
            // These two layouts are stored in fields rather than locals because
            // UpdateExecutorsVisibility reads them later, when IsGroupTask changes.
            _executorsLinearLayout = FindViewById<LinearLayout>(Resource.Id.executors);
            _linearLayoutExecutors = FindViewById<LinearLayout>(Resource.Id.linearLayoutExecutors);
            var scrollView = FindViewById<ScrollView>(Resource.Id.task_scroll_view);

            // Add-task view models skip all keyboard and comments wiring below. For them the
            // bottom panel and comment views keep whatever state the layout gives them.
            if (ViewModel is AddUserTaskViewModel || ViewModel is AddTaskViewModel)
            {

            }
            else
            {
                if (scrollView != null)
                {
                    var activityRootView = FindViewById(Resource.Id.task_activity_root);
                    // Detects the soft keyboard by comparing the whole window height with the
                    // activity root's height on every layout pass. For example, with a 1920 root
                    // view and an activity root shrunk to 1200, the difference of 720 is above
                    // 300, so the bottom buttons and the show-comments button are hidden.
                    activityRootView.ViewTreeObserver.GlobalLayout += (sender, args) =>
                    {
                        int heightDiff = activityRootView.RootView.Height - activityRootView.Height;
                        if (heightDiff > 300)
                        {
                            // The softkeyboard is open
                            if (linearLayoutButtons != null)
                            {
                                linearLayoutButtons.Visibility = ViewStates.Gone;
                            }
                            if (showCommentsView != null)
                            {
                                showCommentsView.Visibility = ViewStates.Gone;
                            }
                        }
                        else
                        {
                            if (linearLayoutButtons != null)
                            {
                                linearLayoutButtons.Visibility = ViewStates.Visible;
                            }

                            // The show-comments button only comes back when the view model is a
                            // TaskViewModel whose comments are still collapsed. Otherwise it would
                            // reappear over an already open comment list.
                            var task = ViewModel as TaskViewModel;
                            if (showCommentsView != null && task != null && !task.ShowComments)
                            {
                                showCommentsView.Visibility = ViewStates.Visible;
                            }
                        }
                    };

                    var linearLayoutNewComment = FindViewById<LinearLayout>(Resource.Id.linearLayoutAddComment);

                    var linearLayoutComments = FindViewById<LinearLayout>(Resource.Id.comments);
                    if (linearLayoutComments != null)
                    {
                        // The cast assumes the comments container is an MvxLinearLayout. When its
                        // bound items change, the scroll is posted so it runs after the new rows
                        // are laid out, and Bottom then includes them.
                        var adapter = ((MvxLinearLayout)linearLayoutComments).Adapter;
                        adapter.DataSetChanged += (sender, args) =>
                        {
                            scrollView.Post(() => scrollView.SmoothScrollTo(0, linearLayoutComments.Bottom));
                        };
                    }

                    if (showCommentsView != null)
                    {
                        // Expanding the comments hides the button, scrolls to the end of the list
                        // and marks the comments read on a thread-pool thread so the UI thread is
                        // not held. The new-comment box is hidden for tasks whose status is compl.
                        // It is shown for any other status, or when the view model is not a
                        // TaskViewModel.
                        showCommentsView.Click += (sender, args) =>
                        {
                            linearLayoutComments.Visibility = ViewStates.Visible;
                            showCommentsView.Visibility = ViewStates.Gone;

                            scrollView.Post(() => scrollView.SmoothScrollTo(0, linearLayoutComments.Bottom));

                            var vm = ViewModel as TaskViewModel;
                            if (vm != null)
                            {
                                ThreadPool.QueueUserWorkItem(async o => { vm.ShowComments = true; await vm.MarkCommentsAsRead(); });

                                if (vm.TaskEventData.status == TaskStatus.compl)
                                {
                                    linearLayoutNewComment.Visibility = ViewStates.Gone;
                                }
                                else
                                {
                                    linearLayoutNewComment.Visibility = ViewStates.Visible;
                                }
                            }
                            else
                            {
                                linearLayoutNewComment.Visibility = ViewStates.Visible;
                            }
                        };
                    }
                }
            }

            UpdateExecutorsVisibility();

            // The status spinner can only be changed when the view model implements ISavableTask.
            // Read-only task screens get a disabled, non-clickable spinner.
            var spinner = FindViewById<MvxSpinner>(Resource.Id.statusSpinner);
            if (spinner != null)
            {
                if (ViewModel is ISavableTask)
                {
                    spinner.Enabled = true;
                    spinner.Clickable = true;
                }
                else
                {
                    spinner.Enabled = false;
                    spinner.Clickable = false;
                }
            }

            // From here on, view-model property changes drive menu rebuilds and executor
            // visibility through NotifyVmOnPropertyChanged.
            var iNotifyPropertyChanged = ViewModel as INotifyPropertyChanged;
            if (iNotifyPropertyChanged != null)
            {
                iNotifyPropertyChanged.PropertyChanged += NotifyVmOnPropertyChanged;
            }

            #endregion
        }

        /// <summary>
        /// Reacts to three property names and ignores all others. When loading ends, the menu is
        /// invalidated so OnCreateOptionsMenu, which shows nothing custom while loading, runs again
        /// with real items. A Validated change rebuilds the menu only if it differs from the cached
        /// _validated, which updates the apply button's enabled state. An IsGroupTask change
        /// re-runs the executors visibility.
        /// </summary>
        private void NotifyVmOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == "IsLoading")
            {
                var vm = ViewModel as ILoadingStatus;
                if (vm != null && !vm.IsLoading)
                {
                    InvalidateOptionsMenu();
                }
            }
            else
             if (propertyChangedEventArgs.PropertyName == "Validated")
                 {
                var vm = ViewModel as ISavableTask;
                if (vm != null)
                {
                    if (_validated != vm.Validated)
                    {
                        _validated = vm.Validated;
                        InvalidateOptionsMenu();
                    }
                }
            }
            else
             if (propertyChangedEventArgs.PropertyName == "IsGroupTask")
             {
                UpdateExecutorsVisibility();
             }
        }

        /// <summary>
        /// Each time the activity starts, it reports last activity to the service with the stored
        /// token and the device's default time-zone ID. Any exception, including a failure to
        /// resolve the service, is caught so the screen still starts.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            try
            {
                IGaltetecService service = Mvx.Resolve<IGaltetecService>();

                var timeZone = Java.Util.TimeZone.Default.ID;

                service.SetLastActivity(GaltetecSingletone.Token, timeZone);
            }
            catch (Exception exception)
            {
            }
        }

        #endregion

        #region Menu

        /// <summary>
        /// Checks a permission and asks the user only when it is not already granted. If the
        /// request result lacks the permission, the earlier status is kept. Unknown is accepted as
        /// granted along with Granted, so only an explicit denial or another known non-granted
        /// status returns false.
        /// </summary>
        private async Task<bool> CheckPermissions(Permission permission)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);

            if (status != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { permission });

                if (results.ContainsKey(permission))
                    status = results[permission];
            }

            if (status == PermissionStatus.Granted || status == PermissionStatus.Unknown)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Handles the attachment popup. The image item needs both camera and storage permission
        /// and offers a gallery picker with a camera capture added as an extra initial intent.
        /// Audio, video and file need storage only. The place item opens the place picker with no
        /// permission check. Each picker uses its own request code so OnActivityResult can tell
        /// them apart. A missing handler activity is caught and only its stack trace printed.
        /// </summary>
        private async void MenuOnMenuItemClick(object sender, PopupMenu.MenuItemClickEventArgs menuItemClickEventArgs)
        {
            if (menuItemClickEventArgs.Item.ItemId == Resource.Id.menuAddAttachmentImage)
            {
                var cameraGranted = await CheckPermissions(Permission.Camera);
                if (cameraGranted)
                {
                    var storageGranted = await CheckPermissions(Permission.Storage);
                    if (storageGranted)
                    {
                        // A unique file name per capture keeps photos from overwriting each other.
                        // The camera writes to this URI, and OnActivityResult reads it back when
                        // no data URI is returned.
                        mImageCaptureUri = Uri.FromFile(new Java.IO.File(createDirectoryForPictures(), $"myPhoto_{Guid.NewGuid()}.jpg"));

                        Intent galleryIntent = new Intent();
                        galleryIntent.SetType("image/*");
                        galleryIntent.SetAction(Intent.ActionGetContent);

                        // gallery intents
                        Intent photoIntent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
                        photoIntent.PutExtra(MediaStore.ExtraOutput, mImageCaptureUri);
                        photoIntent.PutExtra("return-data", false);

                        // create a new chooser with the photo intent
                        Intent chooser = Intent.CreateChooser(galleryIntent, Resources.GetString(Resource.String.choose_image));
                        // ExtraInitialIntents puts the camera option into the same chooser as the
                        // gallery apps, so the user picks either source from one list.
                        chooser.PutExtra(Intent.ExtraInitialIntents, new Intent[] { photoIntent });

                        try
                        {
                            StartActivityForResult(chooser, PICK_PHOTO);
                        }
                        catch (ActivityNotFoundException exception)
                        {
                            exception.PrintStackTrace();
                        }
                    }
                }
            }
            else
            if (menuItemClickEventArgs.Item.ItemId == Resource.Id.menuAddAttachmentAudio)
            {
                var storageGranted = await CheckPermissions(Permission.Storage);
                if (storageGranted)
                {
                    Intent musicPickerIntent = new Intent("android.intent.action.GET_CONTENT");
                    musicPickerIntent.PutExtra(MediaStore.ExtraOutput, mImageCaptureUri);
                    musicPickerIntent.SetType("audio/mpeg");

                    // Create a chooser.
                    Intent destIntent =
                        Intent.CreateChooser(
                            musicPickerIntent, Resources.GetString(Resource.String.choose_audio));

                    // Launch the MusicPicker and await the result.
                    try
                    {
                        StartActivityForResult(destIntent, PICK_AUDIO);
                    }
                    catch (ActivityNotFoundException exception)
                    {
                        exception.PrintStackTrace();
                    }
                }
            }
            else
            if (menuItemClickEventArgs.Item.ItemId == Resource.Id.menuAddAttachmentVideo)
            {
                var storageGranted = await CheckPermissions(Permission.Storage);
                if (storageGranted)
                {
                    Intent galleryIntent = new Intent();
                    galleryIntent.SetType("video/mp4");
                    galleryIntent.SetAction(Intent.ActionGetContent);

                    Intent chooser = Intent.CreateChooser(galleryIntent, Resources.GetString(Resource.String.choose_video));
                    try
                    {
                        StartActivityForResult(chooser, PICK_VIDEO);
                    }
                    catch (ActivityNotFoundException exception)
                    {
                        exception.PrintStackTrace();
                    }
                }
            }
            else
            if (menuItemClickEventArgs.Item.ItemId == Resource.Id.menuAddAttachmentFile)
            {
                var storageGranted = await CheckPermissions(Permission.Storage);
                if (storageGranted)
                {
                    Intent textPickerIntent = new Intent();
                    textPickerIntent.SetType("*/*");
                    textPickerIntent.AddCategory(Intent.CategoryOpenable);
                    textPickerIntent.SetAction(Intent.ActionGetContent);

                    // Create a chooser.
                    Intent destIntent =
                        Intent.CreateChooser(
                            textPickerIntent, Resources.GetString(Resource.String.choose_file));

                    try
                    {
                        StartActivityForResult(destIntent, PICK_FILE);
                    }
                    catch (ActivityNotFoundException exception)
                    {
                        exception.PrintStackTrace();
                    }
                }
            }
            else
            if (menuItemClickEventArgs.Item.ItemId == Resource.Id.menuAddGeolocation)
            {

                var builder = new Android.Gms.Location.Places.UI.PlacePicker.IntentBuilder();

                StartActivityForResult(builder.Build(this), PICK_GEOLOCATION);
            }
        }

        /// <summary>
        /// Creates a "Galtetec" folder under the public Pictures directory if it is missing.
        /// Mkdirs' result is ignored, so the returned folder may not exist.
        /// </summary>
        private Java.IO.File createDirectoryForPictures()
        {
            // root directory, hidden picture in gallery
            var dir =
                new Java.IO.File(
                    Android.OS.Environment.GetExternalStoragePublicDirectory(
                        Android.OS.Environment.DirectoryPictures), "Galtetec");
            if (!dir.Exists())
            {
                dir.Mkdirs();
            }

            return dir;
        }

        /// <summary>
        /// Camera target for the latest photo request. The pickers write it, OnActivityResult reads
        /// it when the result carries no data URI, and the saved instance state keeps it when the
        /// activity is recreated.
        /// </summary>
        private Uri mImageCaptureUri;

        /// <summary>
        /// Launches the same gallery-plus-camera chooser as the image menu item, but with an
        /// any-type gallery filter and no permission checks. Its result also comes back under
        /// PICK_PHOTO.
        /// </summary>
        private void ButtonAttacheFileOnClick(object sender, EventArgs eventArgs)
        {
            mImageCaptureUri = Uri.FromFile(new Java.IO.File(createDirectoryForPictures(), $"myPhoto_{Guid.NewGuid()}.jpg"));

            Intent galleryIntent = new Intent();
            galleryIntent.SetType("*/*");
            galleryIntent.SetAction(Intent.ActionGetContent);

            // gallery intents
            Intent photoIntent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
            photoIntent.PutExtra(MediaStore.ExtraOutput, mImageCaptureUri);
            photoIntent.PutExtra("return-data", false);

            // create a new chooser with the photo intent
            Intent chooser = Intent.CreateChooser(galleryIntent, "Выберите файл");
            chooser.PutExtra(Intent.ExtraInitialIntents, new Intent[] { photoIntent });

            try
            {
                StartActivityForResult(chooser, PICK_PHOTO);
            }
            catch (ActivityNotFoundException exception)
            {
                exception.PrintStackTrace();
            }
        }
        /// <summary>
        /// Resolves a content URI to a file path by reading the media Data column of the first row.
        /// Any exception on the way, such as a null cursor or a missing column, returns an empty
        /// string, which OnActivityResult treats as nothing to upload. The cursor is closed in
        /// every case.
        /// </summary>
        public string GetRealPathFromURI(Uri contentUri)
        {
            ICursor cursor = null;
            try
            {
                String[] proj =
                {
                   MediaStore.MediaColumns.Data,
                   MediaStore.MediaColumns.Data,
                   MediaStore.MediaColumns.Data
                };
                cursor = ContentResolver.Query(contentUri, proj, null, null, null);
                int column_index = cursor.GetColumnIndexOrThrow(MediaStore.Audio.AudioColumns.Data);
                cursor.MoveToFirst();
                return cursor.GetString(column_index);
            }
            catch
            {
                return "";
            }
            finally
            {
                if (cursor != null)
                    cursor.Close();
            }
        }

        #endregion

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The activity may be recreated while the camera app is open; the capture URI comes
            // back from the saved state.
            mImageCaptureUri = (Uri)bundle?.GetParcelable("mImageCaptureUri");
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // The URI is stored before the base call so it is part of the saved bundle that
            // OnCreate reads back.
            outState.PutParcelable("mImageCaptureUri", mImageCaptureUri);
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Only Result.Ok is handled, so cancelled pickers do nothing. With no result intent, the
        /// photo is taken from mImageCaptureUri. A geolocation result opens a naming dialog. Every
        /// other request resolves a local path, and the view model uploads it with type "file". A
        /// non-empty string from DoAddFileCommand is shown as an error.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (resultCode == Result.Ok)
            {
                var result = "";

                if (data == null)
                {
                    result = await ((BaseTaskViewModel)ViewModel).DoAddFileCommand(mImageCaptureUri.Path, null, "file");
                }
                else
                if (requestCode == PICK_GEOLOCATION)
                {
                    var place = Android.Gms.Location.Places.UI.PlacePicker.GetPlace(this, data);

                    var builder = new AlertDialog.Builder(this);
                    builder.SetTitle(Resource.String.place_name_dialog_title);

                    var input = new EditText(this);
                    builder.SetView(input);

                    input.SetSingleLine();
                    input.InputType = InputTypes.ClassText | InputTypes.TextFlagCapSentences | InputTypes.TextFlagAutoComplete;
                    // The place's name is prefilled and fully selected, so typing replaces it
                    // while OK keeps it.
                    input.Text = place.NameFormatted.ToString();
                    if (!string.IsNullOrEmpty(input.Text))
                    {
                        input.SetSelection(0, input.Text.Length);
                    }

                    builder.SetPositiveButton("OK", async (o, eventArgs) =>
                    {
                        if (!String.IsNullOrEmpty(input.Text))
                        {
                            var str = input.Text;
                            // Titles are capped at 128 characters; for example, a 200-character
                            // name is sent as its first 128.
                            if (str.Length > 128)
                                str = str.Substring(0, 128);
                            // The invariant culture keeps the decimal point fixed whatever the
                            // device locale, so latitude 12.5 and longitude -3.25 always become
                            // "12.5,-3.25". A comma decimal separator would make the pair
                            // ambiguous.
                            var latlong = String.Format("{0},{1}", place.LatLng.Latitude.ToString(CultureInfo.InvariantCulture), place.LatLng.Longitude.ToString(CultureInfo.InvariantCulture));

                            var jsonStr =  JsonConvert.SerializeObject(new Geolocation()
                            {
                                title = str,
                                latlong = latlong
                            });

                            // The place goes to the view model as UTF-8 JSON bytes with the title
                            // as its name and type "geo", instead of as a file path.
                            byte[] bytes = Encoding.UTF8.GetBytes(jsonStr);
                            // The result comes after the dialog closes, when the error check
                            // below has already run, so the geo attachment's error is shown here.
                            result = await ((BaseTaskViewModel)ViewModel).DoAddFileCommand(str, bytes, "geo");
                            if (!string.IsNullOrEmpty(result))
                            {
                                new AlertDialog.Builder(this).SetTitle(Resources.GetString(Resource.String.error)).SetMessage(result).SetPositiveButton("OK", (sender, args) =>
                                {
                                }).Show();
                            }
                        }
                    });

                    builder.SetNegativeButton(Resource.String.cancel, (o, eventArgs) =>
                    {

                    });

                    var dialog = builder.Create();

                    // OK is disabled while the text is empty or whitespace. The handler is
                    // attached after the prefill, so the button starts enabled and only changes on
                    // later edits.
                    input.TextChanged += (o, eventArgs) =>
                    {
                        dialog.GetButton((int)DialogButtonType.Positive).Enabled = !String.IsNullOrWhiteSpace(input.Text);
                    };

                    input.FocusChange += (o, eventArgs) =>
                    {
                        dialog.Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
                    };

                    dialog.Show();
                }
                else
                {
                    var dataPath = "";
                    // A result intent without a data URI means the camera wrote to
                    // mImageCaptureUri.
                    if (data.Data == null)
                    {
                        dataPath = mImageCaptureUri.Path;
                    }
                    else
                    {
                        // When the resolver reports a MIME type, the URI is resolved through
                        // FileUtils.GetPath and then through the media Data column if that returns
                        // null. When it reports none, such as for a plain file URI, the URI's own
                        // path is used.
                        if (ContentResolver.GetType(data.Data) != null)
                        {

                            dataPath = FileUtils.GetPath(this, data.Data);

                            if (dataPath == null)
                            {
                                dataPath = GetRealPathFromURI(data.Data);
                            }
                        }
                        else
                            dataPath = data.Data.Path;
                    }

                    // An unresolved path ends the handler quietly, with no upload and no error
                    // dialog.
                    if (string.IsNullOrEmpty(dataPath))
                    {
                        return;
                    }

                    result = await ((BaseTaskViewModel)ViewModel).DoAddFileCommand(dataPath, null, "file");
                }

                if (!string.IsNullOrEmpty(result))
                {
                    new AlertDialog.Builder(this).SetTitle(Resources.GetString(Resource.String.error)).SetMessage(result).SetPositiveButton("OK", (sender, args) =>
                    {
                    }).Show();
                }
            }
        }

        #region Options panel

        /// <summary>
        /// Builds the action-bar items from the view model's type. Nothing custom is added while
        /// loading. Archivable models get restore or archive, savable tasks get apply, and a
        /// NewTaskViewModel gets cancel. Clicks are wired on each item's action view, each running
        /// a view-model command and then setting the slide-left transition. Because
        /// NotifyVmOnPropertyChanged invalidates the menu, this runs again after loading ends and
        /// whenever Validated flips.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            var loadingStatus = ViewModel as ILoadingStatus;
            if (loadingStatus != null && loadingStatus.IsLoading)
            {
                return base.OnCreateOptionsMenu(menu);
            }

            if (ViewModel is IArchivableViewModel)
            {
                var vm = ViewModel as IArchivableViewModel;

                if (vm.IsArchive)
                {
                    MenuInflater.Inflate(Resource.Menu.menu_restore_task_options, menu);

                    var menuItemActionView = menu.FindItem(Resource.Id.menu_ok).ActionView;
                    var ivOkItem = menuItemActionView.FindViewById<TextView>(Resource.Id.menu_option);
                    ivOkItem.SetTypeface(TypefaceCache.GetTypeface(), TypefaceStyle.Bold);

                    menuItemActionView.Click += (sender, args) =>
                    {
                        vm.ExtractFromArchiveCommand.Execute(null);
                        OverridePendingTransition(Resource.Animation.slide_left_in, Resource.Animation.slide_left_out);
                    };
                }
                else
                {
                    MenuInflater.Inflate(Resource.Menu.menu_move_task_options, menu);
                    var menuItemActionView = menu.FindItem(Resource.Id.menu_ok).ActionView;
                    var ivOkItem = menuItemActionView.FindViewById<TextView>(Resource.Id.menu_option);
                    ivOkItem.SetTypeface(TypefaceCache.GetTypeface(), TypefaceStyle.Bold);

                    menuItemActionView.Click += (sender, args) =>
                    {
                        vm.ArchiveCommand.Execute(null);
                        OverridePendingTransition(Resource.Animation.slide_left_in, Resource.Animation.slide_left_out);
                    };
                }

            }
            else
            {
                var vm = ViewModel as ISavableTask;
                if (vm != null)
                {
                    MenuInflater.Inflate(Resource.Menu.menu_move_apply_options, menu);

                    var itemApply = menu.FindItem(Resource.Id.menu_apply);
                    var menuItemActionView = itemApply.ActionView;
                    // Both the item and its custom action view follow Validated, so the apply view
                    // cannot be clicked while the task is not valid.
                    itemApply.SetEnabled(vm.Validated);
                    menuItemActionView.Enabled = vm.Validated;
                    var ivOkItem = menuItemActionView.FindViewById<TextView>(Resource.Id.menu_option_apply);
                    ivOkItem.SetTypeface(TypefaceCache.GetTypeface(), TypefaceStyle.Bold);

                    menuItemActionView.Click += (sender, args) =>
                    {
                        vm.OkCommand.Execute(null);
                        OverridePendingTransition(Resource.Animation.slide_left_in, Resource.Animation.slide_left_out);
                    };
                }
                else
                {
                    if (ViewModel is NewTaskViewModel)
                    {
                        MenuInflater.Inflate(Resource.Menu.menu_move_cancel_options, menu);

                        var menuItemActionView = menu.FindItem(Resource.Id.menu_cancel).ActionView;
                        var ivCancelItem = menuItemActionView.FindViewById<TextView>(Resource.Id.menu_option_cancel);
                        ivCancelItem.SetTypeface(TypefaceCache.GetTypeface(), TypefaceStyle.Bold);

                        // Cancelling a new task first awaits deletion of its attached files, then
                        // applies the transition.
                        menuItemActionView.Click += async (sender, args) =>
                        {
                            await ((BaseTaskViewModel)ViewModel)?.DeleteFilesCommand.ExecuteAsync();

                            OverridePendingTransition(Resource.Animation.slide_left_in, Resource.Animation.slide_left_out);
                        };
                    }
                }
            }

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                #region Panel
                // The home-as-up arrow enabled in OnViewModelSet closes the screen through the
                // view model, which must be a BaseTaskViewModel for this cast.
                case Android.Resource.Id.Home:

                    ((BaseTaskViewModel) ViewModel).CloseCommand.Execute(null);
                    OverridePendingTransition(Resource.Animation.slide_left_in, Resource.Animation.slide_left_out);

                    return true;

                #endregion
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        #endregion

        /// <summary>
        /// A view model that implements IDisposable is disposed when the activity is destroyed,
        /// before the base teardown runs.
        /// </summary>
        protected override void OnDestroy()
        {
            if (ViewModel is IDisposable)
            {
                (ViewModel as IDisposable).Dispose();
            }

            base.OnDestroy();
        }

        #region Constants

        /// <summary>
        /// Request codes passed to StartActivityForResult. OnActivityResult tests PICK_GEOLOCATION
        /// on its own. Photo, audio, video and file results, and results with no data from any
        /// request, share the path-based upload.
        /// </summary>
        private const int PICK_PHOTO = 1;
        private const int PICK_AUDIO = 2;
        private const int PICK_VIDEO = 3;
        private const int PICK_FILE = 4;
        private const int PICK_GEOLOCATION = 5;
        private LinearLayout _executorsLinearLayout;
        private LinearLayout _linearLayoutExecutors;

        #endregion
    }
}
