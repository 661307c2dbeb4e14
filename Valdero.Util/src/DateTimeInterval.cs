using System;

namespace Valdero
{
    /// <summary>
    /// Enum for date time interval
    /// </summary>
    public enum DateTimeInterval
    {
        /// <summary>
        /// Units for Util.DateDiff. Month, Quarter and Year assume 365-day years.
        /// </summary>
        Tick,
        Millisecond,
        Second,
        Minute,
        Hour,
        Day,
        Week,
        Fortnight,
        Month,
        Quarter,
        Year
    }
}
