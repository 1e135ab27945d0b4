/*
 * Task list adapter that chooses a row layout by section, by task status, and by whether the
 * task's scheduler is also its executor. Two extra row kinds serve as the load-archive and
 * hide-archive buttons. GetItemViewType and GetBindableView make the same decision, so recycled
 * rows return with the layout their type number stands for. After binding, rows in the in-work
 * section get a status icon from the current time against the task's begin and end. Rows in the
 * completed section get an archived icon.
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
using Galtetec.Droid.Controls;
using static Android.Views.View;

namespace Galtetec.Droid.Views.Adapters
{
    public class TasksMvxAdapter : SwipeMvxAdapter
    {
        public TasksMvxAdapter(Context context) : base(context) { }
        /// <summary>
        /// Only this constructor sets ListView, which the base class uses to clear the selection
        /// when the data changes.
        /// </summary>
        public TasksMvxAdapter (Context context, IMvxAndroidBindingContext bindingContext, SwipeMvxListView list) : base (context, bindingContext) => ListView = list;
        /// <summary>
        /// Types: 0 is scheduled. Pending is 1 or 2 and active is 3 or 4, where the lower number
        /// means the scheduler is also the executor. 5 is confirmation, and 6 or 7 is any other
        /// status split by the same role check, in every section but the periodic one. 8 is
        /// load-archive and 9 is hide-archive. A non-TaskWrapper item gives 0. Every value must
        /// stay below ViewTypeCount.
        /// </summary>
        public override int GetItemViewType(int position)
        {
	        var itemSource = GetRawItem (position);

		    // Archive button rows are excluded from this branch, so they reach the checks for 8
		    // and 9 below whatever section or status they carry.
		    if (itemSource is TaskWrapper item && (!item.IsLoadArchiveButton && !item.IsHideArchiveButton))
		    {
		        if (item.SectionType == Core.ViewModels.SectionType.Periodic)
		        {
		            return 0;
	            } else
	            {
	                // For example, a new task whose scheduler equals its executor gives 1; the
	                // same task with a different executor gives 2.
	                if (item.TaskEventData.status == Core.Models.TaskStatus.@new)
	                {
	                    if (item.TaskEventData.scheduler == item.TaskEventData.executor)
	                    {
		                    return 1;
	                    }
	                    else return 2;
                    }
	                if (item.TaskEventData.status == Core.Models.TaskStatus.work)
	                {
	                    if (item.TaskEventData.scheduler == item.TaskEventData.executor)
	                    {
		                    return 3;
	                    }
	                    else return 4;
                    }
	                // A compl task gets 5 whether or not the scheduler is the executor.
	                if (item.TaskEventData.status == Core.Models.TaskStatus.compl)
	                {
	                    return 5;
                    }
	            // Reached for any status other than new, work or compl.
	            if (item.TaskEventData.scheduler == item.TaskEventData.executor)
	            {
	                return 6;
	            }
	            else return 7;
                }
            } else if (itemSource is TaskWrapper && ((TaskWrapper)itemSource).IsLoadArchiveButton)
            {
                return 8;
            } else if (itemSource is TaskWrapper && ((TaskWrapper)itemSource).IsHideArchiveButton)
            {
                return 9;
            }
            return 0;
        }

        public override int ViewTypeCount => 10;

        /// <summary>
        /// Layout choice follows GetItemViewType case for case.
        /// </summary>
        protected override View GetBindableView(View convertView, object source, int templateId)
        {
            // A source that is not a TaskWrapper keeps the templateId passed in.
            var item = source as TaskWrapper;
            if (item != null && (!item.IsLoadArchiveButton && !item.IsHideArchiveButton))
            {
                if (item.SectionType == Core.ViewModels.SectionType.Periodic)
                {
                    // Periodic items use the scheduled layout whatever their status.
                    templateId = Resource.Layout.ScheduledSection_List_Item;
                } else
                {                    
                    if (item.TaskEventData.status == Core.Models.TaskStatus.@new)
                    {
                        if (item.TaskEventData.scheduler == item.TaskEventData.executor)
                        {                      
                            templateId = Resource.Layout.PendingSection_List_Item;
                        } else templateId = Resource.Layout.PendingSectionAsExecutor_List_Item;
                    }
                    else if (item.TaskEventData.status == Core.Models.TaskStatus.work)
                    {                     
                        if (item.TaskEventData.scheduler == item.TaskEventData.executor)
                        {
                            templateId = Resource.Layout.ActiveSection_List_Item;
                        }
                        else templateId = Resource.Layout.ActiveTaskSectionAsExecutor_List_Item;
                    }
                    else if (item.TaskEventData.status == Core.Models.TaskStatus.compl)
                    {
                        templateId = Resource.Layout.ConfirmSection_List_Item;
                    }
                    else
                {
                    if (item.TaskEventData.scheduler == item.TaskEventData.executor)
                    {
                        templateId = Resource.Layout.TaskSectionAsScheduler_List_Item;
                    }
                    else templateId = Resource.Layout.TaskSectionAsExecutor_List_Item;
                }
                }
            } else if (item!= null && item.IsLoadArchiveButton)
            {
                templateId = Resource.Layout.LoadArchiveTask;
            } else if (item != null && item.IsHideArchiveButton)
            {
                templateId = Resource.Layout.ArchiveTaskSeparator;
            }
        
            // Icons are set after binding, because the base call produces the view that holds
            // ivPendingIcon.
            View myView = base.GetBindableView(convertView, source, templateId);

            if (item != null && item.SectionType == Core.ViewModels.SectionType.InWork)
                {
                    ImageView imageView = myView.FindViewById<ImageView>(Resource.Id.ivPendingIcon);
                    // Layouts without ivPendingIcon skip the icon.
                    if (imageView != null)
                    {
                        // Example with begin 10:00 and end 12:00: at 09:00 the dot shows, at 11:00
                        // the check shows, and at 12:00 or later the time-out shows. The begin is
                        // inclusive and the end exclusive, and both are compared with local
                        // DateTime.Now.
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
                    // Completed rows show the archived icon whatever their dates.
                    ImageView imageView = myView.FindViewById<ImageView>(Resource.Id.ivPendingIcon);
                    if (imageView != null)
                    {
                        imageView.SetImageResource(Resource.Drawable.blueArchived);
                    }
                }

            return myView;
        }
    }
}
