/*
 * List of TaskWrapper items labelled by Key; the constructor copies the given items into the list.
 */
using System.Collections.Generic;

namespace Galtetec.Core.ViewModels
{
    public class TasksGroup : List<TaskWrapper>
    {
        public string Key { get; set; }

        public TasksGroup(string key, IEnumerable<TaskWrapper> items) : base(items)
        {
            Key = key;
        }
    }
}
