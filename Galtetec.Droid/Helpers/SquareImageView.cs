/*
 * An image view made square from its measured height: after the normal measure pass, the width is
 * replaced by the height, so 300 × 200 becomes 200 × 200. The constructor that takes a JNI handle
 * lets the runtime wrap an existing Java instance.
 */
using System;

using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Galtetec.Droid.Helpers
{
    public class SquareImageView : ImageView
    {
        public SquareImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SquareImageView(Context context) : base(context)
        {
        }

        protected SquareImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            SetMeasuredDimension(MeasuredHeight, MeasuredHeight);
        }
    }
}
