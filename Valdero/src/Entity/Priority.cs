/*
 * Five priority levels on the odd numbers from 1 to 9, plus alias names that reuse those numbers.
 */
using System;

namespace Valdero.Entity
{
    [Serializable]
    public enum Priority : int
    {
        [Text("LOWEST", "the lowest priority")]
        Lowest = 1,
        [Text("BELOW_NORMAL", "below normal priority")]
        BelowNormal = 3,
        [Text("NORMAL", "normal priority")]
        Normal = 5,
        [Text("ABOVE_NORMAL", "above normal priority")]
        AboveNormal = 7,
        [Text("HIGHEST", "highest priority")]
        Highest = 9,
        /// <summary>
        /// Aliases share values, so Medium, Stat and Normal are all 5 and compare equal. ToString
        /// on such a value may print any one of the names that share it, and a cast such as
        /// (Priority)4 gives a value with no name.
        /// </summary>
        Low = Lowest,
        Below = BelowNormal,
        Medium = Normal,
        Stat = Normal,
        High = AboveNormal,
        Critical = Highest,
    }
}
