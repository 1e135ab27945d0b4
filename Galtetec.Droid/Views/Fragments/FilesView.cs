/*
 * A fragment that shows the files list inside a pull-to-refresh layout, using a files adapter
 * bound to the fragment's binding context. Pull-to-refresh is off while a row is being edited or
 * is selected. A refresh runs a sync and then turns pulling back on. An optional add area opens an
 * information dialog.
 */
using Android.OS;
using Android.Views; 
using Android.Content; 
using Android.Runtime;
using Android.Widget;
using System; 
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Platform;
using Galtetec.Core.ViewModels;
using Galtetec.Core.Services;
using Galtetec.Droid.Views.Adapters;
using Android.App;
using Android.Support.V4.Widget;
using Android.Graphics;
using Galtetec.Core;
using Galtetec.Droid.Controls;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Binding.Droid.Views;


namespace Galtetec.Droid.Views.Fragments
{
    [MvxFragment(typeof(HomeViewModel), Resource.Id.content_frame, true)]
    [Register("FilesView")]
    public class FilesView : MvxFragment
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

        public FilesView()
        {
            // The retained instance keeps its fields across activity re-creation, and OnCreateView
            // rebuilds the view each time.
            RetainInstance = true;
        }
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			HasOptionsMenu = true;
			base.OnCreateView(inflater, container, savedInstanceState);
			var view = this.BindingInflate(Resource.Layout.FilesView, null); 

			_list = view.FindViewById<SwipeMvxListView>(Resource.Id.swipelistview_tasks);
			_list.Adapter = new FilesMvxAdapter(Activity, (IMvxAndroidBindingContext)BindingContext);

			_swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swiperefresh);
			_swipeRefreshLayout.Refresh += SwipeRefreshLayoutOnRefresh;
			_list.EditChanged += ListOnEditChanged;
			_list.SelectedChanged += ListOnSelectedChanged;
			
            // The add area may be missing from the layout. When it is there, a tap shows a title
            // and message whose OK button only closes the dialog.
            var linearLayoutAdd = view.FindViewById<LinearLayout>(Resource.Id.linearLayoutAddContacts);
			if (linearLayoutAdd!=null)
				linearLayoutAdd.Click += (object sender, EventArgs args) =>
				{
					var alert = new AlertDialog.Builder(Activity);
	
					alert.SetTitle(Resources.GetString(Resource.String.FileViewTitle));
					alert.SetMessage(Resources.GetString(Resource.String.FileViewSubTitle));  
					alert.SetPositiveButton("OK", (sender1, args1) =>
					{
					});

					alert.Show(); 
				};

            
		
			return view;
		}

		private void ListOnSelectedChanged(object sender, EventArgs eventArgs)
		{
            // Pulling works only while no row is selected.
            _swipeRefreshLayout.Enabled = _list.SelectedRowView == null;
        }

		private void ListOnEditChanged(object sender, EventArgs eventArgs)
		{
            _swipeRefreshLayout.Enabled = _list.EditedView == null;
        }

		/// <summary>
		/// This turns off pulling and leaves edit mode, awaits the sync, and then stops the spinner
		/// and turns pulling back on. Unlike the contacts screen, it shows no message afterwards.
		/// </summary>
		private async void SwipeRefreshLayoutOnRefresh(object sender, EventArgs eventArgs)
		{
			
            _swipeRefreshLayout.Enabled = false;
			_list.IsEdited = false;
			
            await Mvx.Resolve<ISyncService>().Sync(true, false);

            _swipeRefreshLayout.Refreshing = false;
	
            _swipeRefreshLayout.Enabled = true;
        }


		public override void OnDestroy()
		{
			
            // Because the instance is retained, this disposal happens when the fragment is finally
            // destroyed, not on rotation.
            var disposable = ViewModel as IDisposable;
			if (disposable != null)
				disposable.Dispose();
			base.OnDestroy();
		}
	}

}
