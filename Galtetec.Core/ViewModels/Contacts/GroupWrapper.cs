/*
 * Wraps a Group so it can appear in the same contact list as individual contacts, through
 * IContactWrapper. Name, AvatarUrl and DefaultAvatar read from the wrapped group. The notification
 * and task counters, SectionText and IsEdited are local state that raise change notifications for
 * bindings. The delete, open and edit commands do no work themselves; each passes the wrapped
 * group to the matching method on the parent ContactsViewModel. Assigning Contact swaps the
 * wrapped group and refreshes every binding at once.
 */
using MvvmCross.Core.ViewModels;
using Galtetec.Core.Models;

namespace Galtetec.Core.ViewModels.Contacts
{
    public class GroupWrapper : MvxViewModel, IContactWrapper
    {
        /// <summary>
        /// The wrapped group; Name and DefaultAvatar read it with no null check, while AvatarUrl
        /// checks it first.
        /// </summary>
        private Group _group;
        private ContactsViewModel _parent;

        /// <summary>
        /// Set from outside; the wrapper never computes it.
        /// </summary>
        private string _sectionText;
        public string SectionText
        {
            get
            {
                return _sectionText;
            }
            set
            {
                _sectionText = value;
                RaisePropertyChanged(() => SectionText);
            }
        }

        public string Name
        {
            get
            {
                return _group.title;
            }
            set
            {
                _group.title = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public string AvatarUrl
        {
            get
            {
                // With no group, a bundled group icon is returned instead.
                if (_group != null)
                {
                    return _group.AvatarUrl;
                }

                return "res:group_icon.png";
            }
            set
            {
                // The assigned value is discarded: assigning only raises a change notification, so
                // bindings read the group's avatar again.
                RaisePropertyChanged(() => AvatarUrl);
            }
        }

        public string DefaultAvatar
        {
            get
            {
                return _group.DefaultAvatar;
            }
        }

        /// <summary>
        /// Created with an empty execute action, so invoking it does nothing.
        /// </summary>
        public IMvxCommand CompleteCommand { get; } = new MvxCommand(() => { });

        /// <summary>
        /// The parent is kept so that the commands can hand the group back to the ContactsViewModel
        /// that owns this wrapper.
        /// </summary>
        public GroupWrapper(Group group, ContactsViewModel parent)
        {
            _group = group;
            _parent = parent;
        }

        private int _notificationsCounter = 0;
        public int NotificationsCounter
        {
            get
            {
                return _notificationsCounter;
            }
            set
            {
                _notificationsCounter = value;
                RaisePropertyChanged(() => NotificationsCounter);
            }
        }

        private int _workTasksCount = 0;
        public int WorkTasksCount
        {
            get
            {
                return _workTasksCount;
            }
            set
            {
                _workTasksCount = value;
                RaisePropertyChanged(() => WorkTasksCount);
            }
        }
        /// <summary>
        /// Always true for a group wrapper.
        /// </summary>
        public bool IsRegistered { get { return true; } }

        private int _pendingTasksCount = 0;
        public int PendingTasksCount
        {
            get
            {
                return _pendingTasksCount;
            }
            set
            {
                _pendingTasksCount = value;
                RaisePropertyChanged(() => PendingTasksCount);
            }
        }

        private int _newTasksCount = 0;
        public int NewTasksCount
        {
            get
            {
                return _newTasksCount;
            }
            set
            {
                _newTasksCount = value;
                RaisePropertyChanged(() => NewTasksCount);
            }
        }

        private int _completedTasksCount = 0;
        public int CompletedTasksCount
        {
            get
            {
                return _completedTasksCount;
            }
            set
            {
                _completedTasksCount = value;
                RaisePropertyChanged(() => CompletedTasksCount);
            }
        }

        public IContact Contact
        {
            get
            {
                return _group;
            }
            set
            {
                // The cast uses "as", so a value that is not a Group leaves the wrapped group
                // null, and AvatarUrl then returns the bundled icon.
                _group = value as Group;
                // Every displayed property comes from the group, so all bindings are refreshed
                // instead of one property at a time.
                RaiseAllPropertiesChanged();
            }
        }

        private bool _edited = false;
        public bool IsEdited
        {
            get
            {
                return _edited;
            }
            set
            {
                _edited = value;
                RaisePropertyChanged(() => IsEdited);
            }
        }

        public IMvxCommand DeleteCommand
        {
            get
            {
                // Each read of the property makes a new command object; the group is read when the
                // command runs, not when it is created.
                return new MvxCommand(() =>
                {
                    _parent.DoDeleteGroupCommand(_group);
                });
            }
        }

        public IMvxCommand OpenCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    _parent.DoOpenCommand(_group);
                });
            }
        }

        public IMvxCommand EditCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    _parent.DoEditGroupCommand(_group);
                });
            }
        }
    }
}
