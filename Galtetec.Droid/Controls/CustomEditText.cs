/*
 * An AppCompat edit text subclass whose three standard view constructors pass straight to the
 * base, so it can be inflated from layout XML.
 */
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Galtetec.Droid.Controls
{
	public class CustomEditText : Android.Support.V7.Widget.AppCompatEditText
	{
		public CustomEditText(Context context) : base(context)
		{
		}

		public CustomEditText(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public CustomEditText(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}
	}
}
