/*
 * An activity for entering a new task, bound to EditMyTaskViewModel, in portrait with Up to the
 * home activity. It sets its layout before the base setup runs, then makes the description field
 * multi-line with sentence capitals. It also sets the title and Up arrow and puts the cursor in
 * the name field when that field exists.
 */
using Android.OS;
using Android.App;
using Android.Content.PM;
using Android.Text;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using Galtetec.Core.ViewModels;
using Galtetec.Droid.Views.Fragments;
using Galtetec.Core;
using Android.Graphics;

namespace Galtetec.Droid.Views
{

    [Activity(Label = "Galtetec", ScreenOrientation = ScreenOrientation.Portrait)]
    [MetaData("android.support.PARENT_ACTIVITY",
           Value = "com.galtetec.HomeView")]
    [MvvmCross.Core.ViewModels.MvxViewFor(typeof(Core.ViewModels.Tasks.EditMyTaskViewModel))]
    public class UserNewTaskView : EditableTaskView
    {
		protected override void OnViewModelSet()
        {
			// The content view is set before base.OnViewModelSet, so this layout's views already
			// exist when the base runs.
			SetContentView(Resource.Layout.UserNewTaskView);
            base.OnViewModelSet();
            var editTextDescription = (TextView)FindViewById<EditText>(Resource.Id.editTextDescription);
            editTextDescription.SetSingleLine(false);
            // Multi-line text input lets Enter add new lines to the description instead of ending
            // the entry.
            editTextDescription.InputType = InputTypes.TextFlagMultiLine | InputTypes.TextFlagCapSentences | InputTypes.ClassText;

            ActionBar.Title = Resources.GetString(Resource.String.UserNewTaskViewTitle);
            ActionBar.SetDisplayShowHomeEnabled(false);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            var editTextName = FindViewById<EditText>(Resource.Id.editTextName);
            if (editTextName != null)
                editTextName.RequestFocus();
        }

	}
}
