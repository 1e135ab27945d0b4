using Android.App;
using Android.Support.V4.Widget;
using Android.Views;

namespace Galtetec.Droid.Helpers
{
    /// <summary>
    /// Drawer toggle that reports the drawer opening and closing as events. The support toggle
    /// draws its own indicator, so drawerImageRes is not used.
    /// </summary>
    public class MyActionBarDrawerToggle : Android.Support.V7.App.ActionBarDrawerToggle
    {
        public event ActionBarDrawerChangedEventHandler DrawerClosed;
        public event ActionBarDrawerChangedEventHandler DrawerOpened;

        public MyActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, int drawerImageRes, int openDrawerContentDescRes, int closeDrawerContentDescRes)
            : base(activity, drawerLayout, openDrawerContentDescRes, closeDrawerContentDescRes)
        {
        }

        public override void OnDrawerClosed(View drawerView)
        {
            base.OnDrawerClosed(drawerView);
            DrawerClosed?.Invoke(this, new ActionBarDrawerEventArgs { DrawerView = drawerView });
        }

        public override void OnDrawerOpened(View drawerView)
        {
            base.OnDrawerOpened(drawerView);
            DrawerOpened?.Invoke(this, new ActionBarDrawerEventArgs { DrawerView = drawerView });
        }
    }
}
