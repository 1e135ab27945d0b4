/*
 * Shows the in-work editing screen. It sets its own layout before EditableTaskView's view-model
 * setup runs. It then makes the comment and report fields multi-line text inputs that capitalise
 * sentences. Last, it sets the action-bar title and shows an Up arrow without the home icon.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Views;
using System;
using Galtetec.Droid.Helpers;

namespace Galtetec.Droid.Views
{
    [Activity(Label = "Galtetec", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    [MetaData("android.support.PARENT_ACTIVITY", Value = "com.galtetec.HomeView")]
    public class MyWorkTaskView : EditableTaskView
    {
        protected override void OnViewModelSet()
        {
            // The layout is set before the base call, so the base setup runs with this screen's
            // views already in place.
            SetContentView(Resource.Layout.view_task_in_work);

            base.OnViewModelSet();

            // Each EditText is used through its TextView base; both ids must exist in
            // view_task_in_work or these calls fail on null.
            var commentView = (TextView)FindViewById<EditText>(Resource.Id.commentEdit);
            commentView.SetSingleLine(false);
            commentView.InputType = Android.Text.InputTypes.ClassText |
                                    Android.Text.InputTypes.TextFlagCapSentences |
                                    Android.Text.InputTypes.TextFlagMultiLine;
            var reportView = (TextView)FindViewById<EditText>(Resource.Id.reportView);
            reportView.SetSingleLine(false);
            reportView.InputType = Android.Text.InputTypes.ClassText |
                                    Android.Text.InputTypes.TextFlagCapSentences |
                                    Android.Text.InputTypes.TextFlagMultiLine;

            ActionBar.Title = Resources.GetString(Resource.String.Tasks_InWorkTitle);
            ActionBar.SetDisplayShowHomeEnabled(false);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
        }
    }
}
