/*
 * When the process starts, initialises the CurrentActivity plugin with this application, so that
 * plugin can report the current activity.
 */
using System;


using System.Resources;



using Android.App;
using Android.OS;
using Android.Runtime;



namespace Galtetec.Droid
{
    [Application(Debuggable = false)]
    public class MainApplication : Application
    {
        public MainApplication(IntPtr handle, JniHandleOwnership transer) : base(handle, transer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this);
        }
    } 
}
