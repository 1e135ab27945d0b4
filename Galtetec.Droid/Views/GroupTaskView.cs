/*
 * Group task editor activity, locked to portrait, with HomeView declared as its parent for up
 * navigation. It sets its layout before calling the base OnViewModelSet, which looks up views in
 * that layout. It then makes the task info field a multi-line, sentence-capitalized text input and
 * shows the up arrow without the app icon.
 */
using Android.App;
using Android.Content.PM;
using Android.Widget;

namespace Galtetec.Droid.Views
{
    [Activity(
        Label = "Galtetec",
        ScreenOrientation = ScreenOrientation.Portrait
        )]
    [MetaData("android.support.PARENT_ACTIVITY", Value = "com.galtetec.HomeView")]
    public class GroupTaskView : EditableTaskView
    {
        protected override void OnViewModelSet()
        {
            // This must come before base.OnViewModelSet, which calls FindViewById on
            // ExecutorLayout and uses the result right away.
            SetContentView(Resource.Layout.View_GroupTask);
            base.OnViewModelSet();

            var comment = (TextView)FindViewById<EditText>(Resource.Id.EditTextTaskInfo);
            comment.SetSingleLine(false);
            comment.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagCapSentences | Android.Text.InputTypes.TextFlagMultiLine;

            ActionBar.Title = Resources.GetString(Resource.String.TaskDataEditor);

            ActionBar.SetDisplayShowHomeEnabled(false);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
        }
    }
}
