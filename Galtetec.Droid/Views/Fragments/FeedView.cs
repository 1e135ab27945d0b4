/*
 * Shows the event feed as a bound list in the content frame of the HomeViewModel host, with
 * pull-to-refresh. A pull awaits FeedViewModel.LoadEvents, shows any returned error message as a
 * long toast, then stops the spinner.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Support.V4;
using Galtetec.Core.ViewModels;
using Galtetec.Core.ViewModels.Feed;
using Galtetec.Droid.Views.Adapters;

namespace Galtetec.Droid.Views.Fragments
{
    [MvxFragment(typeof(HomeViewModel), Resource.Id.content_frame, true)]
    [Register("FeedView")]
    public class FeedView : MvxFragment
    {
		public FeedView()
		{
			// The fragment instance survives configuration changes, so only its view is rebuilt
			// through OnCreateView.
			RetainInstance = true;
		}

        private SwipeRefreshLayout _swipeRefreshLayout;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			HasOptionsMenu = true;
			base.OnCreateView(inflater, container, savedInstanceState);
			// Inflated through the binding inflater so the layout's bindings attach to this
			// fragment's binding context.
			var view = this.BindingInflate(Resource.Layout.FeedView, null);  
			var listView = view.FindViewById<MvxListView>(Resource.Id.feedList);
			// The feed list has no swipe editing, so refresh is never turned off here.
			listView.Adapter = new FeedMvxAdapter(Activity, (IMvxAndroidBindingContext)BindingContext);

			_swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swiperefresh);
			_swipeRefreshLayout.Refresh += SwipeRefreshLayoutOnRefresh;
		
			return view;
		}

		/// <summary>
		/// The fragment's ViewModel is cast to FeedViewModel, so this handler relies on the feed
		/// view model being the one bound here.
		/// </summary>
		private async void SwipeRefreshLayoutOnRefresh(object sender, EventArgs e)
		{
			// An error comes back as a message string; null or empty means success. The spinner
			// always stops.
			var error = await ((FeedViewModel)ViewModel).LoadEvents();
            if(!string.IsNullOrEmpty(error))
                Toast.MakeText(Context, error, ToastLength.Long).Show();
			_swipeRefreshLayout.Refreshing = false;

		}
	}
}
