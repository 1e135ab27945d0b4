/*
 * Shows the countries list screen. On creation it loads the layout, plays a slide-in transition,
 * sets the action bar title and up arrow, and gives the list an MvvmCross adapter built on the
 * activity's binding context. Pressing the up arrow closes the view model instead of taking the
 * default path.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using MvvmCross.Droid.Views;
using Galtetec.Core.ViewModels.Contacts;

namespace Galtetec.Droid.Views
{
    using MvvmCross.Binding.Droid.BindingContext;
    using MvvmCross.Binding.Droid.Views;

    [Activity]
    public class CountriesView : MvxActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.View_Countries);

            OverridePendingTransition(Resource.Animation.trans_left_in, Resource.Animation.trans_left_out);

            ActionBar.Title = Resources.GetString(Resource.String.Countries);

            ActionBar.SetDisplayShowHomeEnabled(false);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            FindViewById<MvxListView>(Resource.Id.ListViewCountries).Adapter = new MvxAdapter(this, (IMvxAndroidBindingContext)BindingContext);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int id = item.ItemId;
            // The action bar reports its up arrow with Android.Resource.Id.Home. Returning true
            // marks the item as handled, so the base class never sees it.
            if (id == Android.Resource.Id.Home)
            {
                (ViewModel as CountriesViewModel).Close();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
