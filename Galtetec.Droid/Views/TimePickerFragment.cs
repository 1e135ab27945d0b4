using Android.App;
using Android.OS;
using Android.Text.Format;
using Android.Widget;
using Android.Support.V4.App;
using System;
using Java.Sql;

namespace Galtetec.Droid.Views
{
    public class TimePickerFragment : Android.Support.V4.App.DialogFragment
    {
        private readonly TimePickerDialog.IOnTimeSetListener _listener;
        private readonly DateTime _dateTime;

        /// <summary>
        /// The system re-creates a shown fragment through this constructor when it restores the
        /// activity; the time and the listener are not kept, so that dialog opens at 00:00 and
        /// sets nothing.
        /// </summary>
        public TimePickerFragment()
        {
        }

        /// <summary>
        /// The time is kept in a field, so it is lost if the fragment is recreated by the system.
        /// </summary>
        public TimePickerFragment(DateTime dateTime, TimePickerDialog.IOnTimeSetListener listener)
        {
            _listener = listener;
            _dateTime = dateTime;
        }

        public override Dialog OnCreateDialog(global::Android.OS.Bundle savedInstanceState)
        {
            // Opens at the given hour and minute; 12 or 24 hour display follows the device
            // setting.
            return new TimePickerDialog(Activity, _listener, _dateTime.Hour, _dateTime.Minute,
                DateFormat.Is24HourFormat(Activity));
        }
    }
}
