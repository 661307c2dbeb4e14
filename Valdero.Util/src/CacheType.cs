using System;

namespace Valdero
{
    /// <summary>
    /// Enum containing cache type
    /// </summary>
    public enum CacheType
    {
        /// <summary>
        /// Where cached values are kept. Declaration order fixes values 0, 1, 2.
        /// </summary>
        Memory,
        File,
        Database
    }
}
