/*
 * Data set observer that passes Android's change and invalidation callbacks on to the two actions
 * given at construction. Neither action is checked for null before it is called, so both must be
 * supplied.
 */
using System;
using Android.Database;
using Android.Widget;

namespace Galtetec.Droid.Views.Adapters
{
    public class NotificatingDataSetObserver : DataSetObserver
    {
        private readonly Action _onChanged;
        private readonly Action _onIvalidated;

        public NotificatingDataSetObserver(Action onChanged, Action onIvalidated)
        {
            _onChanged = onChanged;
            _onIvalidated = onIvalidated;
        }

        public override void OnChanged()
        {
            _onChanged();
        }

        public override void OnInvalidated()
        {
            _onIvalidated();
        }
    }
}
