namespace Valdero.Reservation
{
    /// <summary>
    /// Represents Different Phases of query.
    /// </summary>
    public enum ReservationPhase
    {
        /// <summary>
        /// Phase of a reservation query, where Unknown is zero and so is the default value.
        /// </summary>
        Unknown = 0,
        Initial = 1,
        Confirmation = 2,
        Cancel = 3,
        Other = 4
    }
}
