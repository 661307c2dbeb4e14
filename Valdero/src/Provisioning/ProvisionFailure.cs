/*
 * Provisioning failure kinds with explicit numbers, so the numbers stay the same when items are
 * reordered.
 */
using System;

namespace Valdero.Provisioning
{
    [Serializable]
    public enum ProvisionFailure
    {
        Permanent = 0,
        Temporary = 1,
        CapacityExceeded = 2,
        Other = 3,
        /// <summary>
        /// Error is the same value as Other (3), and QuotaExceeded is the same value as
        /// CapacityExceeded (2), so each pair compares equal.
        /// </summary>
        Error = Other,
        QuotaExceeded = CapacityExceeded,
        External = 4,
        PoolError = 5,
        Rejected = 6,
        RequestNotFound = 7,
        Unreachable = 8
    }
}
