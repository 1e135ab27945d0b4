/*
 * Shows a rejected task by setting the rejected-task layout before BaseTaskView's view-model setup
 * runs. The screen is locked to portrait, and the home view is declared as its parent for Up
 * navigation.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using MvvmCross.Droid.Views;
using Galtetec.Droid.Helpers;
using MvvmCross.Binding.BindingContext;

namespace Galtetec.Droid.Views
{
    [Activity(Label = "Galtetec", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    [MetaData("android.support.PARENT_ACTIVITY", Value = "com.galtetec.HomeView")]
    public class RejectTaskView : BaseTaskView
    {
        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.view_task_in_rejected);

            base.OnViewModelSet();
        }
    }
}
