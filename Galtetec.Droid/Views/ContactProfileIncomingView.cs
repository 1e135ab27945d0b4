/*
 * Profile screen for an incoming contact. BaseProfileView styles the action bar first, then this
 * inflates its own layout and again sets an up arrow without the home icon.
 */
using Android.App;
using Android.Views;
using MvvmCross.Core.ViewModels;
using Galtetec.Core.ViewModels;
using Galtetec.Core.ViewModels.Base;

namespace Galtetec.Droid.Views
{
    [Activity(Label = "ContactProfile", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    [MetaData("android.support.PARENT_ACTIVITY", Value = "com.galtetec.HomeView")]
    public class ContactProfileIncomingView : BaseProfileView
    {
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            SetContentView(Resource.Layout.ContactProfileIncomingView);

            ActionBar.SetDisplayShowHomeEnabled(false);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
        }
    }
}
