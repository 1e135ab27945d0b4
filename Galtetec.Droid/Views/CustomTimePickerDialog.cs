/*
 * Time picker dialog whose minute wheel moves in 5-minute steps. Once the dialog is attached to a
 * window, it finds the internal time and minute pickers through reflection on the platform's
 * internal id class. If both are found, it replaces the minute range with step indices. On OK, the
 * chosen index is multiplied back into minutes before the stored callback runs.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Widget;

namespace Galtetec.Droid.Views
{
	public class CustomTimePickerDialog : TimePickerDialog
	{
		private static int TIME_PICKER_INTERVAL = 5;

		private TimePicker _timePicker;
		private bool _minuteSteps;
		private EventHandler<TimeSetEventArgs> _callBack;

		public CustomTimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView)
			: base(context, callBack, hourOfDay, minute, is24HourView)
		{
			_callBack = callBack;
		}

		public override void OnClick(IDialogInterface dialog, int which)
		{
			// In step mode the picker holds an index, so index 7 is reported as minute 35.
			if (which == (int)DialogButtonType.Positive && _minuteSteps && _timePicker != null && _callBack != null)
			{
				_timePicker.ClearFocus();
				_callBack(_timePicker, new TimeSetEventArgs((int)_timePicker.CurrentHour, (int)_timePicker.CurrentMinute * TIME_PICKER_INTERVAL));
			}
			else
			{
				// Cancel, or a picker whose minutes were left real: the stock handling applies.
				base.OnClick(dialog, which);
			}
		}

		public void SetTime(int hour, int minuteOfHour)
		{
			if (_timePicker != null)
			{
				_timePicker.CurrentHour = new Java.Lang.Integer(hour);
				_timePicker.CurrentMinute = new Java.Lang.Integer(minuteOfHour);
			}
		}

		public override void OnAttachedToWindow()
		{
			base.OnAttachedToWindow();
			UpdateTimePicker();
		}

		private void UpdateTimePicker()
		{
			int minuteIndex = 0;
			var idClass = Java.Lang.Class.ForName("com.android.internal.R$id");
			var timePickerField = idClass.GetField("timePicker");
			_timePicker = FindViewById<TimePicker>(timePickerField.GetInt(null));
			if (_timePicker != null)
			{
				// Read before the range is narrowed, which would clamp the value. Minute 37
				// becomes index 7, shown as 35.
				minuteIndex = (int)_timePicker.CurrentMinute / TIME_PICKER_INTERVAL;
			}

			var minuteField = idClass.GetField("minute");
			var minutePicker = _timePicker?.FindViewById<NumberPicker>(minuteField.GetInt(null));
			if (minutePicker == null)
			{
				return;
			}

			minutePicker.MinValue = 0;
			// 60 / 5 - 1 gives 11, so the wheel runs over indices 0 to 11, labelled 00, 05 and so
			// on up to 55.
			minutePicker.MaxValue = 60 / TIME_PICKER_INTERVAL - 1;

			var displayedValues = new List<string>();
			for (int minute = 0; minute < 60; minute += TIME_PICKER_INTERVAL)
			{
				displayedValues.Add(minute.ToString("D2"));
			}
			minutePicker.SetDisplayedValues(displayedValues.ToArray());
			_minuteSteps = true;

			if (_timePicker != null)
			{
				_timePicker.CurrentMinute = new Java.Lang.Integer(minuteIndex);
			}
		}
	}
}
