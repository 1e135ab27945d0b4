/*
 * Activity for creating a new task on the ContactTask layout through EditableTaskView. Unlike
 * AddTaskView, it keeps the company field as the layout defines it and shows the home icon beside
 * the up arrow. It then focuses the message field when the layout has one.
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
using Android.Widget;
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

namespace Galtetec.Droid.Views
{
	[Activity(Label = "Galtetec", ScreenOrientation = ScreenOrientation.Portrait)]
	[MetaData("android.support.PARENT_ACTIVITY", Value = "com.galtetec.HomeView")]
	public class AddUserTaskView : EditableTaskView
	{
		protected override void OnViewModelSet()
		{
			// The layout is set before the base call, so the lookups below run against this
			// content.
			SetContentView(Resource.Layout.ContactTask);
			base.OnViewModelSet();

			ActionBar.Title = Resources.GetString(Resource.String.new_task);
			ActionBar.SetDisplayShowHomeEnabled(true);
			ActionBar.SetDisplayHomeAsUpEnabled(true);
			// Skipped if no home ImageView is found. The padding is 10 px on the left and 5 px on
			// the right.
			FindViewById<ImageView>(Android.Resource.Id.Home)?.SetPadding(10, 0, 5, 0);

			var textView = FindViewById<EditText>(Resource.Id.textMessage);
			if (textView != null)
			{
				textView.RequestFocus();
			}
		}
	}
}
