namespace Galtetec.Droid.Recurrence
{
    /// <summary>
    /// The task recurrence values the Core writes (BaseTaskViewModel.RepeatTask).
    /// </summary>
    public static class Consts
    {
        public const string RRULE_DAILY = "RRULE:FREQ=DAILY";
        public const string RRULE_WEEKLY = "RRULE:FREQ=WEEKLY";
        public const string RRULE_MONTHLY = "RRULE:FREQ=MONTHLY";
        public const string RRULE_YEARLY = "RRULE:FREQ=YEARLY";
    }
}
