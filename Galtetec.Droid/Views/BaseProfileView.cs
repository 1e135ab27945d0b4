/*
 * Shared base for profile screens. It styles the action bar with up navigation, the profile title,
 * the app icon and a bold condensed font on the platform title view. When home is tapped it closes
 * through the view model, and it disposes a disposable view model on destroy.
 */
using System;
using Android.App;
using Android.Views;
using MvvmCross.Core.ViewModels;
using Galtetec.Core.ViewModels.Base;

namespace Galtetec.Droid.Views
{
	public abstract class BaseProfileView : BaseView
	{
		protected override void OnViewModelSet()
		{
			base.OnViewModelSet();
			ActionBar.SetDisplayHomeAsUpEnabled(true);
			ActionBar.SetDisplayShowHomeEnabled(false);

			// Looks up the platform's action bar title view by name. Where the platform has no such
			// view, the title keeps its default font.
			int actionBarTitleId = Resources.GetIdentifier("action_bar_title", "id", "android");
			var actionBarTitle = FindViewById<Android.Widget.TextView>(actionBarTitleId);

			var typeFace = Android.Graphics.Typeface.CreateFromAsset(ApplicationContext.Assets, "fonts/RobotoCondensed-Regular.ttf");
			actionBarTitle?.SetTypeface(typeFace, Android.Graphics.TypefaceStyle.Bold);

			ActionBar.Title = Resources.GetString(Resource.String.profile);
			ActionBar.SetIcon(Resource.Drawable.ab_app_icon);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				// Home runs the view model's CloseCommand and plays a slide-right animation. The
				// view model must derive from BaseViewModel, because the cast result is used
				// directly.
				case Android.Resource.Id.Home:
					{
						(ViewModel as BaseViewModel).CloseCommand.Execute(null);
						this.OverridePendingTransition(Resource.Animation.Slide_In_Left, Resource.Animation.Slide_Out_Right);
						return true;
					}
			}

			return base.OnOptionsItemSelected(item);
		}

		protected override void OnDestroy()
		{
			if (ViewModel is IDisposable)
				(ViewModel as IDisposable).Dispose();
			base.OnDestroy();
		}
	}
}
