/*
 * Shows the outgoing-contact profile screen, while BaseProfileView styles the action bar, handles
 * Up and disposes the view model.
 */
using Android.App;
using Android.Views;
using MvvmCross.Core.ViewModels;
using Galtetec.Core.ViewModels;
using Galtetec.Core.ViewModels.Base;

namespace Galtetec.Droid.Views
{
	/// <summary>
	/// Outgoing-contact profile, set up the same way as the incoming one.
	/// </summary>
	[Activity(Label = "ContactProfile", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	[MetaData("android.support.PARENT_ACTIVITY", Value = "com.galtetec.HomeView")]
	public class ContactProfileOutgoingView : BaseProfileView
	{
		protected override void OnViewModelSet()
		{
			base.OnViewModelSet();
			// The layout is set after the base call, so BaseProfileView's action bar styling is
			// already done when this content is set.
			SetContentView(Resource.Layout.ContactProfileOutgoingView);

			// Repeats the base class's home and Up settings after the content has been replaced.
			ActionBar.SetDisplayShowHomeEnabled(false);
			ActionBar.SetDisplayHomeAsUpEnabled(true);
		}
	}
}
