/*
 * Bitmap helpers that read a contact thumbnail from a content URI, crop a bitmap to an oval, and
 * fetch avatars through a local file cache. Avatars are kept in an Avatars folder under the app's
 * files directory, with a .nomedia marker. Each avatar is stored under the file-name part of its
 * path and is downloaded only when that file is missing.
 */
using System;
using System.IO;
using System.Net.Http;
using Android.Content;
using Android.Graphics;
using Android.Net;

namespace Galtetec.Droid.Helpers
{
    public class PhotoUtils
    {
        public static Bitmap LoadContactPhotoThumbnail(Android.Net.Uri thumbUri, ContentResolver contentResolver)
        {
            Android.Content.Res.AssetFileDescriptor res = null;
            try
            {
                // Opens read-only; a missing item throws FileNotFoundException, which leads to the
                // null return.
                res = contentResolver.OpenAssetFileDescriptor(thumbUri, "r");

                var fd = res.FileDescriptor;

                if (fd != null)
                    return BitmapFactory.DecodeFileDescriptor(fd);
            }
            catch (Java.IO.FileNotFoundException e)
            {
            }
            finally
            {
                // The descriptor is closed on every path, including after a successful decode; a
                // failure to close is ignored.
                if (res != null)
                {
                    try
                    {
                        res.Close();
                    }
                    catch (Java.IO.IOException e)
                    {
                    }
                }
            }

            // Reached when the item was not found or its descriptor had no file handle.
            return null;
        }

        /// <summary>
        /// The output has the input's size; pixels outside the ellipse inscribed in it are
        /// transparent, so a non-square bitmap gives an oval.
        /// </summary>
        public static Bitmap GetCircleBitmap(Bitmap bitmap)
        {
            Bitmap output = Bitmap.CreateBitmap(bitmap.Width,
                    bitmap.Height, Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(output);

            var paint = new Paint();
            var rect = new Rect(0, 0, bitmap.Width, bitmap.Height);
            var rectF = new RectF(rect);

            paint.AntiAlias = true;
            canvas.DrawARGB(0, 0, 0, 0);
            paint.Color = Android.Graphics.Color.Red;
            // The oval's colour serves only as a mask: its opaque area is where the bitmap will
            // show.
            canvas.DrawOval(rectF, paint);

            // SrcIn keeps bitmap pixels only where the oval has already been drawn.
            paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
            canvas.DrawBitmap(bitmap, rect, rect, paint);


            // The input bitmap is recycled, so callers must not use it after this call.
            bitmap.Recycle();


            return output;
        }

        public static async System.Threading.Tasks.Task<Bitmap>  LoadAvatar(Context context, string avatar)
        {
            try
            {
                if (string.IsNullOrEmpty(avatar))
                    return null;
             
                var avatarsDir = new Java.IO.File(context.FilesDir, "Avatars");
                if (!avatarsDir.Exists())
                {
                    avatarsDir.Mkdirs();
                }

                // The .nomedia file keeps media scanners from listing the cached avatars.
                var nomedia = new Java.IO.File(avatarsDir.Path, ".nomedia");
                if(!nomedia.Exists())
                {
                    nomedia.CreateNewFile();
                }

                // Only the last path segment names the local file, so "/u/7/a.png" and
                // "/u/8/a.png" share one cached copy.
                var fileName = System.IO.Path.GetFileName(avatar);
                var localFile = System.IO.Path.Combine(avatarsDir.Path, fileName);

                var jFile = new Java.IO.File(localFile);
                if(!jFile.Exists())
                {
                    using (var httpClient = new HttpClient())
                    {                       
                        var cancellationTokenSource = new System.Threading.CancellationTokenSource();
                        using (var request = new HttpRequestMessage(HttpMethod.Get, "https://server.example/api" + avatar))
                        {
                            var response = await httpClient.SendAsync(request, cancellationTokenSource.Token);
                            // An error answer is not cached as the avatar.
                            response.EnsureSuccessStatusCode();
                            try
                            {
                                using (var contentStream = await response.Content.ReadAsStreamAsync())
                                using (var stream = new FileStream(jFile.Path, FileMode.Create,
                           FileAccess.Write, FileShare.None, 4096, true))
                                    await contentStream.CopyToAsync(stream);
                            }
                            catch
                            {
                                // A failed or cancelled copy removes the partial file, so the
                                // exists check never reuses a broken copy.
                                jFile.Delete();
                                throw;
                            }
                        } 
                    }
                }

                // Decodes the cached file, whether it was just downloaded or already present; a
                // file that is not an image decodes to null.
                return await BitmapFactory.DecodeFileAsync(jFile.ToString());
            }
            catch(System.Threading.Tasks.TaskCanceledException ex)
            {
                // Only cancellation returns null; HTTP status errors and other failures propagate
                // to the caller.
                return null;
            }       
        }
    }
}
