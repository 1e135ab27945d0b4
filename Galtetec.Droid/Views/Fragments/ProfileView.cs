/*
 * A profile fragment with two flows. Tapping the avatar area opens a chooser between a gallery
 * pick and a camera photo, and the picked image goes to a crop activity for a 256x256 square. The
 * cropped bitmap is then shown, JPEG-encoded into the view model and posted. Tapping the
 * notification-time text opens a time picker with this fragment as its listener, and the picked
 * time is stored in the view model as UTC.
 */
using Android.OS;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Binding.Droid.BindingContext;
using Android.Content;
using System.IO;
using Android.Graphics;
using Android.Text.Format;
using Java.Sql;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Provider;
using MvvmCross.Droid.Support.V4;
using Galtetec.Core.ViewModels;
using Galtetec.Droid.Controls;

namespace Galtetec.Droid.Views.Fragments
{
    [MvxFragment(typeof(HomeViewModel), Resource.Id.content_frame, true)]
    [Register("ProfileView")]
    public class ProfileView : MvxFragment, Android.App.TimePickerDialog.IOnTimeSetListener
    {
        Android.Net.Uri picUri;
        private AQImageView _mvxImageViewAvatar;
      
        /// <summary>
        /// Request codes: the chooser uses PICK_FROM_CAMERA (1) and crop uses CROP_IMAGE (2);
        /// OnActivityResult matches on them.
        /// </summary>
        int SELECT_PHOTO = 1;
        int PIC_CROP = 32;
        private const int TIME_DIALOG_ID = 200;
        private TextView _textViewDailyLocalNotificationTime;

        /// <summary>
        /// This is null when the bound view model is not a ProfileViewModel.
        /// </summary>
        public ProfileViewModel ViewModel
        {
            get { return base.ViewModel as ProfileViewModel; }
        }

        public ProfileView()
        {
            // The retained instance keeps mImageCaptureUri when the activity is re-created while
            // the picker or camera is in front.
            RetainInstance = true;
        }

       
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
			base.OnCreateView(inflater, container, savedInstanceState);
			var view = this.BindingInflate(Resource.Layout.ProfileView, null);
			var linearLayouteAvatar = view.FindViewById(Resource.Id.linearLayoutAvatar);
			_mvxImageViewAvatar = view.FindViewById<AQImageView>(Resource.Id.imageViewAvatar);
			linearLayouteAvatar.Click += LinearLayouteAvatarOnClick;
			_textViewDailyLocalNotificationTime = view.FindViewById<TextView>(Resource.Id.textViewDailyLocalNotificationTime);
			_textViewDailyLocalNotificationTime.Click += (object sender, System.EventArgs args) =>
			{
				// The picker opens at the view model's current time, and this fragment receives
				// OnTimeSet.
				new TimePickerFragment(ViewModel.DailyLocalNotificationsTime, this).Show(Activity.SupportFragmentManager, "timePicker");
			};
			return view;
		}

		private void LinearLayouteAvatarOnClick(object sender, EventArgs eventArgs)
		{

			doTakePhotoAction();
		}

		public override void OnPause()
        {
            base.OnPause();
        }

		/// <summary>
		/// Public Pictures/Galtetec folder, created if missing; the photo file goes in it.
		/// </summary>
		private Java.IO.File createDirectoryForPictures()
		{
			var dir = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(
				Android.OS.Environment.DirectoryPictures), "Galtetec");
			if (!dir.Exists())
			{
				dir.Mkdirs();
			}

			return dir;
		}

		private Android.Net.Uri mImageCaptureUri;
		/// <summary>
		/// This builds a GET_CONTENT image intent and a camera intent that writes to a new file
		/// with a unique GUID name. Both go into one chooser, started under PICK_FROM_CAMERA. The
		/// file URI is kept in a field because a camera given an output file may return no data
		/// URI, and OnActivityResult then falls back to this path.
		/// </summary>
		private void doTakePhotoAction()
		{
			String imageName = "myPhoto_" + System.Guid.NewGuid() + ".jpg";
			mImageCaptureUri = Android.Net.Uri.FromFile(new Java.IO.File(createDirectoryForPictures(), imageName));
			Intent galleryIntent = new Intent();
			galleryIntent.SetType("image/*");
			galleryIntent.PutExtra("return-data", true);
			galleryIntent.SetAction(Intent.ActionGetContent);
			Intent captureIntent = new Intent("android.media.action.IMAGE_CAPTURE");
			captureIntent.PutExtra(MediaStore.ExtraOutput, mImageCaptureUri);
			captureIntent.PutExtra("return-data", false);
			Intent chooser = Intent.CreateChooser(galleryIntent, Resources.GetString(Resource.String.AvatarDescription));
			chooser.PutExtra(Intent.ExtraInitialIntents, new Intent[] { captureIntent });
			try
			{
				StartActivityForResult(chooser, PICK_FROM_CAMERA);
			}
			catch (ActivityNotFoundException e)
			{
				// If no app can handle the chooser, the trace is printed and nothing else happens.
				e.PrintStackTrace();
			}
		}
		private const int PICK_FROM_CAMERA = 1;
		private const int CROP_IMAGE = 2;
		public override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			// A cancelled or failed result is ignored for both request codes.
			if (resultCode != (int)Android.App.Result.Ok)
			{
				return;
			}
			switch (requestCode)
			{
				case PICK_FROM_CAMERA: 
					// The crop activity is asked for a 1:1 aspect, 256x256 output and the bitmap
					// returned in the result.
					Intent intent = new Intent(Activity, typeof(Galtetec.Droid.CropImageUtils.CropImage));
					intent.PutExtra("aspectX", 1);
					intent.PutExtra("aspectY", 1);
					intent.PutExtra("outputX", 256);
					intent.PutExtra("outputY", 256);
					intent.PutExtra("scale", true);
					intent.PutExtra("return-data", true);
					// A gallery pick returns a content URI in data. A camera capture may not, so
					// the saved file's path is passed instead.
					if (data != null && data.Data != null)
					{
						intent.PutExtra("data", data.Data);
					}
					else
						intent.PutExtra("image-path", mImageCaptureUri.Path);
					StartActivityForResult(intent, CROP_IMAGE);
					break;
				case CROP_IMAGE:
					// The crop activity's bitmap comes back in the "data" extra.
					Bitmap result = (Bitmap)data.Extras.GetParcelable("data");
					Activity.FindViewById<ImageView>(Resource.Id.imageViewAvatar).SetImageBitmap(result);
					var viewModel = ViewModel;
					if (viewModel != null)
					{
						var stream = new MemoryStream();
						// The bitmap is encoded as JPEG at quality 100, stored as bytes and then
						// posted.
						result.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
						viewModel.AvatarBitmap = stream.ToArray();
						viewModel.DoPostAvatarCommand();
					}
					break;
			}
		}

        public void OnTimeSet(Android.Widget.TimePicker view, int hourOfDay, int minute)
        {
            // This puts the picked hour and minute on today's date. With no Kind given,
            // ToUniversalTime treats the value as local. For example, 09:30 picked at UTC+2 is
            // stored as 07:30 UTC.
            var newDateTime = new DateTime(
                DateTime.Now.Year,
                DateTime.Now.Month,
                DateTime.Now.Day,
                hourOfDay,
                minute,
                0);

            ViewModel.DailyLocalNotificationsTime = newDateTime.ToUniversalTime();
        }
    }

}
