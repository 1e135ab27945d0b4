using Android.Util;
using Galtetec.Core.Services;

namespace Galtetec.Droid.Services
{
    public class DroidLogService : ILogService
    {
        public void Log(string message)
        {
            // All app logs share the "GALTETEC" tag.
            Android.Util.Log.Debug("GALTETEC", message);
        }
    }
}
