/*
 * Base class for swipeable lists that keeps a SwipeMvxListView's selection in step with its data.
 * Setting a new items source moves the collection-change handler to the new source and resets any
 * swiped row. After that, any change raised by the observed collection clears the list's selected
 * row view.
 */
using Android.Content;
using Android.Views;
using Android.Views.Animations;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using Galtetec.Core.Services;
using Galtetec.Droid.Controls;

namespace Galtetec.Droid.Views.Adapters
{
    public abstract class SwipeMvxAdapter : MvxAdapter, ISwipeMvxAdapter
    {
        private View _editedView;

        private MvvmCross.Plugins.Messenger.MvxSubscriptionToken _subToken;

        /// <summary>
        /// Holds the row whose foreground is currently swiped aside, so it can be put back before
        /// the rows are rebound.
        /// </summary>
        public View EditedView { get => _editedView; set => _editedView = value; }
        public SwipeMvxListView ListView { get; set; }

        public SwipeMvxAdapter (Context context) : base(context) { }
        public SwipeMvxAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext) { }

        /// <summary>
        /// Ends the list's open edit and clears its selected row. Does nothing while ListView is
        /// null.
        /// </summary>
        private void CollectionChanged (TasksCollectionChangedMessage tasksCollectionChangedMessage)
        {
            if (ListView != null)
            {
                ListView.EndEditView();
                ListView.SelectedRowView = null;
            }
        }

         protected override void SetItemsSource (System.Collections.IEnumerable value)
        {
            // The handler leaves the old source first, so it is never attached twice or kept alive.
            var old = ItemsSource as System.Collections.Specialized.INotifyCollectionChanged;
            if (old != null)
                old.CollectionChanged -= Oc_CollectionChanged;
            var oc = value as System.Collections.Specialized.INotifyCollectionChanged;
            if (oc != null)
            {
                oc.CollectionChanged += Oc_CollectionChanged; ;
            }
            // Slides the swiped row's foreground back to left 0 at its own width and forgets the
            // row before the new source is bound.
            if(EditedView != null)
            {
                View childView = EditedView.FindViewById(Resource.Id.viewForeground);
                childView.Layout(0, childView.Top, childView.Width, childView.Bottom);
                EditedView = null;
            }
            base.SetItemsSource(value);
        }

        /// <summary>
        /// Every change to the observed collection clears the selection, because after an add,
        /// remove or reset the selected row view may no longer show the same item.
        /// </summary>
        private void Oc_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (ListView != null)
            {
                ListView.SelectedRowView = null;
            }
        }
    }
}
