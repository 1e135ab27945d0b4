/*
 * Activity for completing a task, using the CompleteMyTask layout through EditableTaskView. Once
 * the layout and base setup are in place, both the message field and the company field are
 * switched from single-line to wrapping text input with sentence capitalisation.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels;
using Galtetec.Droid.Helpers;
using MvvmCross.Binding.Droid.Views;
using Galtetec.Droid.Controls;
using Galtetec.Droid.Views.Adapters;
using Galtetec.Core.ViewModels.Base;
using Android.Text;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Widget;
using Plugin.CurrentActivity;
using Android.Media;
using MvvmCross.Platform;

namespace Galtetec.Droid.Views
{
	[Activity(Label = "Galtetec", ScreenOrientation = ScreenOrientation.Portrait)]
	[MetaData("android.support.PARENT_ACTIVITY", Value = "com.galtetec.HomeView")]
	public class CompleteMyTaskView : EditableTaskView
	{
		protected override void OnViewModelSet()
		{
			SetContentView(Resource.Layout.CompleteMyTask);
			base.OnViewModelSet();

			// Both fields must exist in CompleteMyTask. These lookups have no null checks, so a
			// missing id throws when the view model is set.
			TextView messageView = (TextView)FindViewById<EditText>(Resource.Id.textMessage);
			messageView.SetSingleLine(false);
			messageView.InputType = InputTypes.ClassText | InputTypes.TextFlagMultiLine | InputTypes.TextFlagCapSentences;

			TextView companyView = (TextView)FindViewById<EditText>(Resource.Id.textCompany);
			companyView.SetSingleLine(false);
			companyView.InputType = InputTypes.ClassText | InputTypes.TextFlagMultiLine | InputTypes.TextFlagCapSentences;

		}
	}
}
