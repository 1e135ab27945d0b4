/*
 * Shows an in-work task for GenericTaskViewModel, to which it is bound through MvxViewFor. It
 * builds its layout and action bar only once the view model is set. It is locked to portrait, and
 * the Up button navigates to the parent activity declared in its metadata.
 */
using MvvmCross.Droid.Views;
using Android.Support.V4.App;
using Android.Views;
using Android.App;
using Android.OS;
using Android.Content.Res;
using Galtetec.Core.ViewModels;
using MvvmCross.Core.ViewModels;
using System;

namespace Galtetec.Droid.Views
{
    [Activity(Label = "Galtetec", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    [MetaData("android.support.PARENT_ACTIVITY", Value = "com.galtetec.HomeView")]
    [MvxViewFor(typeof(GenericTaskViewModel))]
    public class MyTaskView : MvxActivity
    {
        /// <summary>
        /// The layout is set here rather than in OnCreate, so the view model already exists when
        /// the view's bindings are created.
        /// </summary>
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_still);

            SetContentView(Resource.Layout.view_task_in_my);

            ActionBar.SetDisplayHomeAsUpEnabled(true);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.Title = Resources.GetString(Resource.String.Tasks_InWorkTitle);
            ActionBar.SetIcon(Resource.Drawable.white_icon);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int id = item.ItemId;
            if (id == Android.Resource.Id.Home)
            {
                // NavUtils goes to the PARENT_ACTIVITY named in the metadata; the base handler
                // still runs afterwards, and its result is returned.
                NavUtils.NavigateUpFromSameTask(this);
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
        }
    }
}
