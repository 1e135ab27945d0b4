/*
 * Presents one CommentObj in a task's comment list and reads and writes its text and id directly
 * on that object. The author label and the reply button depend on whether the parent task is a
 * group task and on who wrote the comment. A reply opens a text dialog and sends the entered text
 * through the parent TaskViewModel to the other side of the conversation.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Galtetec.Core.Helpers;
using Galtetec.Core.Models;
using Galtetec.Core.Properties;
using Galtetec.Core.Services;

namespace Galtetec.Core.ViewModels
{
	public class CommentViewModel : MvxViewModel
    {
        /// <summary>
        /// The comment object is shared, not copied, so the Text and Id setters change it in place.
        /// </summary>
        private readonly CommentObj _commentObj;
        private string _text;
        private string _id;
        private readonly BaseTaskViewModel _parent;
        private string _author;
        private string _recipientName;

        public CommentViewModel(CommentObj commentObj, string authorName, BaseTaskViewModel parent, string recipientName)
        {
            _commentObj = commentObj;
            _parent = parent;
            _author = authorName;
            _recipientName = recipientName;
        }

        public override string ToString()
        {
            return _commentObj.text;
        }

        public string Text { 
            get
            {
                return _commentObj.text;
            }
            set
            {
                _commentObj.text = value;
                RaisePropertyChanged(() => Text);
            }
        }

        public string Id
        {
            get
            {
                return _commentObj.id;
            }
            set
            {
                _commentObj.id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        public DateTime Date
        {
            get {
                // The comment time is a Unix timestamp, converted by the helper and then shifted
                // to local time.
                return GaltetecUtils.UnixTimeStampToDateTime(_commentObj.time).ToLocalTime();
            }
        }

        public CommentObj CommentObj
        {
            get { return _commentObj; }
        }

        public string Author
        {
            get
            {
                // Non-group tasks show the author alone. A group comment shows "author → ToAll".
                // Another user's direct comment shows "author → ToMe". The current user's own
                // direct comment shows "author → recipient", or just the author when no recipient
                // name was given.
                if (_parent.IsGroupTask)
                {
                    if (this._commentObj.group_comment)
                    {
                        return _author + " → "+Strings.ToAll;
                    }
                    else {
                        if (_commentObj.userId == GaltetecSingletone.Profile.id)
                        {
                            if (!String.IsNullOrEmpty(_recipientName))
                            {
                                return _author + " → " + _recipientName ;
                            }
                            return _author;
                        }
                        else
                        {
                            return _author + " → " + Strings.ToMe;
                        }
                    }
                }
                else
                {
                    return _author;
                }
            } 
        }

        public string ImageResource
        {
            get
            {
                // Comments written by the current user get the outbox icon, and all others get the
                // inbox icon.
                if (_commentObj.userId == GaltetecSingletone.Profile.id)
                {
                    return "res:outbox";
                }
                else
                {
                    return "res:inbox";
                }
            }
        }

        public IMvxCommand ReplyCommand
        {
            get
            {
                return new MvxCommand(() => { DoReplyCommand(); });
            }
        }

        public async Task DoReplyCommand()
        {

            // The callback runs with the entered text. The reply goes to the other party: the
            // original recipient if the current user wrote the comment, otherwise its author. The
            // parent must be a TaskViewModel for the reply to be sent.
            Mvx.Resolve<IAlertDialogService>().ShowEditTextDialog("Сообщение пользователю", (text) =>
            {
                string recipientId = _commentObj.userId == GaltetecSingletone.Profile.id ? _commentObj.recipient : _commentObj.userId;
                (_parent as TaskViewModel).SendComment(text, recipientId);
            });

        }

        public bool IsReplyButtonVisible
        {
            // Replies apply only to direct comments inside group tasks, the case where the comment
            // has a single counterpart.
            get { return _parent.IsGroupTask && !_commentObj.group_comment; }
        }
    }
}
