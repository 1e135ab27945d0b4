/*
 * Logs crash or error reports and posts them as JSON to a web endpoint. SendCrashReport takes the
 * app version from the device info service when none is given. It builds a footer of OS and device
 * details and posts the token, the message and the footer in one blocking request. Any exception
 * inside is logged and swallowed, so callers never see a failure. DroidReportService exposes this
 * through the core IReportService.
 */
using Android.OS;
using Android.Util;
using MvvmCross.Platform;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Text;
using Galtetec.Core;
using Galtetec.Core.Services;

namespace Galtetec.Droid.Helpers
{
    public static class Reporting
    {
        public static void SendCrashReport(string message, string version)
        {
            try
            {             
                // A missing token is sent as the literal text "null".
                var token = GaltetecSingletone.Token ?? "null";

                if(string.IsNullOrEmpty(version))
                {
                    version = Mvx.Resolve<IDeviceInfoService>().GetAppVersion();
                }
              
                Log.Error("GALTETEC", message);


                var footer = "Debug-info:";
                // OS Version
                footer += "\n OS Version: (" + Build.VERSION.Incremental + ")";

                // OS API Level
                footer += "\n OS API Level: " + Build.VERSION.Sdk;

                // Device
                footer += "\n Device: " + Build.Device;

                // Model
                footer += "\n Model (and Product): " + Build.Model + " (" + Build.Product + ")";
                footer += "\n Version: " + version;

                using (WebClient wc = new WebClient())
                {
                    var json = JsonConvert.SerializeObject(new { token, message, footer });
                    var data = Encoding.Default.GetBytes(json);

                    wc.Headers.Add("Content-Type", "application/json");
                    // UploadData blocks the calling thread until the server answers; the response
                    // body is read but not used.
                    byte[] response = wc.UploadData("https://server.example/api/crash/", "POST", data);
                    string responseInString = Encoding.Default.GetString(response);
                  
                }

            }
            catch (Exception ex)
            {
                Log.Error("GALTETEC", ex.Message);
            }         
        }
      
    }

    public class DroidReportService : IReportService
    {
        public void SendReport(string message, string version)
        {
            Reporting.SendCrashReport(message, version);
        }
    }
}
