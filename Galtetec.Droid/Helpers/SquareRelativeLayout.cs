/*
 * A relative layout that reports a square size equal to its measured height, so 400 × 250 becomes
 * 250 × 250.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Galtetec.Droid.Helpers
{
    public class SquareRelativeLayout : RelativeLayout
    {
        protected SquareRelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public SquareRelativeLayout(Context context) : base(context)
        {
        }

        public SquareRelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SquareRelativeLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        /// <summary>
        /// Children keep the sizes the base pass gave them against the original specs; only this
        /// layout's own measured width is replaced.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            SetMeasuredDimension(MeasuredHeight, MeasuredHeight);
        }

    }
}
