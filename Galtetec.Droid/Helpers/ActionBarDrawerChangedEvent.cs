/*
 * Declares a delegate type for handlers of action bar drawer events.
 */
using Android.Support.V7.App;
using Android.Support.V4;
using Android.Support.V4.Widget;

namespace Galtetec.Droid.Helpers
{
	public delegate void ActionBarDrawerChangedEventHandler(object s, ActionBarDrawerEventArgs e);

}
