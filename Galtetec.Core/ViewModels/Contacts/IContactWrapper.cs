using System.ComponentModel;
using MvvmCross.Core.ViewModels;
using Galtetec.Core.Models;

namespace Galtetec.Core.ViewModels.Contacts
{
    // common interface for Contact and MultiUserContact wrappers for UI adaptation, use in bindings
    public interface IContactWrapper
    {
        //first screen
        string AvatarUrl { get; set; }


        /// <summary>
        /// The wrapper exposes its commands and counters for list bindings, so each row binds to a
        /// wrapper rather than the raw contact.
        /// </summary>
        IMvxCommand CompleteCommand { get; }

        int CompletedTasksCount { get; set; }

        IContact Contact { get; set; }

        IMvxCommand DeleteCommand { get; }

        bool IsEdited { get; set; }

        /// <summary>
        /// Read-only, unlike Name and the counters, which the list updates in place.
        /// </summary>
        bool IsRegistered { get; }

        string Name { get; set; }

        int NewTasksCount { get; set; }
        int NotificationsCounter { get; set; }
        IMvxCommand OpenCommand { get; }

        int PendingTasksCount { get; set; }

        string SectionText { get; set; }

        int WorkTasksCount { get; set; }

        /// <summary>
        /// Declared here so bindings can observe changes through the interface without knowing the
        /// concrete wrapper type.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;
    }


}
