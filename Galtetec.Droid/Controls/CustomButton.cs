/*
 * An AppCompat button subclass whose three standard view constructors pass straight to the base,
 * so it can be inflated from layout XML.
 */
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Galtetec.Droid.Controls
{
	public class CustomButton : Android.Support.V7.Widget.AppCompatButton
	{
		public CustomButton(Context context) : base(context)
		{
		}

		public CustomButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public CustomButton(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}
	}
}
