/*
 * Activity for a task screen where both the name and the description wrap and capitalise
 * sentences. It sets its layout, runs the shared EditableTaskView setup, then adjusts the two
 * fields and the action bar.
 */
using Android.OS;
using Android.App;
using Android.Content.PM;
using Android.Widget;
using Android.Text;
using MvvmCross.Droid.Views;

namespace Galtetec.Droid.Views
{

    [Activity(Label = "Galtetec", ScreenOrientation = ScreenOrientation.Portrait)]
    [MetaData("android.support.PARENT_ACTIVITY",
           Value = "com.galtetec.HomeView")]
    public class UserTaskView : EditableTaskView
    {
		protected override void OnViewModelSet()
        {
			// Layout is set before base.OnViewModelSet so base code can find these views.
			SetContentView(Resource.Layout.UserTaskView);
            base.OnViewModelSet();

            var editTextName = (TextView)FindViewById<EditText>(Resource.Id.editTextName);
            // Single-line mode is turned off before the input type is set, the same order as for
            // the description below.
            editTextName.SetSingleLine(false);
            // Name and description both wrap and capitalise sentences.
            editTextName.InputType = InputTypes.TextFlagMultiLine | InputTypes.TextFlagCapSentences | InputTypes.ClassText;

            var editTextDescription = (TextView)FindViewById<EditText>(Resource.Id.editTextDescription);
            editTextDescription.SetSingleLine(false);
            editTextDescription.InputType = InputTypes.TextFlagMultiLine | InputTypes.TextFlagCapSentences | InputTypes.ClassText;

            ActionBar.Title = Resources.GetString(Resource.String.UserTaskViewTitle);
            ActionBar.SetDisplayShowHomeEnabled(false);
            // The Up arrow shows without the app icon; the metadata names HomeView as its parent.
            ActionBar.SetDisplayHomeAsUpEnabled(true);
        }
	}
}
