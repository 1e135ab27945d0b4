using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using Galtetec.Core.ViewModels;
using Galtetec.Core.ViewModels.Contacts;

namespace Galtetec.Core.Models
{
    /// <summary>
    /// Nested profile block of a contact's JSON; tags carries JsonIgnore, so it is neither read nor
    /// written.
    /// </summary>
    public class ContactProfile
    {
        public string description { get; set; }

        [JsonIgnore]
        public List<string> tags { get; set; }

        public string name { get; set; }

        public string avatar { get; set; }

        public string email { get; set; }
    }

    [JsonConverter(typeof(ContactConverter))]
    public class Contact : IContact
    {
        [PrimaryKey]
        public string id { get; set; }

        public RequestType request { get; set; }

        public string phone { get; set; }

        public string activityTime { get; set; }

        public double last_activity { get; set; }

        public string Description { get; set; }

        public string Name { get; set; }

        public string Avatar { get; set; }

        public string Email { get; set; }

        public string Address { get; set; }

        public bool isRegistered { get; set; }
        [ManyToMany(typeof(ContactGroup))]
        [JsonIgnore]
        public List<Group> groups { get; set; }
        
        /// <summary>
        /// Only a carrier for the JSON profile block and not stored in SQLite, so after a database
        /// load it holds the empty profile the constructor made.
        /// </summary>
        [Ignore]
        public ContactProfile profile { get; set; }

        [JsonIgnore]
        [Ignore]
        public Location location { get; set; }

        [JsonIgnore]
        [Ignore]
        public string AvatarUrl
        {
            get
            {
                // A non-blank Avatar is a path joined to the API base, e.g. Avatar "/img/1.png"
                // gives ApiUrl + "/img/1.png"; a blank or whitespace value falls back to the
                // bundled image.
                if (!String.IsNullOrWhiteSpace(this.Avatar)) 
                {
                    return Services.GaltetecService.ApiUrl + this.Avatar;
                }
                return "res:avatar.png";
            }
        }
      
        [JsonIgnore]
        [Ignore]
        public string DefaultAvatar 
        {
            get { return "avatar"; }
        }

        [JsonIgnore]
        [Ignore]
        public bool IsBusy
        {
            get
            {
                // Busy while any request other than None is set, except on the signed-in user's
                // own entry; it reads the shared profile, so that profile must be loaded first.
                return (this.request != RequestType.None && this.id != GaltetecSingletone.Profile.id);
            }

        }

        public Contact()
        {
            // Non-null defaults let the converter and the getters read profile, location and the
            // strings without null checks; the random 32-character id is replaced when JSON or the
            // database supplies one.
            this.profile = new ContactProfile();
            this.location = new Location();
            this.Address = "";
            this.Avatar = "";
            this.Name = "";
            this.phone = "";
            this.id = Guid.NewGuid().ToString().Replace("-", "");
            this.Description = "";
            this.groups = new List<Group>();
        }

      
        //IContact
        public ContactType ContactType
        {
            get { return Galtetec.Core.Models.ContactType.Contact; }
        }

        public string ImageResource
        {
            get { return "res:preloader_new"; }
        }

        public string ImagePath
        {
            get { return "res:Images/preloader_new"; }
        }

        public string Title { get { return Name; } }

        public bool IsEditButtonVisible
        {
            get { return false; }
        }
    }

    public class Contacts
    {
        public string status { get; set; }
        public List<Contact> result { get; set; }
    }

    public class ContactConverter : JsonCreationConverter<Contact>
    {
        protected override Contact Create(Type objectType, JObject jObject)
        {
            return new Contact();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);
            var contact = Create(objectType, jObject);

            serializer.Populate(jObject.CreateReader(), contact);
            // Profile values overwrite the flat ones, so a key missing from the JSON profile
            // leaves the matching property null rather than an empty string.
            contact.Name = contact.profile.name;
            contact.Avatar = contact.profile.avatar;
            contact.Email = contact.profile.email;
            contact.Description = contact.profile.description;

            return contact;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var contact = (Contact)value;
            // Copies the flat values into the profile first, which changes the contact that was
            // passed in, so the nested block written below matches the flat properties.
            contact.profile.name = contact.Name;
            contact.profile.avatar = contact.Avatar;
            contact.profile.email = contact.Email;
            contact.profile.description = contact.Description;

            // Only these six keys are written: Address, isRegistered, groups and location never
            // appear, and Name, Avatar, Email and Description travel only inside profile.
            var jObject = new JObject(
                    new JProperty("id", contact.id),
                    new JProperty("request", JToken.FromObject(contact.request)),
                    new JProperty("phone", contact.phone),
                    new JProperty("activityTime", contact.activityTime),
                    new JProperty("last_activity", contact.last_activity),
                    new JProperty("profile", JObject.FromObject(contact.profile)));

            jObject.WriteTo(writer);
        }
    }
}
