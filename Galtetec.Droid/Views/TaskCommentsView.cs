/*
 * A portrait activity for a task's comments, with Up navigation to the home activity declared in
 * its metadata. When the view model is set, it plays a slide-in-from-right transition, loads its
 * layout, and sets up the action bar. That covers the Up arrow, a condensed title font, the title
 * string and the icon.
 */
using Android.OS;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Views;
using Galtetec.Core.ViewModels;
using Galtetec.Droid.Views.Fragments;

namespace Galtetec.Droid.Views
{

    [Activity(Label = "Galtetec", ScreenOrientation = ScreenOrientation.Portrait)]
    [MetaData("android.support.PARENT_ACTIVITY",
           Value = "com.galtetec.HomeView")]
    public class TaskCommentsView : BaseView
    {
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
            SetContentView(Resource.Layout.TaskCommentsView);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            ActionBar.SetDisplayShowHomeEnabled(false);

            // GetIdentifier returns 0 when the platform has no such id. In that case nothing is
            // found and actionBarTitle is null.
            var actionBarTitleId = Resources.GetIdentifier("action_bar_title", "id", "android");
            var actionBarTitle = FindViewById<TextView>(actionBarTitleId);
            var typeFace = Typeface.CreateFromAsset(ApplicationContext.Assets, "fonts/RobotoCondensed-Regular.ttf");
            // Bold condensed title to match the other screens, where the platform has that view.
            actionBarTitle?.SetTypeface(typeFace, TypefaceStyle.Bold);

            ActionBar.Title = Resources.GetString(Resource.String.UserTaskViewTitle);
            ActionBar.SetIcon(Resource.Drawable.icon128x128);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    // Up goes to the parent activity named in the metadata. The result of the base
                    // call is still returned for every item.
                    NavUtils.NavigateUpFromSameTask(this);
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        
	}
}
