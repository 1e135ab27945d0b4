/*
 * Event data for drawer callbacks: the drawer view, how far it has slid, and its new state.
 */
using Android.Views;
using System;

namespace Galtetec.Droid.Helpers
{
    public class ActionBarDrawerEventArgs : EventArgs
    {
        public View DrawerView { get; set; }
        public float SlideOffset { get; set; }
        public int NewState { get; set; }
    }
}
