/*
 * Shows the new-task screen by setting its own layout before BaseTaskView's view-model setup runs,
 * locked to portrait, with the home view as its declared parent.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using MvvmCross.Droid.Views;

namespace Galtetec.Droid.Views
{
    [Activity(Label = "Galtetec", ScreenOrientation = ScreenOrientation.Portrait)]
    [MetaData("android.support.PARENT_ACTIVITY", Value = "com.galtetec.HomeView")]
    public class NewTaskView : BaseTaskView
    {
        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.view_task_new);

            base.OnViewModelSet();
        }
    }
}
