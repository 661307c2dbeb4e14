/*
 * Keys a reservation query can use, numbered 0 to 4.
 */
namespace Valdero.Reservation
{
    public enum ReservationQueryType
    {
        ApplicationId = 0,
        ReservationId = 1,
        NodeId = 2,
        Model = 3,
        Other = 4
    }
}
