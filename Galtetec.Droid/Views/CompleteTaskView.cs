/*
 * Defines a portrait-only activity for completing a task. It puts the CompleteTask layout on
 * screen and leaves the rest of its setup to BaseTaskView.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using Plugin.CurrentActivity;
using Android.Content.Res;
using Android.OS;
using MvvmCross.Platform;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels.Base;
using Galtetec.Droid.Controls;
using MvvmCross.Platform.WeakSubscription;

namespace Galtetec.Droid.Views
{
	/// <summary>
	/// The parent-activity meta-data makes the Up button return to HomeView, and portrait
	/// orientation is fixed for the whole screen.
	/// </summary>
	[Activity(Label = "Galtetec", ScreenOrientation = ScreenOrientation.Portrait)]
	[MetaData("android.support.PARENT_ACTIVITY", Value = "com.galtetec.HomeView")]
	public class CompleteTaskView : BaseTaskView
	{
		protected override void OnViewModelSet()
		{
			// Set before the base call so BaseTaskView works on the CompleteTask layout.
			SetContentView(Resource.Layout.CompleteTask);
			base.OnViewModelSet();
		}
	}
}
