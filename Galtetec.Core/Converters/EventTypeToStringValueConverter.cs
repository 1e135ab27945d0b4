using System;
using System.Globalization;
using MvvmCross.Platform.Converters;
using Galtetec.Core.Models;
using Galtetec.Core.Properties;

namespace Galtetec.Core.Converters
{
    /// <summary>
    /// The feed text of an event type; the parameter fills the title into texts that name it.
    /// Types with no text give "".
    /// </summary>
    public class EventTypeToStringValueConverter : MvxValueConverter<EventType, string>
    {
        protected override string Convert(EventType value, Type targetType, object parameter, CultureInfo culture)
        {
            string text;
            switch (value)
            {
                case EventType.createNewTaskEvent:
                case EventType.createGroupTask:
                    text = Strings.NewTask; break;
                case EventType.acceptTaskEvent:
                case EventType.repeatTaskEvent:
                    text = Strings.TaskMadeActive; break;
                case EventType.modifyTaskEvent:
                    text = Strings.TaskChanged; break;
                case EventType.task_changed_description_time:
                    text = Strings.ChangedDescriptionTime; break;
                case EventType.task_changed_description:
                    text = Strings.ChangedDescription; break;
                case EventType.task_changed_time:
                    text = Strings.ChangedTime; break;
                case EventType.rejectTaskEvent:
                    text = Strings.TaskRejected; break;
                case EventType.completeTaskEvent:
                    text = Strings.TaskComplete; break;
                case EventType.incompleteTaskEvent:
                    text = Strings.TaskIncomplete; break;
                case EventType.deleteTaskEvent:
                    text = Strings.TaskDeleted; break;
                case EventType.resendTaskEvent:
                    text = Strings.TaskResent; break;
                case EventType.createNewCommentEvent:
                    text = Strings.NewComment; break;
                case EventType.addNewFileEvent:
                    text = Strings.NewFileAdded; break;
                case EventType.deleteFileEvent:
                    text = Strings.FileDeleted; break;
                case EventType.addGeolocationEvent:
                    text = Strings.GeolocationAdded; break;
                case EventType.deleteGeolocationEvent:
                    text = Strings.GeolocationDeleted; break;
                case EventType.addContactEvent:
                case EventType.directAddContactEvent:
                case EventType.approveIncomingUserEvent:
                    text = Strings.NewContact; break;
                case EventType.editProfileEvent:
                    text = Strings.ProfileChanged; break;
                case EventType.createNewMessageEvent:
                    text = Strings.NewMessage; break;
                case EventType.deleteMessageEvent:
                    text = Strings.MessageDeleted; break;
                default:
                    return "";
            }
            return string.Format(culture, text, parameter);
        }
    }
}
