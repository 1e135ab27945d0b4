/*
 * Passes every list-adapter query (count, items, ids, view types, enabled state and row views)
 * straight to a wrapped IListAdapter, so a subclass can override only the calls it needs and reach
 * the inner adapter through WrappedAdapter. The constructor registers an observer on the wrapped
 * adapter and hands it this wrapper's NotifyDataSetChanged and NotifyDataSetInvalidated. That way,
 * the wrapped adapter's change notices reach this wrapper's own observers.
 */
using System;
using Android.Database;
using Android.Views;
using Android.Widget;

namespace Galtetec.Droid.Views.Adapters
{
    public class AdapterWrapper : BaseAdapter
    {
        private readonly IListAdapter _wrappedAdapter;

        public AdapterWrapper(IListAdapter wrapped)
        {
            _wrappedAdapter = wrapped;
            // The wrapped adapter must not be null, because the constructor calls into it here at
            // once.
            var observer = new NotificatingDataSetObserver(NotifyDataSetChanged, base.NotifyDataSetInvalidated);
            wrapped.RegisterDataSetObserver(observer);
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return _wrappedAdapter.GetItem(position);
        }

        public override int Count
        {
            get { return _wrappedAdapter.Count; }
        }

        public override int ViewTypeCount
        {
            get { return _wrappedAdapter.ViewTypeCount; }
        }

        public override bool AreAllItemsEnabled()
        {
            return _wrappedAdapter.AreAllItemsEnabled();
        }

        public override int GetItemViewType(int position)
        {
            return _wrappedAdapter.GetItemViewType(position);
        }

        public override bool IsEnabled(int position)
        {
            return _wrappedAdapter.IsEnabled(position);
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return _wrappedAdapter.GetView(position, convertView, parent);
        }

        public override long GetItemId(int position)
        {
            return _wrappedAdapter.GetItemId(position);
        }

        /// <summary>
        /// Lets subclasses reach the same adapter that each override above forwards to.
        /// </summary>
        protected IListAdapter WrappedAdapter
        {
            get { return _wrappedAdapter; }
        }
    }
}
