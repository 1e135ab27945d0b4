/*
 * A linear layout that gives its pressed state only to those direct children that have
 * duplicate-parent-state enabled. Children without that flag keep their own pressed state, so a
 * row can show as pressed while a nested control stays independent.
 */
using System;

using Android.Content;
using Android.Util;
using Android.Widget;

namespace Galtetec.Droid.Controls
{
   
	public class DuplicateParentStateAwareLinearLayout : LinearLayout
	{
		protected DuplicateParentStateAwareLinearLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
			:
				base(javaReference, transfer)
		{
		}
		public DuplicateParentStateAwareLinearLayout(Context context) : base(context)
		{
		}
		public DuplicateParentStateAwareLinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
		public DuplicateParentStateAwareLinearLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		/// <summary>
		/// Replaces the base dispatch without calling it, and visits only direct children; deeper
		/// descendants change only if their own parent passes the state on.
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
