/*
 * A fragment that shows the contacts list inside a pull-to-refresh layout. OnCreateView inflates
 * the bound layout and gives the swipe list a contacts adapter that shares the fragment's binding
 * context. It shows a tutorial overlay until the user first touches it, and wires up refresh and
 * the list's edit and selection events. Pull-to-refresh is off while a row is being edited or is
 * selected. A refresh runs a sync, warns when one is still needed, and then turns pulling back on.
 */
using Android.OS;
using Android.Views;
using Android.Content;
using Android.Runtime;
using Android.Widget;
using System;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Support.V4;
using Galtetec.Core.ViewModels;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Platform;
using Galtetec.Core.Services;
using Galtetec.Droid.Views.Adapters;
using Android.App;
using Android.Support.V4.Widget;
using Android.Graphics;
using Galtetec.Core;
using Galtetec.Droid.Controls; 
namespace Galtetec.Droid.Views.Fragments
{
    [MvxFragment(typeof(HomeViewModel), Resource.Id.content_frame, true)]
    [Register("com.galtetec.ContactsView")]
    public class ContactsView : MvxFragment
    {
        private bool _isEdited; 
        public bool IsEdited
		{
            get { return _isEdited; }
            set { _isEdited = value; } 
		}
		private DroidSharedPreferenceManager _sharedPref;
        private SwipeRefreshLayout _swipeRefreshLayout;
		private SwipeMvxListView _list;

        public ContactsView()
        {
            // A retained fragment keeps its instance and fields when the activity is re-created,
            // though OnCreateView still runs again for the new view.
            RetainInstance = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			HasOptionsMenu = true;
			base.OnCreateView(inflater, container, savedInstanceState);
			var view = this.BindingInflate(Resource.Layout.ContactsView, null);  
			_list = view.FindViewById<SwipeMvxListView>(Resource.Id.swipelistview_tasks);

			// The cast throws if the binding context is not an IMvxAndroidBindingContext.
			_list.Adapter = new ContactsMvxAdapter(Activity, (IMvxAndroidBindingContext)BindingContext);
            var imageViewAddContactTutorial = view.FindViewById<ImageView>(Resource.Id.imageViewAddContactTutorial);
            if (imageViewAddContactTutorial != null)
            {
				_sharedPref = new DroidSharedPreferenceManager(Activity.ApplicationContext);
				// A stored 1 means the overlay was dismissed before, so it stays hidden and its
				// image is cleared. Any other value loads the tutorial drawable.
				if (_sharedPref.ReadInt("AddContactTutorialShown") == 1)
				{
					imageViewAddContactTutorial.Visibility = ViewStates.Gone;
					imageViewAddContactTutorial.SetImageBitmap(null);
				}
				else
					imageViewAddContactTutorial.SetImageResource(Resource.Drawable.TutorialContacts);

				// The first touch-down on the overlay hides it for good by writing the flag.
				// Marking the event handled keeps the touch from reaching the views beneath.
				imageViewAddContactTutorial.Touch += (object sender, View.TouchEventArgs args) => 
                {
					if (args.Event.Action == MotionEventActions.Down)
					{ 
						imageViewAddContactTutorial.Visibility = ViewStates.Gone;
						_sharedPref.WriteInt("AddContactTutorialShown", 1);
						imageViewAddContactTutorial.SetImageBitmap(null);
                        args.Handled = true;
                    }
				};
			}

            _swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swiperefresh);
			_swipeRefreshLayout.Refresh += SwipeRefreshLayoutOnRefresh;
			_swipeRefreshLayout.SetBackgroundColor(new Color(16777215)); 
			_swipeRefreshLayout.SetColorScheme(Resource.Color.orange, Resource.Color.green, Resource.Color.red, Resource.Color.blue);

            _list.EditChanged += ListOnEditChanged;
            _list.SelectedChanged += ListOnSelectedChanged; 
			return view;
		}

		private void ListOnSelectedChanged(object sender, EventArgs eventArgs)
		{
            // Pulling works only while no row is selected.
            _swipeRefreshLayout.Enabled = _list.SelectedRowView == null;
        }

		private void ListOnEditChanged(object sender, EventArgs eventArgs)
		{
            // Pulling works only while no row is in edit mode.
            _swipeRefreshLayout.Enabled = _list.EditedView == null;
        }

		/// <summary>
		/// Before the sync starts, this turns off further pulls and leaves edit mode. After the
		/// await, the Context check skips the toast if the fragment has been detached in the
		/// meantime. The spinner then stops and pulling is turned back on.
		/// </summary>
		private async void SwipeRefreshLayoutOnRefresh(object sender, EventArgs eventArgs)
		{

			_swipeRefreshLayout.Enabled = false;
			_list.IsEdited = false;

			await Mvx.Resolve<ISyncService>().Sync(true, false);
  
            if (GaltetecSingletone.NeedSync && Context != null)
			{  
                Toast.MakeText(Context, GetString(Resource.String.SyncErrorPushMessage), ToastLength.Long).Show();
			}
			_swipeRefreshLayout.Refreshing = false;
			_swipeRefreshLayout.Enabled = true;
		}


		public override void OnDestroy()
		{
			// With RetainInstance set, OnDestroy runs when the fragment is really discarded, not
			// on rotation, so the view model is disposed only then.
			var disposable = ViewModel as IDisposable;
			if (disposable != null)
				disposable.Dispose();
			base.OnDestroy();
		}
	}

}
