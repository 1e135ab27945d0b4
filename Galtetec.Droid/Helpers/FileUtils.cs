using System;
using Android.Content;
using Android.OS;
using Android.Provider;

namespace Galtetec.Droid.Helpers
{
    public static class FileUtils
    {
        /// <summary>
        /// File-system path behind a file or content Uri (including the external-storage, downloads
        /// and media document providers), or null when the provider exposes none.
        /// </summary>
        public static string GetPath(Context context, Android.Net.Uri uri)
        {
            if (uri.Scheme == "file")
                return uri.Path;

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat && DocumentsContract.IsDocumentUri(context, uri))
            {
                var split = DocumentsContract.GetDocumentId(uri).Split(':');
                if (uri.Authority == "com.android.externalstorage.documents")
                    return split[0] == "primary" ? Android.OS.Environment.ExternalStorageDirectory + "/" + split[1] : null;
                if (uri.Authority == "com.android.providers.downloads.documents")
                {
                    if (split[0] == "raw")
                        return split[1];
                    if (long.TryParse(split[0], out var downloadId))
                        return Query(context, ContentUris.WithAppendedId(Android.Net.Uri.Parse("content://downloads/public_downloads"), downloadId), null, null);
                }
                if (uri.Authority == "com.android.providers.media.documents")
                {
                    var content = split[0] == "image" ? MediaStore.Images.Media.ExternalContentUri
                        : split[0] == "video" ? MediaStore.Video.Media.ExternalContentUri : MediaStore.Audio.Media.ExternalContentUri;
                    return Query(context, content, "_id=?", new[] { split[1] });
                }
            }
            return Query(context, uri, null, null);
        }

        private static string Query(Context context, Android.Net.Uri uri, string selection, string[] args)
        {
            try
            {
                using (var cursor = context.ContentResolver.Query(uri, new[] { MediaStore.MediaColumns.Data }, selection, args, null))
                    return cursor != null && cursor.MoveToFirst() ? cursor.GetString(cursor.GetColumnIndexOrThrow(MediaStore.MediaColumns.Data)) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
