/*
 * Activity for creating a new task on the shared ContactTask layout, built on EditableTaskView.
 * Once the layout and base setup are in place, it lets the company field wrap over several lines
 * with sentence capitalisation and titles the action bar. It shows an up arrow without the home
 * icon, and puts the cursor in the message field when that field exists.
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
using System;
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
	public class AddTaskView : EditableTaskView
	{
		protected override void OnViewModelSet()
		{
			SetContentView(Resource.Layout.ContactTask);
			base.OnViewModelSet();

			// The company field must exist in the layout, because it is used without a null check,
			// unlike the message field below.
			TextView tv = (TextView)FindViewById<EditText>(Resource.Id.textCompany);
			tv.SetSingleLine(false);
			tv.InputType = InputTypes.ClassText | InputTypes.TextFlagMultiLine | InputTypes.TextFlagCapSentences;

			ActionBar.Title = Resources.GetString(Resource.String.new_task);
			ActionBar.SetDisplayShowHomeEnabled(false);
			ActionBar.SetDisplayHomeAsUpEnabled(true);

			var messageView = FindViewById<EditText>(Resource.Id.textMessage);
			if (messageView != null)
			{
				messageView.RequestFocus();
			}
		}
	}
}
