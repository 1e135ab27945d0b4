/*
 * An ImageButton whose image can be set from a drawable resource name, so a binding can assign a
 * string. The write-only setter looks the name up among the app package's drawables and applies
 * the resulting id.
 */
using Android.Content;
using Android.Widget;
using Android.Util;

namespace Galtetec.Droid.Controls
{
	public class BindableImageButton : ImageButton
	{
		/// <summary>
		/// Used by the Xamarin runtime when it wraps an existing Java instance.
		/// </summary>
		protected BindableImageButton(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}
        public BindableImageButton(Context context) 
            : base(context) 
        {
        }

        public BindableImageButton(Context context, IAttributeSet attrs) 
            : base(context, attrs) 
        {
        }

        public BindableImageButton(Context context, IAttributeSet attrs, int defStyle) 
            : base(context, attrs, defStyle) 
        {
        }

        public string ImageResource 
		{ 
			set 
			{
				int drawableResId = Resources.GetIdentifier(value, "drawable", Context.PackageName);
				SetImageResource(drawableResId);
			}
		}
	}
}
