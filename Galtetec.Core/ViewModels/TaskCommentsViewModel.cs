/*
 * Mirrors a task's comment list between an observable collection of comment view models and the
 * task data loaded by id. Init fetches the task through the sync service and closes this view
 * model when none comes back. Assigning Comments subscribes a handler, so later adds, removes and
 * resets are copied into TaskEventData.comments. TaskEventData must be set before the collection
 * changes, because the handler writes to it directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using MvvmCross.Core.ViewModels;
using Galtetec.Core.Models;
using Galtetec.Core.Services;
using Galtetec.Core.Properties;

namespace Galtetec.Core.ViewModels
{
    public class TaskCommentsViewModel : BaseTaskViewModel
    {
        /// <summary>
        /// Task id passed to Init and used for the lookup in the sync service.
        /// </summary>
        string _id;
        readonly ISyncService _syncService;
        private ObservableCollection<CommentViewModel> _comments;
        /// <summary>
        /// Assigning a different collection subscribes the mirror handler to it. The change
        /// notification is raised even when the same instance is assigned again.
        /// </summary>
        public ObservableCollection<CommentViewModel> Comments
        {
            get { return _comments; }
            set
            {
                if (_comments != value)
                {
                    _comments = value;
                    _comments.CollectionChanged += Comments_CollectionChanged;
                }
                RaisePropertyChanged(() => Comments);
            }
        }

        private TaskEventData _taskEventData;
        public TaskEventData TaskEventData { get { return _taskEventData; } set { _taskEventData = value; } }
        /// <summary>
        /// Add appends each new item's CommentObj. Remove deletes every stored comment whose id
        /// matches the removed item's Id, so duplicates with that id all go. Replace and Move leave
        /// the task data unchanged.
        /// </summary>
        void Comments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (CommentViewModel comment in new List<CommentViewModel>(e.NewItems.Cast<CommentViewModel>()))
                    {
                        TaskEventData.comments.Add(comment.CommentObj);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (CommentViewModel comment in new List<CommentViewModel>(e.OldItems.Cast<CommentViewModel>()))
                    {
                        TaskEventData.comments.RemoveAll(s => s.id.Equals(comment.Id));
                    }
                    break;
                    case NotifyCollectionChangedAction.Replace:
                    break;
                    case NotifyCollectionChangedAction.Move:
                    break;
                // A Reset, as raised by Clear, empties the stored comments as well.
                case NotifyCollectionChangedAction.Reset:
                    TaskEventData.comments.Clear();
                    break;
            }
        }

        /// <summary>
        /// The caller cannot await this, so TaskEventData keeps its earlier value until GetTaskById
        /// completes.
        /// </summary>
        public async void Init(String id)
        {
            _id = id;
            _taskEventData = await _syncService.GetTaskById(_id);
            if (_taskEventData == null)
            {
                Close(this);
            }
        }

        public TaskCommentsViewModel(ISyncService syncService)
        {
            _syncService = syncService;
        }
    }
}
