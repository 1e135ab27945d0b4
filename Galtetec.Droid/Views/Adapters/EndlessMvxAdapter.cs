/*
 * Base class for lists that load more items as the user scrolls. While _keepOnAppending is true,
 * Count reports one row beyond the bound items. When the list draws that extra row, GetView
 * returns a loader view and starts LoadData, unless a load is already running. The result of
 * LoadData decides whether the extra row stays, and NotifyDataSetChanged then redraws the list.
 */
using System;
using System.Threading.Tasks;

using Android.Content;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;

namespace Galtetec.Droid.Views.Adapters
{
    public abstract class EndlessMvxAdapter : MvxAdapter
    {
        private readonly Context _context;
        private int _pendingItemResourceId;
        private View _pendingItemView;

        public EndlessMvxAdapter (Context context) : base(context) => _context = context;
        public EndlessMvxAdapter (Context context, IMvxAndroidBindingContext bindingContext) : base (context, bindingContext) => _context = context;

        /// <summary>
        /// Inflates the Endless_Loader layout on the first call and returns the same view on every
        /// later call.
        /// </summary>
        protected virtual View GetPendingItemView (ViewGroup parent)
        {
            if (_context == null)
            {
                throw new InvalidOperationException (
                    "You must either override getPendingView() or supply a pending View resource via the constructor");
            }

            if (_pendingItemView == null)
            {
                var inflater = (LayoutInflater) _context.GetSystemService ("layout_inflater");
                _pendingItemResourceId = Resource.Layout.Endless_Loader;
                _pendingItemView = inflater.Inflate (_pendingItemResourceId, parent, false);
            }

            return _pendingItemView;
        }

        /// <summary>
        /// Set to false by a LoadData result of false, which removes the loader row from Count.
        /// </summary>
        private bool _keepOnAppending = true;
        /// <summary>
        /// Guards against starting a second load while the loader row is redrawn during a running
        /// load.
        /// </summary>
        private bool _isLoading;

        protected abstract Task<bool> LoadData();

        public override View GetView (int position, View convertView, ViewGroup parent)
        {
            View view;
            // For example, with 20 bound items Count is 21, and position 20 is the loader row.
            if (position == base.Count && _keepOnAppending)
            {
                view = GetPendingItemView (parent);
                // Drawing the loader row starts a new load unless one is still running.
                if (!_isLoading)
                    ExecuteItemLoadAsync (); // yes, we purposefully ignore the async result
            }
            else
            {
                view = base.GetView (position, convertView, parent);
            }
            return view;
        }

        public override int Count => _keepOnAppending ? base.Count + 1 : base.Count;
        /// <summary>
        /// Number of bound items, without the loader row.
        /// </summary>
        public int EventsCount => base.Count;
        /// <summary>
        /// The loader position has no item, so it returns null instead of reading past the bound
        /// source.
        /// </summary>
        public override Java.Lang.Object GetItem(int position) => position < base.Count ? base.GetItem(position) : null;

        private async Task ExecuteItemLoadAsync ()
        {
            _isLoading = true;
            try
            {
                // The finally block clears _isLoading even when LoadData throws, so a later draw
                // of the loader row can retry. After a throw, NotifyDataSetChanged is not reached.
                _keepOnAppending = await LoadData ();
            }
            finally
            {
                _isLoading = false;
            }
            NotifyDataSetChanged();
        }
    }
}
