/*
 * Describes one repeat option for a task: an enum value, a display description and a recurrence
 * string. ToString returns the description, so a list of these displays readable labels.
 */
using MvvmCross.Core.ViewModels;
using Galtetec.Core.Models;

namespace Galtetec.Core.ViewModels
{
	public class RepeatTaskValue : MvxViewModel
    {
        public const int IntervalDay = 1440000;
        /// <summary>
        /// Week, month and year are the day constant times 7, 30 and 365. IntervalYear is 1440000 ×
        /// 365 = 525600000, which still fits in an int.
        /// </summary>
        public const int IntervalWeek = 1440000 * 7;
        public const int IntervalMonth = 1440000 * 30;
        public const int IntervalYear = 1440000 * 365;

        public RepeatIntervals Value;

        public string Recurrence { get; set; }

        public RepeatTaskValue(RepeatIntervals value, string description, string recurrence)
        {
            this.Value = value;
            _description = description;
            this.Recurrence = recurrence;
        }

        private string _description = "";
        public string Description
        {
            get { return _description; }
            set
            {
                // No change notification is raised here, so bound views do not update when the
                // description is changed.
                _description = value;

            }
        }

        public override string ToString()
        {
            return _description;
        }
    }
}
