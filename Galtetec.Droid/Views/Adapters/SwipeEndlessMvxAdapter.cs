/*
 * Endless adapter for swipeable task lists. Setting a new items source first slides any swiped
 * row's foreground back to the left edge and forgets that row. The loader row shows a spinning
 * progress bar. Each load clears the list's edited flag, then asks the TasksViewModel in the data
 * context to load and add tasks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.Content;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using Galtetec.Core.Models;
using Galtetec.Core.ViewModels;
using Galtetec.Droid.Controls;
using static Android.Views.View;

namespace Galtetec.Droid.Views.Adapters
{
    public abstract class SwipeEndlessMvxAdapter : EndlessMvxAdapter, ISwipeMvxAdapter
    {
        /// <summary>
        /// Must be set before the first load, because LoadData writes to it without a null check.
        /// </summary>
        public SwipeMvxListView _ListView;
        private readonly RotateAnimation _rotateAnimation;

        private View _pendingItemView;
        private View _editedView;
        public View EditedView { get => _editedView; set => _editedView = value; }

        public SwipeEndlessMvxAdapter(Context context) : base(context) { }
        public SwipeEndlessMvxAdapter (Context context, IMvxAndroidBindingContext bindingContext) : base (context, bindingContext)
        {   
            _rotateAnimation = new RotateAnimation (0f, 360f, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f);
            _rotateAnimation.Duration = 600;
            _rotateAnimation.RepeatMode = RepeatMode.Restart;
            _rotateAnimation.RepeatCount = Animation.Infinite;
        }
        protected override void SetItemsSource (System.Collections.IEnumerable value)
        {
            if(EditedView != null)
            {
                View childView = EditedView.FindViewById(Resource.Id.viewForeground);
                // Places the foreground at left 0 with right equal to its width, keeping top and
                // bottom. For example, a 300-wide foreground swiped to left -120 returns to the
                // span 0 to 300.
                childView.Layout(0, childView.Top, childView.Width, childView.Bottom);
                EditedView = null;
            }
            base.SetItemsSource(value);
        }

        private void StartProgressAnimation()
        {
            if (_pendingItemView != null) {
                _pendingItemView.StartAnimation (_rotateAnimation);
            }
        }

        /// <summary>
        /// Inflates a new view on each call. Its default text line is hidden, and its progress bar
        /// is shown and set spinning.
        /// </summary>
        protected override View GetPendingItemView(ViewGroup parent)
        {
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
            // The edited flag is cleared before the fetch, so no row counts as being edited while
            // new tasks arrive.
            _ListView.IsEdited = false;
            // A null data context returns false, which removes the loader row.
            var viewModel = (TasksViewModel)BindingContext.DataContext;

            if (viewModel != null)
            {
                return await viewModel.LoadAndAddTasks();
            }
            return false;

        }
    }
}
