/*
 * Profile screen for a contact, built on BaseProfileView with a typed view model. After the layout
 * is inflated, tapping the phone opens the dialer and tapping the email opens a mail composer.
 * Tapping the pencil opens a rename dialog whose OK button writes the new name back to the view
 * model and runs its rename command. Each handler is wired only when its view exists in the
 * layout.
 */
using Android.App;
using Android.App.Usage;
using Android.Content;
using Android.Net;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using MvvmCross.Core.ViewModels;
using Galtetec.Core.ViewModels;
using Galtetec.Core.ViewModels.Base;
using Android.Text;

namespace Galtetec.Droid.Views
{
    [Activity(Label = "ContactProfile", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    [MetaData("android.support.PARENT_ACTIVITY", Value = "com.galtetec.HomeView")]
    public class ContactProfileView : BaseProfileView
    {
        /// <summary>
        /// Hides the base property behind a typed cast, so a view model of any other type throws
        /// InvalidCastException when read.
        /// </summary>
        public new ContactProfileViewModel ViewModel
        {
            get { return (ContactProfileViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            SetContentView(Resource.Layout.ContactProfileView);

            ActionBar.SetDisplayShowHomeEnabled(false);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            TextView textViewPhone = FindViewById<TextView>(Resource.Id.textViewPhone);
            if (textViewPhone != null)
            {
                textViewPhone.Click += (sender, args) =>
                {
                    var viewModel = ViewModel;
                    if (viewModel != null)
                    {
                        // ActionDial only fills the number into the dialer. No call starts without
                        // the user, and no call permission is needed.
                        var callIntent = new Intent(Intent.ActionDial);
                        callIntent.SetData(Android.Net.Uri.Parse("tel:" + viewModel.Phone));
                        StartActivity(callIntent);
                    }
                };
            }
            TextView textViewEmail = FindViewById<TextView>(Resource.Id.textViewEmail);
            if (textViewEmail != null)
            {
                textViewEmail.Click += (sender, args) =>
                {
                    var viewModel = ViewModel;
                    if (viewModel != null)
                    {
                        // FromParts encodes the address into a mailto URI, and ActionSendto offers
                        // only apps that handle that scheme.
                        var emailIntent = new Intent(Intent.ActionSendto, Android.Net.Uri.FromParts("mailto", 
					   viewModel.Email, null));
						StartActivity(emailIntent);
                    }

                };

	        }
            ImageView imageViewPencil = FindViewById<ImageView>(Resource.Id.imageViewPencil);
            if (imageViewPencil != null)
            {
                imageViewPencil.Click += (sender, args) =>
                {
                    var builder = new AlertDialog.Builder(this);
                    builder.SetTitle(Resources.GetString(Resource.String.change_name));
                    var input = new EditText(this);
                    builder.SetView(input);
                    input.SetSingleLine(true);
                    input.InputType = InputTypes.ClassText | InputTypes.TextFlagCapSentences | InputTypes.TextVariationPersonName;
                    // The current name is prefilled with the cursor at its end. An empty name
                    // leaves the selection alone.
                    input.Text = ViewModel.UserName;
                    if (!string.IsNullOrEmpty(input.Text))
                        input.SetSelection(input.Text.Length);

                    builder.SetPositiveButton("OK", (o, eventArgs) =>
                            {
                                ViewModel.UserName = input.Text;
                                ViewModel.DoRenameCommand();
                            });

                    builder.SetNegativeButton(Resources.GetString(Resource.String.cancel), (o, eventArgs) =>
                            {
                            });

                    AlertDialog dialog = builder.Create();

                    // Attached after the prefill, so it reacts only to the user's edits, which
                    // come after Show has created the dialog's buttons. A blank or whitespace-only
                    // name disables OK.
                    input.TextChanged += (o, eventArgs) =>
                    {
                        dialog.GetButton((int)DialogButtonType.Positive).Enabled =
                            !string.IsNullOrWhiteSpace(input.Text);
                    };

                    input.FocusChange += (o, eventArgs) =>
                    {
                        // Keeps the soft keyboard up whenever the input's focus changes.
                        dialog.Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
                    };

                    dialog.Show();
                };
            }
        }
    }
}
