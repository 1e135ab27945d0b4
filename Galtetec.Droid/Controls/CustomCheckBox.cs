/*
 * An AppCompat check box subclass whose three standard view constructors pass straight to the
 * base, so it can be inflated from layout XML.
 */
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Galtetec.Droid.Controls
{
	public class CustomCheckBox : Android.Support.V7.Widget.AppCompatCheckBox
	{
		public CustomCheckBox(Context context) : base(context)
		{
		}

		public CustomCheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public CustomCheckBox(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}		
	}
}
