/*
 * Shows the user's tasks in a swipeable bound list with pull-to-refresh and a one-time tutorial
 * overlay. A pull turns refresh off, clears the list's edit mode, awaits ISyncService.Sync and
 * shows a toast when GaltetecSingletone.NeedSync is still set afterwards. The list's selection and
 * edit events switch pulling on or off. The spinner also follows the static SqlSyncService start
 * and finish events between OnCreateView and OnDestroyView.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Support.V4;
using Galtetec.Core.ViewModels;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Platform;
using Galtetec.Core.Services;
using Galtetec.Droid.Views.Adapters;
using Android.Support.V4.Widget;
using Android.Graphics;
using Galtetec.Core;
using Plugin.CurrentActivity;
using Galtetec.Droid.Controls;
using Android.Runtime;
using MvvmCross.Binding.Droid.Views;

namespace Galtetec.Droid.Views.Fragments
{
    [MvxFragment(typeof(HomeViewModel), Resource.Id.content_frame, true)]
    [Register("TasksView")]
    public class TasksView : MvxFragment
    {
		/// <summary>
		/// Backing field reached only through IsEdited; the refresh handler resets the list's own
		/// IsEdited, not this one.
		/// </summary>
		private bool _isEdited;

        public bool IsEdited
		{
            get { return _isEdited; }
            set { _isEdited = value; } 
		}
		private DroidSharedPreferenceManager _sharedPref;
		private ImageView _imageViewMyTaskTutorial;
        private SwipeRefreshLayout _swipeRefreshLayout;
		private SwipeMvxListView _list;
		private ISyncService _syncService;
		public TasksView()
        {
            RetainInstance = true;
        }
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			HasOptionsMenu = true;
            base.OnCreateView(inflater, container, savedInstanceState);
			var view = this.BindingInflate(Resource.Layout.TasksView, null);  

			_list = view.FindViewById<SwipeMvxListView>(Resource.Id.swipelistview_tasks);

			// Unlike the files and contacts adapters, this adapter also receives the list itself.
			_list.Adapter = new TasksMvxAdapter(Activity, (IMvxAndroidBindingContext)BindingContext, _list);

			// First-run tutorial overlay, controlled by the "MyTaskTutorialShown" preference like
			// the contacts one.
			_imageViewMyTaskTutorial = view.FindViewById<ImageView>(Resource.Id.imageViewMyTasksDescription);
			// Layouts without the overlay skip the preference lookup entirely, leaving _sharedPref
			// null.
			if (_imageViewMyTaskTutorial!=null)
			{
				_sharedPref = new DroidSharedPreferenceManager(Activity.ApplicationContext);
				if (_sharedPref.ReadInt("MyTaskTutorialShown") == 1)
				{
					_imageViewMyTaskTutorial.Visibility = ViewStates.Gone;
					_imageViewMyTaskTutorial.SetImageBitmap(null);
				}
				else
					_imageViewMyTaskTutorial.SetImageResource(Resource.Drawable.TutorialMyTasks);
				
				_imageViewMyTaskTutorial.Touch += (object sender, View.TouchEventArgs args) => 
                {
					// Only the Down action hides the overlay and is consumed; other touch actions
					// are left unhandled.
					if (args.Event.Action == MotionEventActions.Down)
					{
						_imageViewMyTaskTutorial.Visibility = ViewStates.Gone;
						_sharedPref.WriteInt("MyTaskTutorialShown", 1);
						_imageViewMyTaskTutorial.SetImageBitmap(null);
                        args.Handled = true;
                    }
				};
			}
            _swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swiperefresh);
			_swipeRefreshLayout.Refresh += SwipeRefreshLayoutOnRefresh;
			// Alpha is zero (0x00FFFFFF), so the background is transparent.
			_swipeRefreshLayout.SetBackgroundColor(new Color(16777215)); 
			// The spinner cycles through these four colour resources in order.
			_swipeRefreshLayout.SetColorScheme(Resource.Color.orange, Resource.Color.green, Resource.Color.red, Resource.Color.blue);

            _list.EditChanged += ListOnEditChanged;
            _list.SelectedChanged += ListOnSelectedChanged;

            // These static events show the spinner for syncs started anywhere, not just by
            // pulling. OnDestroyView removes the handlers again.
            SqlSyncService.SyncStarted += SqlSyncServiceOnSyncStarted;
            SqlSyncService.SyncFinished += SqlSyncServiceOnSyncFinished;

			return view;
		}

		/// <summary>
		/// Shows the spinner even when the sync was not started by a pull on this list.
		/// </summary>
		private void SqlSyncServiceOnSyncStarted(object sender, EventArgs args)
		{
			_swipeRefreshLayout.Refreshing = true;
		}

		private void SqlSyncServiceOnSyncFinished(object sender, SyncService args)
		{
			_swipeRefreshLayout.Refreshing = false;
		}

		/// <summary>
		/// Removing the handlers here keeps the static events from calling into a fragment whose
		/// view is gone, and avoids a second subscription when OnCreateView runs again on the
		/// retained instance.
		/// </summary>
		public override void OnDestroyView()
		{
			SqlSyncService.SyncStarted -= SqlSyncServiceOnSyncStarted;
			SqlSyncService.SyncFinished -= SqlSyncServiceOnSyncFinished;
			base.OnDestroyView();
		}

		/// <summary>
		/// A selected row blocks pull-to-refresh.
		/// </summary>
		private void ListOnSelectedChanged(object sender, EventArgs eventArgs)
		{
            // Selection and edit events both write the same flag, so whichever fires last decides
            // whether pulling is allowed.
            _swipeRefreshLayout.Enabled = _list.SelectedRowView == null;
        }

		private void ListOnEditChanged(object sender, EventArgs eventArgs)
		{
            _swipeRefreshLayout.Enabled = _list.EditedView == null;
        }

		/// <summary>
		/// The list's edit state is reset before syncing because rows may be rebound.
		/// </summary>
		private async void SwipeRefreshLayoutOnRefresh(object sender, EventArgs eventArgs)
		{

			// Turned off first so a second pull can't start another sync while this one is
			// awaited.
			_swipeRefreshLayout.Enabled = false;
			_list.IsEdited = false;
			
			await Mvx.Resolve<ISyncService>().Sync(true, false);
     
			// NeedSync remaining true after the sync marks a failed sync; the Context check covers
			// detachment during the await.
			if (GaltetecSingletone.NeedSync && Context != null)
			{
				Toast.MakeText(Context, GetString(Resource.String.SyncErrorPushMessage), ToastLength.Long).Show();
			}

			// The spinner stops and pulling is allowed again whether or not NeedSync was still
			// set.
			_swipeRefreshLayout.Refreshing = false;
			_swipeRefreshLayout.Enabled = true;
		}


		/// <summary>
		/// Disposes the view model with the fragment itself, after OnDestroyView has already
		/// detached the sync handlers.
		/// </summary>
		public override void OnDestroy()
		{
			var disposable = ViewModel as IDisposable;
			if (disposable != null)
				disposable.Dispose();
			base.OnDestroy();
		}
	}
}
