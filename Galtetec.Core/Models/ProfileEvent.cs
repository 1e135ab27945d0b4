/*
 * Plain JSON shapes for profile and registration replies. ProfileModel and RegistrationModel are
 * envelopes that pair a status with a result. ProfileResult nests Profile, Location and TaskSort
 * beside account values such as phone, token and file sizes, and AddContactRequestFrom reuses
 * Profile and Location together with its own id and lang.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Galtetec.Core.Models
{
    public class ProfileModel
    {
        public string status { get; set; }
        public ProfileResult result { get; set; }
    }

    public class Profile
    {
        public string description { get; set; }
        public bool emailNotifications { get; set; }
        public bool soundNotifications { get; set; }
        public bool dailyLocalNotification { get; set; }
        /// <summary>
        /// The time is kept as text, not a DateTime, so its format is whatever the JSON carries.
        /// </summary>
        public string dailyLocalNotificationTime { get; set; }
        public List<string> tags { get; set; }
        public string avatar { get; set; }
        public int searchRadius { get; set; }
        public string email { get; set; }
        public string name { get; set; }
    }

    public class Location
    {
        public double latitude { get; set; }
        public double longitude { get; set; }
        public string address { get; set; }
    }

    public class TaskSort
    {
        public string a_new { get; set; }
        public string b_work { get; set; }
        public string c_compl { get; set; }
    }

    public class ProfileResult
    {
        public Profile profile { get; set; }
        public bool sp { get; set; }
        public string phone { get; set; }
        public string token { get; set; }
        public Location location { get; set; }
        public string id { get; set; }
        public TaskSort tasksSort { get; set; }
        public int filesSize { get; set; }
        /// <summary>
        /// maxFileSize is a long while filesSize is an int, so only maxFileSize can hold values
        /// above about 2.1 billion.
        /// </summary>
        public long maxFileSize { get; set; }
        public string premium_date_end { get; set; }
        public string db_version { get; set; }
        /// <summary>
        /// An int, the same type as lastEventId in SyncData and SyncDataResult.
        /// </summary>
        public int lastEvent { get; set; }
    }

    public class AddContactRequestFrom
    {
        public Profile profile { get; set; }
        public bool sp { get; set; }
        public string phone { get; set; }
        public Location location { get; set; }
        public string id { get; set; }
        public string lang { get; set; }
    }

    public class RegistrationModel {
        public string status { get; set; }
        public Result result { get; set; }
    }

    public class Result
    {
        /// <summary>
        /// The leading underscore stays in the name so that it maps to a JSON key spelled the same
        /// way.
        /// </summary>
        public string _id { get; set; }
        public bool isReg { get; set; }
    }
}
