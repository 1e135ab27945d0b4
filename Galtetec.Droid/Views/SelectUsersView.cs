/*
 * Screen for choosing users, bound through MvvmCross to a SelectUsersViewModel. OnCreate sets the
 * layout, styles the action bar, and gives the users list an adapter built on the activity's
 * binding context. It also lets an edit icon rename the group through a dialog that writes
 * ViewModel.Title. The add item in the action bar opens a popup whose choices either start the
 * system contact picker or show a name-and-phone dialog; both paths add a user through HomeView or
 * HomeViewModel and then reload the view model's data. Up closes the view model, and OnDestroy
 * disposes it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using MvvmCross.Droid.Views;
using Galtetec.Core.ViewModels.Contacts;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Text;
using Android.Widget;
using Galtetec.Core.ViewModels;
using Android.Views;
using Galtetec.Droid.Helpers;

namespace Galtetec.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class SelectUsersView : MvxActivity
    {
        /// <summary>
        /// Typed access to the bound view model; a view model of another type throws on the cast.
        /// </summary>
        public new SelectUsersViewModel ViewModel
        {
            get { return (SelectUsersViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.View_SelectUsers);

            OverridePendingTransition(Resource.Animation.grow_from_middle_users, Resource.Animation.shrink_to_middle_users);

            // Platform action bar title looked up by name to apply the condensed font.
            int titleId = Resources.GetIdentifier("action_bar_title", "id", "android");
            TextView textView = FindViewById<TextView>(titleId);
            Typeface tf = Typeface.CreateFromAsset(this.ApplicationContext.Assets, "fonts/RobotoCondensed-Regular.ttf");
            textView?.SetTypeface(tf, TypefaceStyle.Bold);

            ActionBar.Title = Resources.GetString(Resource.String.SelectUsers);

            ActionBar.SetDisplayShowHomeEnabled(false);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            // The adapter is built on the activity's binding context so that MvvmCross binds each
            // list row. The cast expects BindingContext to be an Android binding context.
            FindViewById<MvvmCross.Binding.Droid.Views.MvxListView>(Resource.Id.ListViewUsers).Adapter = new MvvmCross.Binding.Droid.Views.MvxAdapter(this, (MvvmCross.Binding.Droid.BindingContext.IMvxAndroidBindingContext)BindingContext);

            ImageView editGroupName = FindViewById<ImageView>(Resource.Id.editGroupName);
            // The rename icon may be missing from the layout; in that case the group name cannot
            // be edited from this screen.
            if (editGroupName != null)
            {
                editGroupName.Click += (sender, args) =>
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle(Resources.GetString(Resource.String.GroupName));

                    // Set up the input
                    EditText input = new EditText(this);
                    builder.SetView(input);

                    input.SetSingleLine(true);
                    input.InputType = InputTypes.ClassText | InputTypes.TextFlagCapSentences | InputTypes.TextVariationPersonName;
                    // The field is prefilled with the current title, and the cursor is moved to
                    // its end. That move is skipped when the title is null or empty.
                    input.Text = ViewModel.Title;
                    if (!string.IsNullOrEmpty(input.Text))
                    {
                        input.SetSelection(input.Text.Length);
                    }

                    // Set up the buttons
                    builder.SetPositiveButton("OK", (o, eventArgs) =>
                    {
                        // The title changes only on OK; Cancel leaves ViewModel.Title as it was.
                        ViewModel.Title = input.Text;
                    });
                    builder.SetNegativeButton(Resources.GetString(Resource.String.Cancel), (o, eventArgs) => { });

                    // The dialog is created before the text listener is attached so the listener
                    // can reach its OK button. The listener fires only on edits, which come after
                    // Show.
                    var dialog = builder.Create();

                    // Blank or whitespace-only names disable OK; the button stays enabled until
                    // the first edit.
                    input.TextChanged += (o, eventArgs) =>
                    {
                        dialog.GetButton((int)DialogButtonType.Positive).Enabled = !string.IsNullOrWhiteSpace(input.Text);
                    };

                    // Источник: https://issuetracker.google.com/issues/36991688
                    input.FocusChange += (o, eventArgs) =>
                    {
                        // Необходимо, чтобы при открытии клавиатура всегда показывалась,
                        // только в этом случае при выведении списка контактов клавиатура будет показана
                        dialog.Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
                    };

                    // Shown last, once every listener is attached.
                    dialog.Show();
                };
            }

        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int id = item.ItemId;
            // Up closes through the view model and returns true, so the base class does not handle
            // the event as well.
            if (id == Android.Resource.Id.Home)
            {
                ViewModel.Close();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_picking_of_users, menu);
            var item = menu.FindItem(Resource.Id.action_add);
            var actionView = item.ActionView;
            // Styles the text inside the add item's custom action view with the shared bold
            // typeface. This relies on the menu giving the item an action view that contains
            // action_text.
            actionView.FindViewById<TextView>(Resource.Id.action_text).SetTypeface(TypefaceCache.GetTypeface(), TypefaceStyle.Bold);
            actionView.Click += (object sender, System.EventArgs args) =>
            {
                // Each tap builds a new popup anchored to the action view.
                PopupMenu popupMenu = new PopupMenu(this, actionView);
                popupMenu.Inflate(Resource.Menu.menu_popup);

                popupMenu.Show();
                // The handler is attached after Show; it is still in place before any item can be
                // tapped.
                popupMenu.MenuItemClick += MenuOnMenuItemClick;

            };

            return base.OnCreateOptionsMenu(menu);
        }

        void MenuOnMenuItemClick(object sender, PopupMenu.MenuItemClickEventArgs e)
        {

            // The two checks test different item ids, so at most one branch runs for a given
            // click.
            if (e.Item.ItemId == Resource.Id.action_add_from_address_book)
            {
                Intent intent = new Intent(Intent.ActionPick, ContactsContract.CommonDataKinds.Phone.ContentUri);
                // Request code 101 is matched in OnActivityResult to handle the picked contact.
                StartActivityForResult(intent, 101);
            }

            if (e.Item.ItemId == Resource.Id.action_add_user)
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle(Resources.GetString(Resource.String.AddingTheUser));

                View userLayout = LayoutInflater.From(this).Inflate(Resource.Layout.Fragment_UserCreate, null);

                EditText inputName = userLayout.FindViewById<EditText>(Resource.Id.userName);
                EditText inputPhone = userLayout.FindViewById<EditText>(Resource.Id.userPhone);

                builder.SetView(userLayout);

                // The user is added through the static HomeViewModel.AddUser, and then this
                // screen's list is reloaded so the new entry appears.
                builder.SetPositiveButton("OK", async (o, eventArgs) =>
                {
                    await HomeViewModel.AddUser(new AddedUser() { Name = inputName.Text, Phone = inputPhone.Text });
                    await ViewModel.LoadData();
                });
                builder.SetNegativeButton(Resources.GetString(Resource.String.Cancel), (o, eventArgs) => { });

                var dialog = builder.Create();
                dialog.Show();

                // GetButton returns the button only after Show, so this must follow dialog.Show().
                var positiveButton = dialog.GetButton((int)DialogButtonType.Positive);
                // OK starts disabled and is turned on only by the text listeners below.
                positiveButton.Enabled = false;

                inputPhone.TextChanged += (o, eventArgs) =>
                {
                    // OK is enabled only when the phone is non-empty and HomeView.ValidatePhone
                    // accepts it.
                    positiveButton.Enabled = HomeView.ValidatePhone(inputPhone.Text) &&
                                                                !string.IsNullOrEmpty(inputPhone.Text);
                };

                // The name does not affect enabling; only a non-empty phone that passes validation
                // enables OK.
                inputName.TextChanged += (o, eventArgs) =>
                {
                    // Repeats the phone check on name edits, so typing a name never enables OK by
                    // itself.
                    positiveButton.Enabled = HomeView.ValidatePhone(inputPhone.Text) &&
                                                                !string.IsNullOrEmpty(inputPhone.Text);
                };
            }
        }

        protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Cancelled picks and other request codes are ignored.
            if ((requestCode == 101) && (resultCode == Result.Ok))
            {
                // HomeView.AddContactFromAddressBookHandler reads the picked phone entry from data
                // and adds it. The list is reloaded only after that call completes.
                await HomeView.AddContactFromAddressBookHandler(data, this);
                await ViewModel.LoadData();
            }

        }

        protected override void OnDestroy()
        {
            // The view model is disposed only if it implements IDisposable.
            if (ViewModel is System.IDisposable)
                (ViewModel as System.IDisposable).Dispose();
            // Disposal happens before the base OnDestroy runs.
            base.OnDestroy();
        }

    }
}
