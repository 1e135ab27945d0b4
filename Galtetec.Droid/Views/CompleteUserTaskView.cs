/*
 * Shows the CompleteUserTask layout as a portrait task screen. It then titles the action bar with
 * the task string and replaces the app icon with an Up arrow that leads back to HomeView.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Views.InputMethods;
using Galtetec.Droid.Helpers;
using static Galtetec.Droid.Views.BaseView;
using Android.Support.V4.App;
using Android.Content.PM;

namespace Galtetec.Droid.Views
{
	[Activity(Label = "Galtetec", ScreenOrientation = ScreenOrientation.Portrait)]
	[MetaData("android.support.PARENT_ACTIVITY", Value = "com.galtetec.HomeView")]
	public class CompleteUserTaskView : BaseTaskView
	{
		protected override void OnViewModelSet()
		{
			// Set before the base call; the action bar settings follow it.
			SetContentView(Resource.Layout.CompleteUserTask);
			base.OnViewModelSet();

			// These lines run after the base call, so their values override any action bar
			// settings the base class made.
			ActionBar.Title = Resources.GetString(Resource.String.task);
			ActionBar.SetDisplayShowHomeEnabled(false);
			ActionBar.SetDisplayHomeAsUpEnabled(true);
		}
	}
}
