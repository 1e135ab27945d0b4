/*
 * Opens an email app addressed to the given address, using a mailto: URI in an ActionSendto intent
 * started through the MvvmCross task helper.
 */
using Android.Content;

using Android.Net;

using MvvmCross.Platform.Droid.Platform;
using Galtetec.Core.Services;

namespace Galtetec.Droid
{
    public class MvxSendEmailTask : MvxAndroidTask, IMvxSendEmailTask
    {
        public void SendEmail(string email)
        {
            var intent = new Intent(Intent.ActionSendto); var uri = Uri.FromParts("mailto", email, null);

            intent.SetData(uri);
            
            this.StartActivity(intent);
        }
    }
}
