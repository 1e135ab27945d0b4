/*
 * An AppCompat text view subclass whose three standard view constructors pass straight to the
 * base, so it can be inflated from layout XML.
 */
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Galtetec.Droid.Controls
{
	public class CustomTextView : Android.Support.V7.Widget.AppCompatTextView
	{
		public CustomTextView(Context context) : base(context)
		{		
		}
		public CustomTextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
		public CustomTextView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}
	}
}
