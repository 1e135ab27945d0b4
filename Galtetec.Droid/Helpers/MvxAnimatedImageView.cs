/*
 * A bindable image view that spins itself while IsBusy is true, for example as a busy indicator.
 * Each view builds one rotation animation and reuses it on every start.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using MvvmCross.Binding.Droid.Views;

namespace Galtetec.Droid.Helpers
{
    public class MvxAnimatedImageView : MvxImageView
    {
        private bool _isBusy = false;
        private global::Android.Views.Animations.RotateAnimation _rotateAnimation;

        public MvxAnimatedImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // A full turn about the view's centre (0.5 of its own width and height) every 600 ms;
            // a RepeatCount of -1 repeats it until it is cleared.
            _rotateAnimation = new global::Android.Views.Animations.RotateAnimation(0.0f, 360.0f, global::Android.Views.Animations.Dimension.RelativeToSelf, 0.5f, global::Android.Views.Animations.Dimension.RelativeToSelf, 0.5f)
            {
                Duration = 600L,
                RepeatMode = global::Android.Views.Animations.RepeatMode.Restart,
                RepeatCount = -1
            };
        }

        // Runs the constructor above with no attributes, so the animation is built here too.
        public MvxAnimatedImageView(Context context) : this(context, null)
        {
           
        }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                // Setting true again restarts the spin from 0 degrees; setting false removes the
                // running animation.
                _isBusy = value;

                if (_isBusy)
                    this.StartAnimation(_rotateAnimation);
                else
                    this.ClearAnimation();
            }
        }
    }
}
