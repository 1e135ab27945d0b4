using Galtetec.Core.Models;

namespace Galtetec.Core.ViewModels
{
    // values for periodic tasks repeating intervals
    public enum RepeatIntervals
    {
        /// <summary>
        /// Stored as an enum, so its order fixes the underlying numbers; append new values at the
        /// end.
        /// </summary>
        Never,          // not repeats
        Daily,          // repeats every day
        Weekly,         // repeats once a week
        Monthly,        // repeats once a month
        Yearly          // repeats once a year
    }
}
