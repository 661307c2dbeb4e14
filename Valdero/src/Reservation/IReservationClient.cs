/*
 * Client contract for reserving virtual slots on nodes, confirming or cancelling a reservation by
 * its id, listing reservations, and reading execution history and free slots within a time window.
 */
using System;
using System.Collections.Generic;

namespace Valdero.Reservation
{
    /// <summary>
    /// Client that obtain ReservationID
    /// </summary>
    public interface IReservationClient : Valdero.Runtime.IServiceClient
    {
        /// <summary>
        /// Every Reserve overload returns a ReservationResponse, whether it is given one slot or
        /// several.
        /// </summary>
        ReservationResponse Reserve(VirtualSlot slot);
        ReservationResponse Reserve(IList<VirtualSlot> slots);
        /// <summary>
        /// Describes the request as plain values rather than VirtualSlot objects; this interface
        /// does not fix the units of duration, budget or penalty.
        /// </summary>
        ReservationResponse Reserve(DateTime startTime, int duration, DateTime deadline, int numberOfNodes, int budget, int penalty, string[] services);

        /// <summary>
        /// Confirm and Cancel both take a reservation id as a string, the same kind of id that
        /// GetReservationIDs lists.
        /// </summary>
        ReservationResponse Confirm(string reservationID);
        ReservationResponse Cancel(string reservationID);

        IList<string> GetReservationIDs();
        IList<NodeReservation> GetReservations(string reservationId);
        IList<NodeReservation> GetReservationsByNode(string nodeId);

        // For the user to get history to track load changes
        IList<ExecutionRecord> GetHistoryByIds(string[] reservationIDs, DateTime startTime, DateTime endTime);
        /// <summary>
        /// Each history overload is bounded by startTime and endTime; they differ only in filtering
        /// by reservation ids, by model, by node ids or not at all.
        /// </summary>
        IList<ExecutionRecord> GetHistoryByModel(string model, DateTime startTime, DateTime endTime);
        IList<ExecutionRecord> GetHistory(DateTime startTime, DateTime endTime);
        IList<ExecutionRecord> GetHistory(string[] nodeIDs, DateTime startTime, DateTime endTime);

        // For the user to see what's available
        IList<VirtualSlot> GetFreeSlots(string[] nodeIDs, DateTime startTime, DateTime endTime);
        /// <summary>
        /// GetFreeSlots uses the same window and filter pattern: node ids, model, or no filter.
        /// </summary>
        IList<VirtualSlot> GetFreeSlots(DateTime startTime, DateTime endTime);
        IList<VirtualSlot> GetFreeSlots(string model, DateTime startTime, DateTime endTime);

    }
}
