using System;

namespace StringUtils
{
    public class Calendar
    {
        // Whole days ("d") from date2 to date1: DateDiff("d", DateTime.Now, created) is the age of created in days.
        public static long DateDiff(string interval, DateTime date1, DateTime date2)
        {
            // Floor rounds down, not toward zero: 1.5 days gives 1, and -0.5 gives -1.
            return (long)Math.Floor((date1 - date2).TotalDays);
        }
    }
}
