/*
 * Activity listing the tasks shared with one contact, with a notifications badge on the action bar
 * icon. When the view model is set, it inflates the layout, styles the action bar and listens to
 * the view model: a new NotificationsCounter redraws the badge, and NeedClose becoming true
 * navigates up. OnCreate then attaches the task adapter to the swipe list and wires
 * pull-to-refresh. Pull-to-refresh is disabled while a row is being edited or selected, so the two
 * gestures do not clash. A refresh runs a sync, then waits five seconds before stopping the
 * spinner.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Content;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Binding.Droid.BindingContext;
using Android.Widget;
using Android.Graphics;
using Galtetec.Core;
using Galtetec.Core.ViewModels;
using MvvmCross.Platform;
using Galtetec.Core.Services;
using Android.OS;
using Android.Views;
using Galtetec.Droid.Helpers;
using Galtetec.Core.ViewModels.Base;
using Android.Runtime;
using MvvmCross.Core.ViewModels;
using Android.Support.V4.App;
using Android.Support.V4.Widget;


namespace Galtetec.Droid.Views
{
	[Activity(Label = "Galtetec", ScreenOrientation = ScreenOrientation.Portrait)]
	[MetaData("android.support.PARENT_ACTIVITY", Value = "com.galtetec.HomeView")]
	public class ContactTasksView : BaseView
	{
		private SwipeRefreshLayout _swipeRefreshLayout;
		private Controls.SwipeMvxListView _list;

		protected override void OnViewModelSet()
		{
			base.OnViewModelSet();

			SetContentView(Resource.Layout.ContactsActivity);
			ActionBar.SetDisplayHomeAsUpEnabled(true);
			ActionBar.SetHomeButtonEnabled(true);
			FindViewById<ImageView>(Android.Resource.Id.Home)?.SetPadding(10, 0, 5, 0);

		    int actionBarTitleId = Resources.GetIdentifier("action_bar_title", "id", "android");
			var actionBarTitle = FindViewById<TextView>(actionBarTitleId);

			var typeFace = Typeface.CreateFromAsset(ApplicationContext.Assets, "fonts/RobotoCondensed-Regular.ttf");
			actionBarTitle?.SetTypeface(typeFace, TypefaceStyle.Bold);

			ActionBar.Title = Resources.GetString(Resource.String.tasks_with);
		    ActionBar.SetIcon(Resource.Drawable.ab_app_icon);

            var vm = ViewModel as ContactTasksViewModel;
		    if (vm != null)
		    {
                vm.PropertyChanged += VmOnPropertyChanged;
		    }
		    // Draws the badge for the counter already present, because the handler above only sees
		    // later changes.
		    RefreshCounter();
		}

	    private void VmOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
	    {
	      if (propertyChangedEventArgs.PropertyName == nameof(ContactTasksViewModel.NotificationsCounter))
	      {
	        RefreshCounter();
	      }
	      else if (propertyChangedEventArgs.PropertyName == nameof(ContactTasksViewModel.NeedClose) && ((ContactTasksViewModel) ViewModel).NeedClose)
	      {
	        NavUtils.NavigateUpFromSameTask(this);
	        this.OverridePendingTransition(Resource.Animation.Slide_In_Left, Resource.Animation.Slide_Out_Right);
        }
	    }

	    /// <summary>
	    /// A count of 0 shows the plain icon. Otherwise the count is drawn on the red-shadow icon
	    /// at 128 by 128, so 3 notifications show a 3 over it.
	    /// </summary>
	    private void RefreshCounter()
	    {
	      var vm = ViewModel as ContactTasksViewModel;
	      if (vm != null)
	      {
                if (vm.NotificationsCounter == 0)
                {
                    ActionBar.SetIcon(Resource.Drawable.ab_app_icon);
                }
                else
                {
                    var drawable = Resources.GetDrawable(Resource.Drawable.ab_app_icon_shadow_red);
                    ActionBar.SetIcon(DrawHelpers.CreateIcon(drawable, vm.NotificationsCounter.ToString(), 128, 128));
                }
            }
	    }

        public override bool OnCreateOptionsMenu(IMenu menu)
		{
			var vm = ViewModel as ContactTasksViewModel;
			if (vm != null)
			{
				MenuInflater.Inflate(Resource.Menu.ContactTaskSelection, menu);
				var view = menu.FindItem(Resource.Id.add_user_task).ActionView;
				view.FindViewById<TextView>(Resource.Id.count).SetTypeface(TypefaceCache.GetTypeface(),
					TypefaceStyle.Bold);
				// A custom action view takes its own clicks, which do not reach
				// OnMenuItemSelected, so the command is run here as well.
				view.Click += (sender, args) => { vm.AddUserTaskCommand.Execute(null); };
			}
			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnMenuItemSelected(int featureId, IMenuItem item)
		{
			switch (item.ItemId)
			{
				case global::Android.Resource.Id.Home:
					// Up navigation returns to the parent activity declared in the metadata and
					// slides the screen out to the right.
					NavUtils.NavigateUpFromSameTask(this);
					this.OverridePendingTransition(Resource.Animation.Slide_In_Left, Resource.Animation.Slide_Out_Right);

					break;
				case Resource.Id.add_user_task:
					{
						var vm = (ViewModel as ContactTasksViewModel);
						if (vm != null)
							vm.AddUserTaskCommand.Execute(null);

						break;
					}
			}
			return base.OnOptionsItemSelected(item);
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			// The layout is already inflated here, because base.OnCreate sets the view model,
			// which runs OnViewModelSet.
			_list = FindViewById<Controls.SwipeMvxListView>(Resource.Id.BindingList);
			_list.Adapter = new Views.Adapters.UserTasksMvxAdapter(this, (IMvxAndroidBindingContext)BindingContext);

			_swipeRefreshLayout = FindViewById<SwipeRefreshLayout>(Resource.Id.swipe_refresh_layout);
			_swipeRefreshLayout.Refresh += SwipeRefreshLayoutOnRefresh;

			// The alpha byte is zero, so the background is transparent.
			_swipeRefreshLayout.SetBackgroundColor(new Color(0x00FFFFFF));
			_swipeRefreshLayout.SetColorScheme(Resource.Color.taskColor1, Resource.Color.taskColor2, Resource.Color.taskColor3, Resource.Color.taskColor4);

			_list.EditChanged += ListOnEditChanged;
			_list.SelectedChanged += ListOnSelectedChanged;
		}

		private void ListOnSelectedChanged(object sender, System.EventArgs eventArgs)
		{
			// Refresh is allowed only while no row is selected. ListOnEditChanged applies the same
			// rule to edited rows.
			_swipeRefreshLayout.Enabled = _list.SelectedRowView == null;
		}

		private void ListOnEditChanged(object sender, System.EventArgs eventArgs)
		{
			_swipeRefreshLayout.Enabled = _list.EditedView == null;
		}

		private async void SwipeRefreshLayoutOnRefresh(object sender, System.EventArgs eventArgs)
		{
			_swipeRefreshLayout.Enabled = false;
			// Closes any row that is in edit mode before the sync starts.
			_list.IsEdited = false;
			await
				Mvx.Resolve<ISyncService>().Sync(true);
			// The spinner stays for five more seconds after the sync completes. Only then is
			// NeedSync checked, and if it is still set the offline toast is shown.
			await System.Threading.Tasks.Task.Delay(5000);

			if (GaltetecSingletone.NeedSync)
			{
				Toast.MakeText(this, GetString(Resource.String.offline), Android.Widget.ToastLength.Long).Show();
			}

			_swipeRefreshLayout.Refreshing = false;
			_swipeRefreshLayout.Enabled = true;
		}

		protected override void OnDestroy()
		{
			if (ViewModel is IDisposable)
				(ViewModel as IDisposable).Dispose();
			base.OnDestroy();
		}
	}
}
