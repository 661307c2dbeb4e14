using Valdero.Entity;
using Valdero.Runtime;

namespace Valdero.Reservation
{
    /// <summary>
    /// Obtains the client of the reservation service from the node that hosts it.
    /// </summary>
    public class ReservationClient : ServiceClient
    {
        public static IReservationClient GetClient(Configuration configuration)
        {
            return GetClient("ReservationClient", Constants.ReservationService, configuration) as IReservationClient;
        }
    }
}
