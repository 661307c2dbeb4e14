/*
 * Reservation result codes with fixed numbers; Ok is 0, so it is the default value.
 */
using System;
namespace Valdero.Reservation
{
    [Serializable]
    public enum ResultCode
    {
        Ok = 0,
        RequestAvailable = 1,
        FoundAlternate = 2,
        RequestUnavailable = 3,
        Error = 4,
        Other = 5,
        InsufficientBudget = 6
    }
}
