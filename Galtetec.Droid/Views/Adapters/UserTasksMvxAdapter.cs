/*
 * Task list adapter for one user's tasks. It picks a row layout from section and status alone,
 * without the scheduler-and-executor split, plus the two archive button rows. GetItemViewType and
 * GetBindableView follow the same decision. After binding, in-work rows get the same time-based
 * icon as TasksMvxAdapter, and completed rows get the archived icon.
 */
using System;

using Android.Content;
using Android.Views;
using Android.Views.Animations;
using MvvmCross.Binding.Droid.BindingContext;
using Galtetec.Core.Models;
using Galtetec.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Exceptions;
using Galtetec.Core.ViewModels.Tasks;
using Android.OS;
using Android.Widget;
using Galtetec.Droid.Helpers;
using Galtetec.Core.Helpers;
using Android.Content.Res;

namespace Galtetec.Droid.Views.Adapters
{
    public class UserTasksMvxAdapter : SwipeMvxAdapter
    {
        public UserTasksMvxAdapter(Context context) : base(context) { }
        public UserTasksMvxAdapter (Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext) { }
        /// <summary>
        /// Types: 0 is scheduled. Outside it, 1 is pending, 2 is active, 3 is confirmation and 4 is
        /// any other status. 5 is load-archive and 6 is hide-archive. A non-TaskWrapper item gives
        /// 0. Every value must stay below ViewTypeCount of 7.
        /// </summary>
        public override int GetItemViewType(int position)
        {
	        var itemSource = GetRawItem(position);

		    // Archive buttons skip this branch and are matched to 5 or 6 below.
		    if (itemSource is TaskWrapper item && (!item.IsLoadArchiveButton && !item.IsHideArchiveButton))
		    {
		        if (item.SectionType == Core.ViewModels.SectionType.Periodic)
		        {
		            return 0;
	            } else
	            {
	                // Status is read from the wrapper's own Status property, not from its task
	                // event data.
	                if (item.Status == Core.Models.TaskStatus.@new)
	                {
		               return 1;
                    }
	                if (item.Status == Core.Models.TaskStatus.work)
	                {
		                return 2;
                    }
	                if (item.Status == Core.Models.TaskStatus.compl)
	                {
	                    return 3;
                    }
	            return 4;
	        }
            } else if (itemSource is TaskWrapper && ((TaskWrapper)itemSource).IsLoadArchiveButton)
            {
                return 5;
            } else if (itemSource is TaskWrapper && ((TaskWrapper)itemSource).IsHideArchiveButton)
            {
                return 6;
            }
            return 0;
        }

        public override int ViewTypeCount => 7;

        protected override View GetBindableView(View convertView, object source, int templateId)
        {
            var item = source as TaskWrapper;
            // A source that is not a TaskWrapper keeps the templateId passed in by the base.
            if (item != null && (!item.IsLoadArchiveButton && !item.IsHideArchiveButton))
            {
                if (item.SectionType == Core.ViewModels.SectionType.Periodic)
                {
                    // Periodic items use the scheduled layout whatever their status.
                    templateId = Resource.Layout.ScheduledSectionUT_List_Item;
                } else
                {                    
                    if (item.Status == Core.Models.TaskStatus.@new)
                    {
		                templateId = Resource.Layout.PendingSectionUT_List_Item;
                    }
                    else if (item.Status == Core.Models.TaskStatus.work)
                    {
		                templateId = Resource.Layout.ActiveSectionUT_List_Item;
                    }
                    else if (item.Status == Core.Models.TaskStatus.compl)
                    {
                        // This confirmation layout is the same one TasksMvxAdapter uses.
                        templateId = Resource.Layout.ConfirmSection_List_Item;
                    }
                    else
                {
                    templateId = Resource.Layout.TaskSectionAsSchedulerUT_List_Item;
                }
                }
            } else if (item!= null && item.IsLoadArchiveButton)
            {
                templateId = Resource.Layout.LoadArchiveTask;
            } else if (item != null && item.IsHideArchiveButton)
            {
                templateId = Resource.Layout.ArchiveTaskSeparator;
            }
        
            // Binding comes first, so the icon lookup searches the chosen layout.
            View myView = base.GetBindableView(convertView, source, templateId);
            if (item != null && item.SectionType == Core.ViewModels.SectionType.InWork)
            {
                ImageView imageView = myView.FindViewById<ImageView>(Resource.Id.ivPendingIcon);
                if (imageView != null)
                {
                    // Example with begin 08:00 and end 17:00: at 07:59 the dot shows, at 08:00 the
                    // check shows, and at 17:00 the time-out shows. The begin is inclusive and the
                    // end exclusive, using local time.
                    if (item.BeginDateTime > DateTime.Now)
                    {
                        imageView.SetImageResource(Resource.Drawable.yellowDot);
                    }
                    else if (item.BeginDateTime <= DateTime.Now && DateTime.Now < item.EndDateTime)
                    {
                        imageView.SetImageResource(Resource.Drawable.yellowCheck);
                    }
                    else
                    {
                        imageView.SetImageResource(Resource.Drawable.yellowTimeOut);
                    }
                }
            }
            else if (item != null && item.SectionType == Core.ViewModels.SectionType.Completed)
            {
                // Completed rows show the archived icon whatever their dates. Layouts without
                // ivPendingIcon skip it.
                ImageView imageView = myView.FindViewById<ImageView>(Resource.Id.ivPendingIcon);
                if (imageView != null)
                {
                    imageView.SetImageResource(Resource.Drawable.blueArchived);
                }
            }
            return myView;
        }

        private void LlOnClick (object sender, EventArgs e)
        {
        }
    }
}
