using System;

using Android.Content;
using Android.Util;
using Android.Widget;

namespace Galtetec.Droid.Controls
{
	/// <summary>
	/// Relative layout class that duplicates parents view state. Useful for example
	/// when implementing icon + text label component where parent element defines the state (rather than icon and text -element itself).
	/// </summary>
	public class DuplicateParentStateAwareRelativeLayout : RelativeLayout
	{
		/// <summary>
		/// JNI constructor used when the runtime wraps an existing Java instance.
		/// </summary>
		protected DuplicateParentStateAwareRelativeLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
			:
				base(javaReference, transfer)
		{
		}
		public DuplicateParentStateAwareRelativeLayout(Context context) : base(context)
		{
		}
		public DuplicateParentStateAwareRelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
		public DuplicateParentStateAwareRelativeLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		/// <summary>
		/// The base dispatch is not called, so only children with DuplicateParentStateEnabled
		/// receive the pressed state. Other children keep their own state.
		/// </summary>
		protected override void DispatchSetPressed(bool pressed)
		{
			for (int index = 0; index < ChildCount; index++)
			{
				if (GetChildAt(index).DuplicateParentStateEnabled)
				{
					GetChildAt(index).Pressed = pressed;
				}
			}
		}
	}
}
