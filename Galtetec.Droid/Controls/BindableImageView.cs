/*
 * An image view whose drawable can be set by resource name, so a plain string such as a bound
 * value picks the image. Each time the name is set, it is looked up among the app's own drawables.
 */
using System;
using Android.Graphics;
using Android.Widget;
using Android.Util;
using Android.Runtime;
using Android.Content;
using Android.Views;

namespace Galtetec.Droid.Controls
{
    public class BindableImageView : ImageView
    {
        protected BindableImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public BindableImageView(Context context) : base(context)
        {
        }

        public BindableImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public BindableImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public string ImageResource
        {
            set
            {
                // A name with no matching drawable resolves to 0.
                var resId = Resources.GetIdentifier(value, "drawable", Context.PackageName);
                SetImageResource(resId);
            }
        }
       
    }
}
