/*
 * Start screen activity, kept out of the back stack by NoHistory. Each time it becomes visible, it
 * slides three header rows in from the right.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views.Animations;
using Android.Widget;
using MvvmCross.Droid.Views;
using Galtetec.Core.ViewModels;

namespace Galtetec.Droid
{
    [Activity(Label = "Galtetec",
              Theme = "@android:style/Theme.NoTitleBar",
              NoHistory = true,
              LaunchMode = LaunchMode.SingleTop,
              ScreenOrientation = ScreenOrientation.Portrait,
              Icon = "@drawable/icon")]
    public class StartView : MvxActivity
    {
        Button _buttonStart;
        LinearLayout _linearLayout;

        public new StartViewModel ViewModel
        {
            get { return (StartViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        /// <summary>
        /// Only inflates the layout. The animations are in OnStart, so they replay whenever the
        /// activity becomes visible again.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.View_StartScreen);
        }

        protected override void OnStart ()
        {
            base.OnStart ();

            // Offsets are in pixels. 1000, 2000 and 3000 px over 700, 1400 and 2100 ms all move at
            // about 1.43 px/ms, so farther rows simply arrive later.
            var animation0 = new TranslateAnimation(1000, 0, 0, 0);
            animation0.Duration = 700;

            var animation1 = new TranslateAnimation(2000, 0, 0, 0);
            animation1.Duration = 1400;

            var animation2 = new TranslateAnimation(3000, 0, 0, 0);
            animation2.Duration = 2100;

            // These ids must exist in View_StartScreen; a missing one returns null and
            // StartAnimation would throw.
            LinearLayout layout0 = FindViewById<LinearLayout>(Resource.Id.mLlViewStartHeader0);
            LinearLayout layout1 = FindViewById<LinearLayout>(Resource.Id.mLlViewStartHeader1);
            LinearLayout layout2 = FindViewById<LinearLayout>(Resource.Id.mLlViewStartHeader2);

            layout0.StartAnimation(animation0);
            layout1.StartAnimation(animation1);
            layout2.StartAnimation(animation2);

        }
    }
}
