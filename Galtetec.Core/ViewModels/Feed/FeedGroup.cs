/*
 * Holds one day's feed items under a display key, such as a date string.
 */
using System.Collections.Generic;

namespace Galtetec.Core.ViewModels.Feed
{
    public class FeedGroup : List<EventViewModel>
    {
        public string Key { get; set; }
        public FeedGroup(string key, IEnumerable<EventViewModel> items) : base(items)
        {
            Key =  key;
        }
    }
}
