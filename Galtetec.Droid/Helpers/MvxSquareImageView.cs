/*
 * A bindable image view that makes itself square: after the normal measure pass, its measured
 * width is used for both sides, so 300 × 200 becomes 300 × 300.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using MvvmCross.Binding.Droid.Views;

namespace Galtetec.Droid.Helpers
{
    public class MvxSquareImageView : MvxImageView
    {
        public MvxSquareImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public MvxSquareImageView(Context context) : base(context)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            SetMeasuredDimension(MeasuredWidth, MeasuredWidth);
        }
    }
}
