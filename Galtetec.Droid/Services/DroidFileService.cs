/*
 * Moves files between the app's Galtetec folder on external storage, the file server and other
 * apps. OpenFile checks storage permission and builds a path inside that folder. It downloads the
 * file only when no copy is there yet, then opens it: as a map location for geolocation files,
 * otherwise through OpenFileWithApp with a MIME type guessed from the path. The two UploadFile
 * overloads post the same multipart form, from a file path or from bytes. Each transfer stores a
 * fresh CancellationTokenSource on the view model, so the caller can cancel it.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Support.V4.Content;
using Java.IO;
using MvvmCross.Platform;
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Galtetec.Core;
using Galtetec.Core.Exceptions;
using Galtetec.Core.Models;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels;

namespace Galtetec.Droid.Services
{
    internal class DroidFileService : IFileService
    {
        /// <summary>
        /// Both UploadFile overloads post their multipart form to this address.
        /// </summary>
        private const string UploadUrl = "https://files.example/api/postFileA/";
        /// <summary>
        /// 78643200 bytes is 75 × 1024 × 1024, the "75 Mb" named in the size error.
        /// </summary>
        private const int MaxFileSize = 78643200;

        /// <summary>
        /// Builds a Galtetec folder under the public Pictures directory, creating any missing
        /// parent folders first.
        /// </summary>
        private Java.IO.File CreateDirectoryForPictures()
        {
            var dir = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "Galtetec");
            if (!dir.Exists())
            {
                dir.Mkdirs();
            }
            return dir;
        }

        /// <summary>
        /// Returns the Galtetec folder at the external storage root, where downloads are cached. An
        /// empty ".nomedia" file in it tells Android's media scanner to skip the folder. Both steps
        /// run only when the item is missing, so repeated calls do nothing more.
        /// </summary>
        public static Java.IO.File CreateDirectory()
        {
            var dir = new Java.IO.File(Android.OS.Environment.ExternalStorageDirectory, "Galtetec");
            if (!dir.Exists())
            {
                dir.Mkdirs();
            }

            var noMedia = new Java.IO.File(dir.Path, ".nomedia");
            if (!noMedia.Exists())
            {
                noMedia.CreateNewFile();
            }
            return dir;
        }

        public static void OpenFileWithApp(Context context, Java.IO.File url)
        {
            var file = url;
            // The authority, package name plus ".provider", has to match a FileProvider declared
            // in the manifest for GetUriForFile to accept the file.
            Android.Net.Uri uri = FileProvider.GetUriForFile(context, context.ApplicationContext.PackageName + ".provider", file);
            var intent = new Intent(Intent.ActionView);

            // Extensions are matched with Contains anywhere in the path and tested in this order,
            // so the first match wins. For example, "scan.pdf.png" opens as PDF, and
            // "notes.txt.zip" opens as zip because zip is tested before txt.
            if (url.Path.Contains(".doc") || url.Path.Contains(".docx"))
            {
                intent.SetDataAndType(uri, "application/msword");
            }
            else if (url.Path.Contains(".pdf"))
            {
                intent.SetDataAndType(uri, "application/pdf");
            }
            else if (url.Path.Contains(".ppt") || url.Path.Contains(".pptx"))
            {
                intent.SetDataAndType(uri, "application/vnd.ms-powerpoint");
            }
            else if (url.Path.Contains(".xls") || url.Path.Contains(".xlsx"))
            {
                intent.SetDataAndType(uri, "application/vnd.ms-excel");
            }
            else if (url.Path.Contains(".zip") || url.Path.Contains(".rar"))
            {
                intent.SetDataAndType(uri, "application/zip");
            }
            else if (url.Path.Contains(".rtf"))
            {
                intent.SetDataAndType(uri, "application/rtf");
            }
            else if (url.Path.Contains(".wav") || url.Path.Contains(".mp3"))
            {
                // Both .wav and .mp3 get "audio/x-wav".
                intent.SetDataAndType(uri, "audio/x-wav");
            }
            else if (url.Path.Contains(".gif"))
            {
                intent.SetDataAndType(uri, "image/gif");
            }
            else if (url.Path.Contains(".jpg") || url.Path.Contains(".jpeg") || url.Path.Contains(".png"))
            {
                // .png also gets "image/jpeg".
                intent.SetDataAndType(uri, "image/jpeg");
            }
            else if (url.Path.Contains(".txt"))
            {
                intent.SetDataAndType(uri, "text/plain");
            }
            else if (url.Path.Contains(".3gp") || url.Path.Contains(".mpg") || url.Path.Contains(".mpeg") ||
                     url.Path.Contains(".mpe") || url.Path.Contains(".mp4") || url.Path.Contains(".avi"))
            {
                intent.SetDataAndType(uri, "video/*");
            }
            else
            {
                intent.SetDataAndType(uri, "*/*");
            }

            // NewTask is required when starting an activity from a non-activity context such as
            // Application.Context. GrantReadUriPermission lets the chosen app read the content
            // URI.
            intent.AddFlags(ActivityFlags.NewTask);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            context.StartActivity(intent);
        }

        public async Task OpenFile(FileViewModel vm)
        {
            try
            {
                // Checks storage permission and, if it is not granted, asks for it. If the request
                // result has no Storage entry, the earlier checked status stays in use.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (status != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    if (results.ContainsKey(Permission.Storage))
                    {
                        status = results[Permission.Storage];
                    }
                }

                // Both Granted and Unknown let the method go on; any other status stops it with an
                // exception.
                if (status != PermissionStatus.Granted && status != PermissionStatus.Unknown)
                {
                    throw new Exception("Storage permission denided.");
                }

                // IsBusy is cleared in the finally block, so it is reset on success, cancellation
                // and failure alike.
                vm.IsBusy = true;

                var basePath = System.IO.Path.GetFullPath(CreateDirectory().Path);
                // GetFullPath resolves ".." segments before the prefix check. For example,
                // FileName "../Secret.TXT" becomes "../secret.txt", resolves to the folder above
                // Galtetec, fails the check and throws. Lowercasing gives the same cached file
                // name however the server cases it.
                var filePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, vm.FileName.ToLower()));
                // Adding the separator keeps a sibling folder whose name merely starts with
                // "Galtetec" from passing the prefix check.
                var basePrefix = basePath.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                if (!filePath.StartsWith(basePrefix, StringComparison.Ordinal))
                {
                    throw new System.IO.FileNotFoundException();
                }
                var file = new Java.IO.File(filePath);

                // A file already on disk counts as cached and is opened without any server call.
                if (!file.Exists())
                {
                    // The server returns a status and, on success, the download link in
                    // result.href.
                    var viewFile = await Mvx.Resolve<IGaltetecService>().ViewFile(GaltetecSingletone.Token, vm.Id);
                    if (viewFile.status == "error")
                    {
                        throw new System.IO.FileNotFoundException();
                    }

                    using (var httpClient = new HttpClient())
                    {
                        // The token source is stored on the view model so the UI can cancel the
                        // download while it runs.
                        vm.CancellationTokenSource = new CancellationTokenSource();
                        using (var request = new HttpRequestMessage(HttpMethod.Get, viewFile.result.href))
                        {
                            try
                            {
                                var response = await httpClient.SendAsync(request, vm.CancellationTokenSource.Token);
                                response.EnsureSuccessStatusCode();
                                using (var contentStream = await response.Content.ReadAsStreamAsync())
                                using (Stream stream = new FileStream(file.Path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
                                {
                                    await contentStream.CopyToAsync(stream);
                                }
                            }
                            catch
                            {
                                // A partly written file is deleted so the existence check above
                                // does not treat it as cached next time; the exception is then
                                // rethrown unchanged.
                                file.Delete();
                                throw;
                            }
                        }
                    }
                }

                // Geolocation files hold JSON with latlong and title fields. For example, latlong
                // "50.45,30.52" and title "Office" give "geo:50.45,30.52?q=50.45,30.52(Office)",
                // which a maps app shows as a labelled pin.
                if (vm.FileType == FileType.Geolocation)
                {
                    var reader = new BufferedReader(new FileReader(file));
                    var builder = new StringBuilder();
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        builder.AppendLine(line);
                    }
                    reader.Close();

                    var geolocation = JsonConvert.DeserializeObject<Geolocation>(builder.ToString());
                    var geoUri = Android.Net.Uri.Parse(string.Format("geo:{0}?q={1}({2})", geolocation.latlong, geolocation.latlong, geolocation.title));
                    var mapIntent = new Intent(Intent.ActionView, geoUri);
                    mapIntent.AddFlags(ActivityFlags.NewTask);
                    Application.Context.StartActivity(mapIntent);
                    return;
                }

                OpenFileWithApp(Application.Context, file);
            }
            catch (TaskCanceledException)
            {
            }
            finally
            {
                vm.IsBusy = false;
            }
        }

        /// <summary>
        /// The size is written into FileObj before the check, so the serialised fileObj field
        /// carries it. Length() is cast to int, which holds any size up to the 75 MB limit. A file
        /// over the limit throws before any network traffic.
        /// </summary>
        public async Task UploadFile(string path, FileViewModel vm)
        {
            var file = new Java.IO.File(path);
            vm.FileObj.size = (int)file.Length();
            if (vm.FileObj.size > MaxFileSize)
            {
                throw new FileIsTooLargeException("File is too large. Size must be less then 75 Mb");
            }

            using (var client = new HttpClient())
            using (var content = new MultipartFormDataContent())
            {
                // The form fields are token, the JSON fileObj, and fileData carrying the content
                // under FileObj.name.
                content.Add(new StringContent(GaltetecSingletone.Token), "token");
                var fileObj = JsonConvert.SerializeObject(vm.FileObj);
                content.Add(new StringContent(fileObj), "fileObj");
                // The FileStream is owned by StreamContent and is disposed along with the
                // multipart content.
                var fileContent = new StreamContent(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true));
                content.Add(fileContent, "fileData", vm.FileObj.name);

                vm.CancellationTokenSource = new CancellationTokenSource();
                try
                {
                    var response = await client.PostAsync(UploadUrl, content, vm.CancellationTokenSource.Token);
                    response.EnsureSuccessStatusCode();
                    var result = await response.Content.ReadAsStringAsync();
                    // Any status other than "ok", compared without regard to case, is reported as
                    // NotEnoughStorageException.
                    if (!JsonConvert.DeserializeObject<PostFileRequestResult>(result).status.Equals("ok", StringComparison.OrdinalIgnoreCase))
                    {
                        throw new NotEnoughStorageException("Not enought storage space");
                    }
                }
                catch (ObjectDisposedException)
                {
                    throw new TaskCanceledException();
                }
            }
        }

        /// <summary>
        /// Sends the same form as the path overload, but from bytes already in memory; the size is
        /// just the array length.
        /// </summary>
        public async Task UploadFile(byte[] data, FileViewModel vm)
        {
            vm.FileObj.size = data.Length;
            if (vm.FileObj.size > MaxFileSize)
            {
                throw new FileIsTooLargeException("File is too large. Size must be less then 75 Mb");
            }

            using (var client = new HttpClient())
            using (var content = new MultipartFormDataContent())
            {
                content.Add(new StringContent(GaltetecSingletone.Token), "token");
                var fileObj = JsonConvert.SerializeObject(vm.FileObj);
                content.Add(new StringContent(fileObj), "fileObj");
                var fileContent = new ByteArrayContent(data);
                content.Add(fileContent, "fileData", vm.FileObj.name);

                vm.CancellationTokenSource = new CancellationTokenSource();
                try
                {
                    var response = await client.PostAsync(UploadUrl, content, vm.CancellationTokenSource.Token);
                    response.EnsureSuccessStatusCode();
                    var result = await response.Content.ReadAsStringAsync();
                    if (!JsonConvert.DeserializeObject<PostFileRequestResult>(result).status.Equals("ok", StringComparison.OrdinalIgnoreCase))
                    {
                        throw new NotEnoughStorageException("Not enought storage space");
                    }
                }
                catch (ObjectDisposedException)
                {
                    throw new TaskCanceledException();
                }
            }
        }
    }
}
