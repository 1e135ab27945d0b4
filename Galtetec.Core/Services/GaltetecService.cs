/*
 * Wraps the task service's HTTP API behind IGaltetecService. Each call builds a URL from ApiUrl
 * and sends one GET or POST through a new HttpClient. It then calls EnsureSuccessStatusCode, so
 * any non-2xx status throws HttpRequestException before the body is read, and deserializes the
 * JSON with Json.NET, often unwrapping a wrapper's result field. Sync and GetMyTasks pass
 * EventConverter so event payloads deserialize through it. A static PushEvent lets other code
 * forward push messages to subscribers without holding an instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Galtetec.Core.Models;
using Newtonsoft.Json.Linq;
using MvvmCross.Platform;
using SQLite.Net.Async;

namespace Galtetec.Core.Services
{
    public class GaltetecService : IGaltetecService
    {
        /// <summary>
        /// Every request in this class is built from this mutable static, so reassigning it
        /// redirects all instances at once.
        /// </summary>
        public static string ApiUrl = "https://tasks-service.example/api";
        public const string StaticUrl = "https://tasks-service.example/api";

        /// <summary>
        /// Posts a JSON body holding the number and language to /new_number/ and returns the parsed
        /// registration reply.
        /// </summary>
        public async Task<RegistrationModel> Register(string phoneNumber, string lang)
        {
            var httpClient = new HttpClient();
            var value = JsonConvert.SerializeObject(new NumberModel { number = phoneNumber, lang = lang });
            var response = await httpClient.PostAsync(ApiUrl + "/new_number/", new StringContent(value, Encoding.UTF8, "application/json"));
            response.EnsureSuccessStatusCode();
            string content = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<RegistrationModel>(content);
        }

        public async Task<RegistrationModel> RegisterOld(string phoneNumber)
        {
            var httpClient = new HttpClient();
            // The phone number is escaped because a leading '+' would otherwise be decoded as a
            // space in the query string; sendSms=true is sent on every call.
            var response = await httpClient.GetAsync(ApiUrl + string.Format(@"/number/?number={0}&sendSms=true", Uri.EscapeDataString(phoneNumber)));
            response.EnsureSuccessStatusCode();
            string content = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<RegistrationModel>(content);
        }

        public async Task<VerificationModel> Verify(string id, string code)
        {
            var httpClient = new HttpClient();
            // id and code are inserted unescaped, so they must already be URL-safe.
            var response = await httpClient.GetAsync(ApiUrl + string.Format(@"/verify/?_id={0}&code={1}", id, code));
            response.EnsureSuccessStatusCode();
            string content = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<VerificationModel>(content);
        }

        public async Task<VerificationModel> CreateUser(string id, string code, string name)
        {
            var httpClient = new HttpClient();
            // Same /verify/ endpoint as Verify with regName added; the name is escaped because it
            // can contain spaces or non-ASCII letters.
            var response = await httpClient.GetAsync(ApiUrl + string.Format(@"/verify/?_id={0}&code={1}&regName={2}", id, code, Uri.EscapeDataString(name)));
            response.EnsureSuccessStatusCode();
            string content = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<VerificationModel>(content);
        }

        public async Task RegisterPush(string token, string device, string device_type, string deviceId, string lang, string version)
        {
            var httpClient = new HttpClient();
            // All six values go into the query string unescaped, and the response body is never
            // read, so success here means only a 2xx status.
            var url = ApiUrl + string.Format(@"/add_device_token/?token={0}&device={1}&device_type={2}&device_id={3}&lang={4}&version={5}", token, device, device_type, deviceId, lang, version);

            var response = await httpClient.GetAsync(url);
            response.EnsureSuccessStatusCode();
        }

        public async Task<ProfileResult> InitMe(string token)
        {
            var httpClient = new HttpClient();
            var response = await httpClient.GetAsync(ApiUrl + string.Format(@"/initMe/?token={0}", token));
            response.EnsureSuccessStatusCode();
            string content = await response.Content.ReadAsStringAsync();
            // Only the wrapper's result is returned; a JSON object without a result field yields
            // null rather than an exception.
            return JsonConvert.DeserializeObject<ProfileModel>(content).result;
        }

        public async Task<AllDataResult> InitAllData(string token, string platform)
        {
            var httpClient = new HttpClient();
            var response = await httpClient.GetAsync(ApiUrl + string.Format(@"/initAllData/?token={0}&platform={1}", token, platform));
            response.EnsureSuccessStatusCode();
            string content = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<AllData>(content).result;
        }

        public async Task<GetDataResultWithLog> GetData(string token, double fromDate, int lastCheckId)
        {
            var httpClient = new HttpClient();
            // InvariantCulture keeps the decimal point stable: fromDate 1.5 is formatted as "1.5"
            // even on a device whose culture would write "1,5", which the server could not parse.
            var url = ApiUrl + string.Format(CultureInfo.InvariantCulture, @"/getData/?token={0}&fromDate={1}&lastEvent={2}", token, fromDate, lastCheckId);
            var response = await httpClient.GetAsync(url);
            response.EnsureSuccessStatusCode();
            string content = await response.Content.ReadAsStringAsync();
            var data = JsonConvert.DeserializeObject<GetData>(content);
            // RawData is set to an empty string here, whereas Sync stores the full response text.
            return new GetDataResultWithLog { RawData = "", GetData = data.result };
        }

        public async Task<SyncDataResult> Sync(SyncData syncData)
        {
            var httpClient = new HttpClient();
            var json = JsonConvert.SerializeObject(syncData);
            var response = await httpClient.PostAsync(ApiUrl + "/sync/", new StringContent(json, Encoding.UTF8, "application/json"));
            // A 500 is turned into a plain Exception with message "500" before
            // EnsureSuccessStatusCode runs, so callers can tell a server error apart from other
            // failures, which arrive as HttpRequestException.
            if (response.StatusCode == HttpStatusCode.InternalServerError)
            {
                throw new Exception("500");
            }
            response.EnsureSuccessStatusCode();
            string content = await response.Content.ReadAsStringAsync();

            // EventConverter is applied while parsing the sync reply, and the unparsed response
            // text is then kept on the result alongside the parsed fields.
            var res = JsonConvert.DeserializeObject<SyncDataResponce>(content, new EventConverter());
            res.result.RawData = content;
            return res.result;
        }

        public async Task<string> PostAvatar(PostAvatarModel postAvatarModel)
        {
            var httpClient = new HttpClient();

            // BinaryConverter is passed so that binary values in the model are written as base64
            // strings inside the JSON.
            var json = JsonConvert.SerializeObject(postAvatarModel, new BinaryConverter());
            var response = await httpClient.PostAsync(ApiUrl + "/postAvatar/", 
                new StringContent(json,
                Encoding.UTF8, "application/x-www-form-urlencoded"));
            response.EnsureSuccessStatusCode();
            string content = await response.Content.ReadAsStringAsync();

            // Returns only the avatar string from the reply.
            return JsonConvert.DeserializeObject<AvatarModel>(content).avatar;
        }



        /// <summary>
        /// Makes no network request and returns whatever FakeGaltetecService supplies.
        /// </summary>
        public List<ProfileModel> GetProfilesList()
        {
            var fakeService = new FakeGaltetecService();
            return fakeService.GetProfilesList();
        }

        public async Task<List<Contact>> GetLastEvents(string token, string eventId)
        {
            var httpClient = new HttpClient();
            // Sends the same /getUsers/ request as GetContacts, carrying only the token.
            var response = await httpClient.GetAsync(ApiUrl + string.Format(@"/getUsers/?token={0}", token));
            response.EnsureSuccessStatusCode();
            string content = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<Contacts>(content).result;
        }
        public async Task<List<TaskEventData>> GetContactTasks(string token, string id)
        {
            var httpClient = new HttpClient();
            // The contact id is sent as userId without escaping.
            var response = await httpClient.GetAsync(ApiUrl + string.Format(@"/getContactTasks/?token={0}&userId={1}", token, id));
            response.EnsureSuccessStatusCode();
            string content = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<Tasks>(content).result;
        }
        public async Task<List<Contact>> GetLastEvent(string token)
        {
            var httpClient = new HttpClient();
            // Unlike GetLastEvents, this one calls /getLastEvents/ and returns that endpoint's
            // contact list.
            var response = await httpClient.GetAsync(ApiUrl + string.Format(@"/getLastEvents/?token={0}", token));
            response.EnsureSuccessStatusCode();
            string content = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<Contacts>(content).result;
        }

        public async Task<List<Contact>> GetContacts(string token)
        {
            var httpClient = new HttpClient();
            var response = await httpClient.GetAsync(ApiUrl + string.Format(@"/getUsers/?token={0}", token));
            response.EnsureSuccessStatusCode();
            string content = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<Contacts>(content).result;
        }

        public async Task<List<TaskEventData>> GetMyTasks(string token)
        {
            var httpClient = new HttpClient();
            var response = await httpClient.GetAsync(ApiUrl + string.Format(@"/getMyTasks/?token={0}", token));
            response.EnsureSuccessStatusCode();
            string content = await response.Content.ReadAsStringAsync();
            // EventConverter is used here, while GetContactTasks parses the same Tasks wrapper
            // without it.
            return JsonConvert.DeserializeObject<Tasks>(content, new EventConverter()).result;
        }

        public async Task<Feed> GetFeed(string token, int count, int eventId = -1)
        {
            var httpClient = new HttpClient();
            var url = "";
            // -1 is the default that means no paging anchor: GetFeed(t, 20) requests
            // ?token=t&count=20, while GetFeed(t, 20, 57) adds event_id=57 between them.
            if (eventId == -1)
                url = ApiUrl + string.Format(@"/getFeedEvents/?token={0}&count={1}", token, count);
            else
                url = ApiUrl + string.Format(@"/getFeedEvents/?token={0}&event_id={1}&count={2}", token, eventId, count);

            var response = await httpClient.GetAsync(url);
            response.EnsureSuccessStatusCode();
            string content = await response.Content.ReadAsStringAsync();

            var resp = JsonConvert.DeserializeObject<Events>(content);

            // Flattens the reply's result into a Feed with its event list and the remain value.
            return new Feed { Events = resp.result.events, Remain = resp.result.remain };
        }

        public async Task AddEvent(PostData ev)
        {
            var httpClient = new HttpClient();
            var value = JsonConvert.SerializeObject(ev);
            var response = await httpClient.PostAsync(ApiUrl + "/newEvent/", new StringContent(value, Encoding.UTF8, "application/json"));
            response.EnsureSuccessStatusCode();

        }

        public async Task<bool> SetLastActivity(string token, string timeZone)
        {
            var httpClient = new HttpClient();
            // The time zone is sent under the JSON key "type", and the token travels in the URL
            // path rather than the body.
            var jReq = JObject.FromObject(new { type = timeZone });
            var response = await httpClient.PostAsync(ApiUrl + "/last_activity/" + token + "/", new StringContent(jReq.ToString(), Encoding.UTF8, "application/json"));
            response.EnsureSuccessStatusCode();
            string content = await response.Content.ReadAsStringAsync();
            // The body is read but ignored, and a failed status throws earlier, so this method
            // only ever returns true.
            return true;
        }

        public async Task<LastActivityResult> GetLastActivity(string userId)
        {
            var httpClient = new HttpClient();
            // Requests another user's last activity by id in the path, with no token attached.
            var response = await httpClient.GetAsync(ApiUrl + "/last_activity/" + userId+"/");
            response.EnsureSuccessStatusCode();
            string content = await response.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<LastActivityResult>(content);
        }

        public async Task<ViewFileModel> ViewFile(string token, string fileId)
        {
            var httpClient = new HttpClient();
            // Token and file id are placed as path segments, unescaped.
            var response = await httpClient.GetAsync(ApiUrl + string.Format(@"/view_file/{0}/{1}/", token, fileId));
            response.EnsureSuccessStatusCode();
            string content = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ViewFileModel>(content);
        }

        public async Task EditTaskSort(string token, TaskSort taskSort)
        {
            var httpClient = new HttpClient();
            // The anonymous object serializes as {"token": ..., "items": ...}, with the TaskSort
            // nested under items.
            var jReq = JObject.FromObject(new { token, items = taskSort });
            var response = await httpClient.PostAsync(ApiUrl + "/editTasksSort/", new StringContent(jReq.ToString(), Encoding.UTF8, "application/json"));
            response.EnsureSuccessStatusCode();
            string content = await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Handlers return a Task, but OnPushEvent does not await it.
        /// </summary>
        public delegate Task PushEventHandler(PushEventArgs e);

        public static event PushEventHandler PushEvent;
        /// <summary>
        /// Invokes subscribers synchronously on the caller's thread; with several handlers only the
        /// last one's Task is returned by the multicast call, and it is discarded, so exceptions
        /// thrown inside async handlers are not observed here.
        /// </summary>
        public static void OnPushEvent(string message)
        {
            // With no subscribers the message is silently dropped.
            if (PushEvent != null)
            {
                PushEvent(new PushEventArgs(message));
            }
        }
        /// <summary>
        /// Static, so one value is shared across the whole process.
        /// </summary>
        public static bool IsVisible { get; set; }

    }
}
