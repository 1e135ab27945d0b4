using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;

namespace Galtetec.Droid.CropImageUtils
{
    /// <summary>
    /// Crops the image given as "data" (a Uri) or "image-path" to the largest centred rectangle of
    /// aspectX:aspectY, scales it to outputX x outputY when "scale" is set, and returns the bitmap
    /// in the result's "data" extra.
    /// </summary>
    [Activity(NoHistory = true)]
    public class CropImage : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            var extras = Intent.Extras;
            var uri = extras.GetParcelable("data") as Android.Net.Uri;
            var source = uri != null
                ? BitmapFactory.DecodeStream(ContentResolver.OpenInputStream(uri))
                : BitmapFactory.DecodeFile(extras.GetString("image-path"));
            if (source == null)
            {
                SetResult(Result.Canceled);
                Finish();
                return;
            }

            int aspectX = extras.GetInt("aspectX", 1), aspectY = extras.GetInt("aspectY", 1);
            int width = source.Width, height = width * aspectY / aspectX;
            if (height > source.Height)
            {
                height = source.Height;
                width = height * aspectX / aspectY;
            }
            var result = Bitmap.CreateBitmap(source, (source.Width - width) / 2, (source.Height - height) / 2, width, height);
            if (extras.GetBoolean("scale"))
                result = Bitmap.CreateScaledBitmap(result, extras.GetInt("outputX", width), extras.GetInt("outputY", height), true);

            var data = new Intent();
            data.PutExtra("data", result);
            SetResult(Result.Ok, data);
            Finish();
        }
    }
}
