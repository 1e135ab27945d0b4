/*
 * Base activity for the app's screens. It records itself as the current activity for plugins and
 * keeps the static GaltetecService.IsVisible flag true only while an activity is resumed. It
 * disposes a disposable view model on destroy and forwards permission results to the permissions
 * plugin.
 */
using MvvmCross.Droid.Views;
using Galtetec.Core.ViewModels;
using System;
using Android.OS;
using Android.Runtime;
using Plugin.CurrentActivity;
using Galtetec.Core.Services;
using Android.Util;
using MvvmCross.Platform;
using Android.Content;

namespace Galtetec.Droid.Views
{
	public abstract class BaseView : MvxActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			CrossCurrentActivity.Current.Activity = this;
			Log.Debug("TASKDBG", "BaseView OnCreate():  BaseView");
		}

		protected override void OnResume()
		{
			base.OnResume();
			// When one activity opens another, Android pauses the old one before resuming the new
			// one, so the flag ends up true.
			GaltetecService.IsVisible = true;
		}

		protected override void OnPause()
		{
			base.OnPause();
			GaltetecService.IsVisible = false;

		}

		protected override void OnDestroy()
		{
			if (ViewModel is IDisposable)
				(ViewModel as IDisposable).Dispose();
			base.OnDestroy();
		}

		protected override void OnNewIntent(Android.Content.Intent intent)
		{
			base.OnNewIntent(intent);
			Log.Debug("TASKDBG", "OnNewIntent():  BaseView" + intent);
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}
	}
}
