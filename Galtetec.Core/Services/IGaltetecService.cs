using System.Collections.Generic;
using System.Threading.Tasks;
using Galtetec.Core.Models;

namespace Galtetec.Core.Services
{
    public interface IGaltetecService
    {

        /// <summary>
        /// Empty lang is the default, so callers that pass no language still match this signature;
        /// the id returned feeds Verify and CreateUser.
        /// </summary>
        Task<RegistrationModel> Register(string phoneNumber, string lang = "");

        Task<VerificationModel> Verify(string id, string code);

        Task<VerificationModel> CreateUser(string id, string code, string name);

        Task<ProfileResult> InitMe(string token);

        /// <summary>
        /// Unlike the other members this is synchronous and takes no token.
        /// </summary>
        List<ProfileModel> GetProfilesList();


        Task<List<Contact>> GetContacts(string token);


        Task<List<TaskEventData>> GetMyTasks(string token);
        /// <summary>
        /// An eventId of -1 is the default and marks a call made with no starting event.
        /// </summary>
        Task<Feed> GetFeed(string token, int count, int eventId = -1);
        Task AddEvent(PostData ev);

        Task<AllDataResult> InitAllData(string token, string platform);

        /// <summary>
        /// fromDate is a double rather than a DateTime, so callers must pass the same numeric time
        /// form the server expects.
        /// </summary>
        Task<GetDataResultWithLog> GetData(string token, double fromDate, int lastCheckId);
        Task<SyncDataResult> Sync(SyncData syncData);
        
        Task<List<TaskEventData>> GetContactTasks(string token, string id);
        Task<string> PostAvatar(PostAvatarModel postAvatarModel);
        Task<ViewFileModel> ViewFile(string token, string fileId);


        Task<bool> SetLastActivity(string token, string tz);

        Task<LastActivityResult> GetLastActivity(string userId);

        Task EditTaskSort(string token, TaskSort taskSort);

    }
}
