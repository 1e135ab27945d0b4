/*
 * Opens a URL in whichever activity handles a view intent. The intent is started through the
 * MvvmCross Android task helper.
 */
using Android.Content;

using Android.Net;

using MvvmCross.Platform.Droid.Platform;

using Galtetec.Core.Services;



namespace Galtetec.Droid
{

    public class DroidIOpenUrlTaskTask : MvxAndroidTask, IOpenUrlTask

    {

        private Context _context;



        public void OpenUrl(string url)

        {

            var uri = Uri.Parse(url);

            var intent = new Intent(Intent.ActionView, uri);



            // Starting an intent that no activity handles would throw; this check makes the call
            // do nothing instead.
            if (intent.ResolveActivity(_context.PackageManager) != null)

            {

                this.StartActivity(intent);

            }



        }



        public DroidIOpenUrlTaskTask(Context context)

        {

            _context = context;

        }
    }
}
