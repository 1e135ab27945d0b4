using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using Galtetec.Core.ViewModels.Contacts;

namespace Galtetec.Core.Models
{
    /// <summary>
    /// A user-defined group of contacts, stored locally; its members go through ContactGroup.
    /// </summary>
    public class Group : IContact
    {
        [PrimaryKey]
        public string id { get; set; }

        public string title { get; set; }

        public string activityTime { get; set; }

        [ManyToMany(typeof(ContactGroup))]
        public List<Contact> contacts { get; set; }

        public Group()
        {
            this.id = Guid.NewGuid().ToString().Replace("-", "");
            this.contacts = new List<Contact>();
        }

        //IContact
        [JsonIgnore]
        [Ignore]
        public RequestType request
        {
            get { return RequestType.None; }
        }

        [JsonIgnore]
        [Ignore]
        public string Title { get { return title; } }

        [JsonIgnore]
        [Ignore]
        public string phone { get { return ""; } }

        [JsonIgnore]
        [Ignore]
        public ContactType ContactType
        {
            get { return ContactType.Group; }
        }

        /// <summary>
        /// Groups have no uploaded avatar; the bundled group icon is shown.
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public string AvatarUrl { get { return "res:group_icon.png"; } }

        [JsonIgnore]
        [Ignore]
        public string DefaultAvatar { get { return "group_icon"; } }

        [JsonIgnore]
        [Ignore]
        public bool IsBusy { get { return false; } }

        [JsonIgnore]
        [Ignore]
        public bool IsEditButtonVisible { get { return false; } }
    }

    /// <summary>
    /// Join row of the many-to-many between Contact and Group.
    /// </summary>
    public class ContactGroup
    {
        [ForeignKey(typeof(Contact))]
        public string ContactId { get; set; }

        [ForeignKey(typeof(Group))]
        public string GroupId { get; set; }
    }
}
