/*
 * Endless feed adapter for event rows. An event that records a newly created task gets type 2 and
 * the task-created layout. Any other event gets type 1 and the task-changed layout. The loader row
 * shows a spinning progress bar, and each load asks the FeedViewModel in the binding's data
 * context to load and add events.
 */
using System;
using System.Threading.Tasks;

using Android.Content;
using Android.Views;
using Android.Views.Animations;
using Galtetec.Core.Helpers;
using Galtetec.Core.Models;
using Galtetec.Core.ViewModels.Feed;
using MvvmCross.Platform;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Platform.Exceptions;
using Galtetec.Core.Services;
using Android.Widget;
using static Android.Widget.AdapterView;
using Galtetec.Droid.Helpers;

namespace Galtetec.Droid.Views.Adapters
{
    public class FeedMvxAdapter : EndlessMvxAdapter
    {
        /// <summary>
        /// Rotates 0 to 360 degrees about the view's centre every 600 ms, repeating without end.
        /// Only the binding-context constructor builds it.
        /// </summary>
        private readonly RotateAnimation _rotateAnimation;
        private View _pendingItemView;
        public FeedMvxAdapter(Context context) : base(context) { }

        public FeedMvxAdapter (Context context, IMvxAndroidBindingContext bindingContext) : base (context, bindingContext)
        {   
            _rotateAnimation = new RotateAnimation (0f, 360f, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f);
            _rotateAnimation.Duration = 600;
            _rotateAnimation.RepeatMode = RepeatMode.Restart;
            _rotateAnimation.RepeatCount = Animation.Infinite;
        }

        private void StartProgressAnimation()
        {
            if (_pendingItemView != null) {
                _pendingItemView.StartAnimation (_rotateAnimation);
            }
        }

        /// <summary>
        /// Only positions below EventsCount are looked up, because the extra loader row has no raw
        /// item; it gets type 0.
        /// </summary>
        public override int GetItemViewType(int position)
        {
	        if (position < EventsCount)
	        {
		        var itemSource = GetRawItem(position);

		        if (itemSource is EventViewModel item)
		        {
		            if (item.EventType == EventType.createNewTaskEvent)
		            {
		                return 2;
	                }
		            else return 1;
                }
                
                // A bound item that is not an EventViewModel also gets type 0.
                return 0;
	        }
            return 0;
        }

        public override int ViewTypeCount => 3;

        /// <summary>
        /// Picks the layout by event type before the base binds it. Sources that are not
        /// EventViewModel keep the templateId passed in.
        /// </summary>
        protected override View GetBindableView(View convertView, object source, int templateId)
        {
            var item = source as EventViewModel;
            if (item != null)
            {
                if (item.EventType == EventType.createNewTaskEvent) templateId = Resource.Layout.TaskCreated_List_Item;
                else templateId = Resource.Layout.TaskChanged_List_Item;
            }
            return base.GetBindableView(convertView, source, templateId);
        }

        protected override View GetPendingItemView(ViewGroup parent)
        {
            // Inflates a new view on each call rather than reusing one. The view's default text
            // line is hidden, and its progress bar is shown and set spinning.
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.PendingAddTask_List_Item, null);
            _pendingItemView = view.FindViewById(Android.Resource.Id.text1);
            _pendingItemView.Visibility = ViewStates.Gone;
            _pendingItemView = view.FindViewById(Resource.Id.progressBar);
            _pendingItemView.Visibility = ViewStates.Visible;
            StartProgressAnimation();
            return view;
        }
        protected override async Task<bool> LoadData()
        {
            // The cast expects the data context to be a FeedViewModel or null. A null context
            // returns false, which drops the loader row.
            var viewModel = (FeedViewModel)BindingContext.DataContext;

            if (viewModel != null)
            {
                try
                {
                    return await  viewModel.LoadAndAddEvents();
                }
                catch (Exception ex)
                {
                    // A failed load shows the loading-error toast and falls through to false, so
                    // the loader row is removed and no further pages are requested.
                    if (Context != null) Toast.MakeText(Context, Context.GetString(Resource.String.LoadingError), ToastLength.Long).Show();
                }
            }
            return false;

        }
    }
}
