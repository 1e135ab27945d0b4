/*
 * Shows a list bound to ExecutorsViewModel and lets the user add entries to it in three ways, all
 * started from a custom action-bar button. That button opens a popup with these choices: pick a
 * phone number from the device contacts, type a name and phone number, or create a group. A pick
 * returns through OnActivityResult under request code 101 and goes to HomeView's address-book
 * handler. A typed contact goes to HomeViewModel.AddUser and the list is then reloaded. A new
 * group goes to HomeViewModel.AddGroup and the screen then closes. A one-time tutorial overlay is
 * dismissed by touch, and that choice is remembered in shared preferences.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Views;
using Galtetec.Core.ViewModels;
using Galtetec.Core.ViewModels.Contacts;
using MvvmCross.Binding.Droid.Views;
using Android.Provider;
using Android.Graphics;
using Android.Content;
using Android.Content.PM;
using Android.Views;

namespace Galtetec.Droid.Views
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait)]
	public class ExecutorsView : MvxActivity
	{
		/// <summary>
		/// Created only when the layout contains the tutorial image; the touch handler below uses
		/// the same instance to record the dismissal.
		/// </summary>
		private DroidSharedPreferenceManager _sharedPref;

		/// <summary>
		/// Typed access to the MvvmCross view model; the getter's cast throws if a view model of
		/// another type is bound.
		/// </summary>
		public new ExecutorsViewModel ViewModel
		{
			get { return (ExecutorsViewModel)base.ViewModel; }
			set { base.ViewModel = value; }
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.view_executors);
            // Requests a slide-out-right animation when switching into this activity.
            this.OverridePendingTransition(Resource.Animation.nothing, Resource.Animation.Slide_Out_Right);

			// The platform action-bar title view is looked up by its resource name; where the theme
			// has no such view, the title keeps its default font.
			int actionBarTitleId = Resources.GetIdentifier("action_bar_title", "id", "android");
			var textView = FindViewById<TextView>(actionBarTitleId);
			Typeface font = Typeface.CreateFromAsset(ApplicationContext.Assets, "fonts/RobotoCondensed-Regular.ttf");
			textView?.SetTypeface(font, TypefaceStyle.Bold);

			ActionBar.Title = Resources.GetString(Resource.String.ExecutorsTitle);
			ActionBar.SetDisplayShowHomeEnabled(false);
			ActionBar.SetDisplayHomeAsUpEnabled(true);

			var listView = FindViewById<MvxListView>(Resource.Id.listView);
			// Giving the adapter the activity's binding context lets each row be inflated and
			// bound through MvvmCross; the cast assumes that context is an Android binding
			// context.
			listView.Adapter = new MvxAdapter(this, (MvvmCross.Binding.Droid.BindingContext.IMvxAndroidBindingContext)BindingContext);

			var imageViewAddContactTutorial = FindViewById<ImageView>(Resource.Id.imageViewAddContactTutorial);
			if (imageViewAddContactTutorial != null)
			{
				_sharedPref = new DroidSharedPreferenceManager(ApplicationContext);
				// A stored 1 means the tutorial was dismissed before; any other value, including
				// an unset key, shows the image again.
				if (_sharedPref.ReadInt("AddContactTutorialInsideTaskShown") == 1)
				{
					imageViewAddContactTutorial.Visibility = Android.Views.ViewStates.Gone;
					// Clearing the bitmap as well as hiding the view means the tutorial drawable
					// is not kept attached while it is hidden.
					imageViewAddContactTutorial.SetImageBitmap(null);
				}
				else
				{
					imageViewAddContactTutorial.SetImageResource(Resource.Drawable.tutorial_add_contact);
				}

				imageViewAddContactTutorial.Touch += (sender, args) =>
				{
					// Acting on the Down action alone hides the overlay on first contact, stores
					// the flag so it stays hidden on later launches, and marks the touch handled
					// so it is not passed on.
					if (args.Event.Action == MotionEventActions.Down)
					{
						imageViewAddContactTutorial.Visibility = Android.Views.ViewStates.Gone;
						_sharedPref.WriteInt("AddContactTutorialInsideTaskShown", 1);
						imageViewAddContactTutorial.SetImageBitmap(null);
						args.Handled = true;
					}
				};
			}
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			int id = item.ItemId;
			if (id == Android.Resource.Id.Home)
			{
				// The Up arrow closes through the view model rather than finishing the activity
				// directly; returning true stops the base class handling the same item.
				ViewModel.Close();
				return true;
			}

			return base.OnOptionsItemSelected(item);
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.add_contact, menu);

			IMenuItem item = menu.FindItem(Resource.Id.action_add_contact);
			View v = item.ActionView;
			// The add item uses a custom action view, so its label font and click handler are set
			// here; the code assumes add_contact defines that item and its text view.
			v.FindViewById<TextView>(Resource.Id.textAddContact).SetTypeface(Helpers.TypefaceCache.GetTypeface(), TypefaceStyle.Bold);
			v.Click += (sender, args) =>
			{
				// A new popup is built on every tap, so the menu resource and item visibility
				// follow ShowGroups and ShowPeople as they are at that moment.
				var popup = new PopupMenu(this, v);
				if (ViewModel.ShowGroups)
				{
					popup.Inflate(Resource.Menu.add_contact_menu_executors_all);
				}
				else
				{
					popup.Inflate(Resource.Menu.add_contact_menu_executors_people);
				}

				// Each lookup is null-checked, so a menu resource that lacks one of these ids is
				// skipped instead of throwing.
				IMenuItem popupItem = popup.Menu.FindItem(Resource.Id.contacts);
				if (popupItem != null)
					popupItem.SetVisible(ViewModel.ShowPeople);

				popupItem = popup.Menu.FindItem(Resource.Id.new_tel);
				if (popupItem != null)
					popupItem.SetVisible(ViewModel.ShowPeople);

				popupItem = popup.Menu.FindItem(Resource.Id.new_group);
				if (popupItem != null)
					popupItem.SetVisible(ViewModel.ShowGroups);

				popup.Show();
				popup.MenuItemClick += MenuOnMenuItemClick;
			};
			return base.OnCreateOptionsMenu(menu);
		}

		private void MenuOnMenuItemClick(object sender, PopupMenu.MenuItemClickEventArgs e)
		{
			if (e.Item.ItemId == Resource.Id.contacts)
			{
				var intent = new Intent(Intent.ActionPick, ContactsContract.CommonDataKinds.Phone.ContentUri);
				// Request code 101 must match the check in OnActivityResult, which hands the
				// picked phone row to HomeView's handler.
				StartActivityForResult(intent, 101);
			}
			else if (e.Item.ItemId == Resource.Id.new_tel)
			{
				var builder = new AlertDialog.Builder(this);
				builder.SetTitle(Resources.GetString(Resource.String.Contacts_Add_New_TelTitle));
				LayoutInflater li = (LayoutInflater)GetSystemService(Context.LayoutInflaterService);

				var layout = li.Inflate(Resource.Layout.input_layout_name_phone, null);
				EditText inputName = layout.FindViewById<EditText>(Resource.Id.editTextName);
				EditText inputPhone = layout.FindViewById<EditText>(Resource.Id.edittextPhone);

				builder.SetView(layout);
				builder.SetPositiveButton("OK", async (o, eventArgs) =>
				{
					// The user is added through a static HomeViewModel call, and the list is
					// reloaded afterwards so the new entry appears here.
					await HomeViewModel.AddUser(new AddedUser { Name = inputName.Text, Phone = inputPhone.Text });
					await ViewModel.LoadData();
				});
				builder.SetNegativeButton(Resources.GetString(Resource.String.ButtonCancel), (o, eventArgs) =>
				{
				});

				var dialog = builder.Create();
				dialog.Show();

				// The buttons are read only after Show because an AlertDialog creates them when it
				// is shown; OK starts disabled so an empty phone number cannot be submitted.
				var positiveButton = dialog.GetButton((int)DialogButtonType.Positive);
				positiveButton.Enabled = false;
				inputPhone.TextChanged += (o, eventArgs) =>
				{
					// OK is enabled only when the phone text is non-empty and passes
					// HomeView.ValidatePhone; name edits re-run this same phone check.
					positiveButton.Enabled = HomeView.ValidatePhone(inputPhone.Text) && inputPhone.Text.Length > 0;
				};
				inputName.TextChanged += (o, eventArgs) =>
				{
					positiveButton.Enabled = HomeView.ValidatePhone(inputPhone.Text) && inputPhone.Text.Length > 0;
				};
			}
			else if (e.Item.ItemId == Resource.Id.new_group)
			{
				AlertDialog.Builder builder = new AlertDialog.Builder(this);

				builder.SetTitle(Resources.GetString(Resource.String.Contacts_Add_New_GroupTitle));
				var input = new EditText(this);
				builder.SetView(input);
				input.SetSingleLine(true);
				input.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagCapSentences |
				                  Android.Text.InputTypes.TextVariationPersonName;

				builder.SetPositiveButton("OK", async (o, eventArgs) =>
				{
					await HomeViewModel.AddGroup(input.Text, true, true);
					// After the group is added, the whole screen closes instead of reloading the
					// list.
					ViewModel.Close();
				});

				builder.SetNegativeButton(Resources.GetString(Resource.String.ButtonCancel), (o, eventArgs) => { });

				var dialog = builder.Create();
				dialog.Show();

				var positiveButton = dialog.GetButton((int)DialogButtonType.Positive);
				positiveButton.Enabled = false;
				input.TextChanged += (o, eventArgs) =>
				{
					// Whitespace-only or empty group names keep OK disabled.
					positiveButton.Enabled = !string.IsNullOrWhiteSpace(input.Text);
				};
				input.FocusChange += (o, eventArgs) =>
				{
					// Any focus change on the name field requests that the soft keyboard be kept
					// visible for the dialog.
					dialog.Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
				};
			}
		}

		protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			// Only successful results for request 101 are handled; cancelled picks and other
			// request codes are ignored after the base call.
			if (requestCode == 101 && resultCode == Result.Ok)
			{
				await HomeView.AddContactFromAddressBookHandler(data, this);
			}
		}

		protected override void OnDestroy()
		{
			// A disposable view model is disposed before the base teardown runs.
			if (base.ViewModel is IDisposable)
			{
				(base.ViewModel as IDisposable).Dispose();
			}

			base.OnDestroy();
		}
	}
}
