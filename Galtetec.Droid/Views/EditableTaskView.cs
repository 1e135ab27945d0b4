/*
 * Abstract base for task editing screens that lets the user pick begin and end dates and times in
 * dialogs and writes each pick back to the BaseTaskViewModel. Tapping one of four text views calls
 * ShowDialog with an id. OnCreateDialog then reloads beginDate and endDate from the view model and
 * builds the matching date or time picker. The picker callbacks merge the picked parts with the
 * rest of the stored value, so a date pick keeps the time and a time pick keeps the date. Tapping
 * the executor field, or focusing its layout, runs OpenExecutorsListCommand.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Text.Format;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Views;
using System;
using Android.Provider;
using Galtetec.Core.ViewModels;
using Galtetec.Core.ViewModels.Contacts;
using Galtetec.Droid.Helpers;

namespace Galtetec.Droid.Views
{
    public abstract class EditableTaskView : BaseTaskView
    {
        TextView textViewBeginDate;
        TextView textViewBeginTime;
        /// <summary>
        /// Working copy of the begin value; OnCreateDialog refreshes it from the view model, and
        /// the picker callbacks take from it every part the picker does not change.
        /// </summary>
        DateTime beginDate;
        TextView textViewEndDate;
        TextView textViewEndTime;
        DateTime endDate;

        /// <summary>
        /// Dialog ids passed to ShowDialog, DismissDialog and RemoveDialog and matched in
        /// OnCreateDialog; they must stay distinct.
        /// </summary>
        const int BEGIN_DATE_DIALOG_ID = 0;
        const int BEGIN_TIME_DIALOG_ID = 1;
        const int END_DATE_DIALOG_ID = 2;
        const int END_TIME_DIALOG_ID = 3;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // These views must exist once base.OnCreate returns; a missing one makes the Click
            // subscription throw.
            textViewBeginDate = FindViewById<TextView>(Resource.Id.TextViewDataStartDate);
            // Activity.ShowDialog calls OnCreateDialog the first time an id is shown and reuses
            // that dialog until RemoveDialog is called for the id.
            textViewBeginDate.Click += (b, c) => ShowDialog(BEGIN_DATE_DIALOG_ID);

            textViewBeginTime = FindViewById<TextView>(Resource.Id.TextViewDataStartTime);
            textViewBeginTime.Click += (b, c) => ShowDialog(BEGIN_TIME_DIALOG_ID);

            textViewEndDate = FindViewById<TextView>(Resource.Id.TextViewDataEndDate);
            textViewEndDate.Click += (b, c) => ShowDialog(END_DATE_DIALOG_ID);

            textViewEndTime = FindViewById<TextView>(Resource.Id.TextViewDataEndTime);
            textViewEndTime.Click += (b, c) => ShowDialog(END_TIME_DIALOG_ID);

            EditText editTextExecutor = FindViewById<EditText>(Resource.Id.EditTextExecutor);
            // Some layouts have no executor field, so this hookup is optional.
            if (editTextExecutor != null)
            {
                editTextExecutor.Click += EditTextExecutorOnClick;
            }
        }

        private void EditTextExecutorOnFocusChange(object sender, View.FocusChangeEventArgs focusChangeEventArgs)
        {
            if (focusChangeEventArgs.HasFocus)
            {
                (ViewModel as BaseTaskViewModel).OpenExecutorsListCommand.Execute(null);
            }
        }

        private void EditTextExecutorOnClick(object sender, EventArgs eventArgs)
        {
            (ViewModel as BaseTaskViewModel).OpenExecutorsListCommand.Execute(null);
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            ActionBar.Title = Resources.GetString(Resource.String.TaskDataEditor);

            var vm = (ViewModel as BaseTaskViewModel);

            // Убираем фокус с контрола "текст" (чтобы он не был от предыдущего экрана),
            // и ставим его на безобидный контрол
            FindViewById<LinearLayout>(Resource.Id.ExecutorLayout).RequestFocus();

            LinearLayout executorFieldLayout = FindViewById<LinearLayout>(Resource.Id.ExecutorFieldAndLabel);
            if (executorFieldLayout != null)
            {
                // Focusing the executor layout opens the executors list, just as tapping the
                // executor field does.
                executorFieldLayout.FocusChange += (sender, args) =>
                {
                    if (args.HasFocus)
                    {
                        vm.OpenExecutorsListCommand.Execute(null);
                    }
                };
            }
        }

        /// <summary>
        /// When the executor can change, only the text after "→ " is underlined and colored green.
        /// For "ab → cd", the arrow is at index 3 and the length is 7, so the span runs from 5 to 7
        /// and covers "cd". The styling applies only when at least two characters follow the arrow.
        /// </summary>
        void UpdateAuthor()
        {
            var vm = (ViewModel as BaseTaskViewModel);
            var textView = FindViewById<TextView>(Resource.Id.TextViewAuthor);
            if (!vm.CanChangeExecutor)
            {
                textView.Text = vm.Author;
            }
            else
            {
                int arrowPosition = vm.Author.IndexOf('→');
                int len = vm.Author.Length;
                string authorFull = vm.Author;
                if ((arrowPosition >= 0) && (arrowPosition + 2 < len))
                {
                    var authorFullStyled = new SpannableString(authorFull);
                    authorFullStyled.SetSpan(new UnderlineSpan(), arrowPosition + 2, len, 0);
                    authorFullStyled.SetSpan(new ForegroundColorSpan(new Android.Graphics.Color(131, 189, 86)), arrowPosition + 2, len, SpanTypes.InclusiveExclusive);
                    textView.TextFormatted = authorFullStyled;
                }

                Android.Util.Log.Debug("GALTETEC", "SUCCESS");
            }
        }

        /// <summary>
        /// Takes year, month and day from the picker and keeps the hour, minute and second of the
        /// stored begin value.
        /// </summary>
        void OnBeginDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            // Note: monthOfYear is a value between 0 and 11, not 1 and 12!
            beginDate = new DateTime(e.Year, e.MonthOfYear + 1, e.DayOfMonth,
                beginDate.Hour, beginDate.Minute, beginDate.Second);
            (ViewModel as BaseTaskViewModel).BeginDate = beginDate;
        }

        /// <summary>
        /// Replaces only the hour and minute, keeping the date and seconds. If building the
        /// DateTime throws, it sends a crash report with the message, beginDate, the serialized
        /// TaskEventData and the app version name, then rethrows.
        /// </summary>
        void OnBeginTimeSet(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            try
            {
                beginDate = new DateTime(beginDate.Year, beginDate.Month, beginDate.Day,
                    e.HourOfDay, e.Minute, beginDate.Second);
                (ViewModel as BaseTaskViewModel).BeginDate = beginDate;
            }
            catch (Exception exc)
            {
                var vm = (ViewModel as BaseTaskViewModel);
                string jsonTaskEventData = "";
                if (vm != null)
                {
                    try
                    {
                        jsonTaskEventData = Newtonsoft.Json.JsonConvert.SerializeObject(vm.TaskEventData);
                    }
                    catch (Exception) { }
                }
                Galtetec.Droid.Helpers.Reporting.SendCrashReport(exc.Message + System.Environment.NewLine +
                    "beginDate:" + beginDate + System.Environment.NewLine +
                    "beginDate:" + beginDate + System.Environment.NewLine +
                    "taskEventData:" + jsonTaskEventData, this.ApplicationContext.PackageManager.GetPackageInfo(this.ApplicationContext.PackageName, 0).VersionName);
                throw;
            }
            // Closing the picker raises its DismissEvent, which calls RemoveDialog, so the next
            // tap builds a new picker from current values.
            DismissDialog(BEGIN_TIME_DIALOG_ID);
        }

        void OnEndDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            // Same merge as the begin date: the month is shifted from the picker's 0–11 range, and
            // the time of day comes from the stored endDate.
            endDate = new DateTime(e.Year, e.MonthOfYear + 1, e.DayOfMonth,
                endDate.Hour, endDate.Minute, endDate.Second);
            (ViewModel as BaseTaskViewModel).EndDate = endDate;
        }

        void OnEndTimeSet(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day,
                e.HourOfDay, e.Minute, endDate.Second);
            (ViewModel as BaseTaskViewModel).EndDate = endDate;
            DismissDialog(END_TIME_DIALOG_ID);
        }

        /// <summary>
        /// Both working copies are reloaded from the view model before any dialog is built, so a
        /// new picker starts at the values the view model holds now.
        /// </summary>
        protected override Dialog OnCreateDialog(int id)
        {
            beginDate = (ViewModel as BaseTaskViewModel).BeginDate;
            endDate = (ViewModel as BaseTaskViewModel).EndDate;
            var timeFormat = Android.Provider.Settings.System.GetString(ContentResolver, "time_12_24");
            var is24HourFormat = DateFormat.Is24HourFormat(this);
            switch (id)
            {
                case BEGIN_DATE_DIALOG_ID:
                    // DatePickerDialog counts months from 0, so March (Month 3) is passed as 2.
                    return new DatePickerDialog(this, OnBeginDateSet, beginDate.Year, beginDate.Month - 1, beginDate.Day);
                case BEGIN_TIME_DIALOG_ID:
                    TimePickerDialog beginDialog;
                    // On API level 23 and later the stock TimePickerDialog is used; on earlier
                    // levels CustomTimePickerDialog is used.
                    if ((int)global::Android.OS.Build.VERSION.SdkInt >= 23)
                    {
                        beginDialog = new TimePickerDialog(this, OnBeginTimeSet, beginDate.Hour, beginDate.Minute, is24HourFormat);
                    }
                    else
                    {
                        beginDialog = new CustomTimePickerDialog(this, OnBeginTimeSet, beginDate.Hour, beginDate.Minute, is24HourFormat);
                    }
                    // Removing the dialog on every dismissal means it is never reused, and each
                    // ShowDialog gets a fresh picker with the current hour and minute.
                    beginDialog.DismissEvent += (o, args) => RemoveDialog(BEGIN_TIME_DIALOG_ID);
                    return beginDialog;
                case END_DATE_DIALOG_ID:
                    return new DatePickerDialog(this, OnEndDateSet, endDate.Year, endDate.Month - 1, endDate.Day);
                case END_TIME_DIALOG_ID:
                    TimePickerDialog endDialog;
                    if ((int)global::Android.OS.Build.VERSION.SdkInt >= 23)
                    {
                        endDialog = new TimePickerDialog(this, OnEndTimeSet, endDate.Hour, endDate.Minute, is24HourFormat);
                    }
                    else
                    {
                        endDialog = new CustomTimePickerDialog(this, OnEndTimeSet, endDate.Hour, endDate.Minute, is24HourFormat);
                    }
                    endDialog.DismissEvent += (o, args) => RemoveDialog(END_TIME_DIALOG_ID);
                    return endDialog;
            }

            // An id with no matching case gets no dialog.
            return null;
        }
    }
}
