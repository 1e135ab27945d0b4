using Galtetec.Core.Models;

namespace Galtetec.Core.ViewModels.Contacts
{
    // common interface for Contact and MultiUserContact models, use in bindings
    public interface IContact
    {
        RequestType request { get; }
        string id { get; }
        string Title { get; }
        string phone { get; }
        /// <summary>
        /// The only settable member, since the UI fills it for multi-user contacts.
        /// </summary>
        string activityTime { get; set; }  //only UI - for multiple contacts
        ContactType ContactType { get; }
        string AvatarUrl { get; }
        string DefaultAvatar { get; }

        /// <summary>
        /// IsBusy and IsEditButtonVisible are read-only for bindings; implementations decide their
        /// values.
        /// </summary>
        bool IsBusy { get; }
        bool IsEditButtonVisible { get; }

    }
}
