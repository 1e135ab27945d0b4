/*
 * A portrait activity for a work task, with Up to the home activity. It loads its own layout and
 * then runs BaseTaskView's view-model setup with those views already in place.
 */
using Android.OS;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Widget;
using MvvmCross.Droid.Views;

namespace Galtetec.Droid.Views
{

    [Activity(Label = "Galtetec", ScreenOrientation = ScreenOrientation.Portrait)]
    [MetaData("android.support.PARENT_ACTIVITY",
           Value = "com.galtetec.HomeView")]
    public class WorkTaskView : BaseTaskView
    {

		protected override void OnViewModelSet()
        {
			SetContentView(Resource.Layout.WorkTaskView);
		    base.OnViewModelSet();
        }		
	}
}
