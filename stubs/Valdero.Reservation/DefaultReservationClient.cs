// STAND-IN: part of the reservation stand-ins (see ReservationService.cs). The client of the
// reservation service, which the service hands out through ReservationClient.GetClient; it asks
// the service for each call. The service keeps no execution history and no list of free slots:
// those calls say so.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Valdero.Entity;
using Valdero.Runtime;

namespace Valdero.Reservation
{
    /// <summary>
    /// Reserves, confirms and cancels slots, and reads reservations, through the reservation
    /// service.
    /// </summary>
    [Serializable]
    public class DefaultReservationClient : DefaultServiceClient, IReservationClient
    {
        public DefaultReservationClient(string clientName, string service, string serviceUrl)
            : base(clientName, service, serviceUrl)
        {
        }

        protected DefaultReservationClient(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Reserves one slot.
        /// </summary>
        public ReservationResponse Reserve(VirtualSlot slot)
        {
            return Reserve(new List<VirtualSlot> { slot });
        }

        /// <summary>
        /// Reserves all the slots or none.
        /// </summary>
        public ReservationResponse Reserve(IList<VirtualSlot> slots)
        {
            return Ask<ReservationResponseMessage>(new ReserveMessage(slots, null)).Response;
        }

        /// <summary>
        /// Reserves a slot of duration seconds from startTime on each of numberOfNodes nodes
        /// hosting the services; unavailable when it would end after the deadline. The stand-in
        /// charges nothing: budget and penalty are not used.
        /// </summary>
        public ReservationResponse Reserve(DateTime startTime, int duration, DateTime deadline, int numberOfNodes, int budget, int penalty, string[] services)
        {
            TimeSlot slot = new TimeSlot(startTime, TimeSpan.FromSeconds(duration));
            if (slot.EndTime > deadline)
            {
                return new ReservationResponse(null, ResultCode.RequestUnavailable);
            }
            List<VirtualSlot> slots = new List<VirtualSlot>();
            for (int i = 0; i < numberOfNodes; i++)
            {
                slots.Add(new VirtualSlot(null, slot));
            }
            return Ask<ReservationResponseMessage>(new ReserveMessage(slots, services)).Response;
        }

        /// <summary>
        /// Confirms a reservation; an unknown one gives <see cref="ResultCode.Error"/>.
        /// </summary>
        public ReservationResponse Confirm(string reservationID)
        {
            return Ask<ReservationResponseMessage>(new ReservationPhaseMessage(reservationID, ReservationPhase.Confirmation)).Response;
        }

        /// <summary>
        /// Cancels a reservation and frees its slots; an unknown one gives <see cref="ResultCode.Error"/>.
        /// </summary>
        public ReservationResponse Cancel(string reservationID)
        {
            return Ask<ReservationResponseMessage>(new ReservationPhaseMessage(reservationID, ReservationPhase.Cancel)).Response;
        }

        /// <summary>
        /// Gets the identifiers of the reservations held.
        /// </summary>
        public IList<string> GetReservationIDs()
        {
            List<string> ids = new List<string>();
            foreach (NodeReservation part in Query(ReservationQueryType.ReservationId, null))
            {
                if (!ids.Contains(part.ReservationId))
                {
                    ids.Add(part.ReservationId);
                }
            }
            return ids;
        }

        /// <summary>
        /// Gets the parts of a reservation on its nodes; none for an unknown one.
        /// </summary>
        public IList<NodeReservation> GetReservations(string reservationId)
        {
            return Ask<ReservationResultQueryResponseMessage>(
                new ReservationResultQueryMessage(clientName, ResultQueryType.Reservation, reservationId)).Result;
        }

        /// <summary>
        /// Gets the parts of reservations on the node of this identifier.
        /// </summary>
        public IList<NodeReservation> GetReservationsByNode(string nodeId)
        {
            return Query(ReservationQueryType.NodeId, nodeId);
        }

        public IList<ExecutionRecord> GetHistoryByIds(string[] reservationIDs, DateTime startTime, DateTime endTime)
        {
            throw NoHistory();
        }

        public IList<ExecutionRecord> GetHistoryByModel(string model, DateTime startTime, DateTime endTime)
        {
            throw NoHistory();
        }

        public IList<ExecutionRecord> GetHistory(DateTime startTime, DateTime endTime)
        {
            throw NoHistory();
        }

        public IList<ExecutionRecord> GetHistory(string[] nodeIDs, DateTime startTime, DateTime endTime)
        {
            throw NoHistory();
        }

        public IList<VirtualSlot> GetFreeSlots(string[] nodeIDs, DateTime startTime, DateTime endTime)
        {
            throw NoFreeSlots();
        }

        public IList<VirtualSlot> GetFreeSlots(DateTime startTime, DateTime endTime)
        {
            throw NoFreeSlots();
        }

        public IList<VirtualSlot> GetFreeSlots(string model, DateTime startTime, DateTime endTime)
        {
            throw NoFreeSlots();
        }

        private IList<NodeReservation> Query(ReservationQueryType type, string key)
        {
            return Ask<ReservationResultQueryResponseMessage>(new ReservationQueryMessage(type, key)).Result;
        }

        /// <summary>
        /// Sends the request to the service from this node (the client may have neither a name nor
        /// a host) and gives its reply; an error reply is thrown.
        /// </summary>
        private T Ask<T>(Message request) where T : Message
        {
            request.SecurityToken = securityToken;
            Message reply = MessageDispatcher.SendMessage(serviceUrl, request);
            if (reply is ErrorMessage)
            {
                throw new InvalidOperationException("The reservation service did not answer.", ((ErrorMessage)reply).Cause);
            }
            return (T)reply;
        }

        private static Exception NoHistory()
        {
            return new NotSupportedException("The reservation service keeps no execution history.");
        }

        private static Exception NoFreeSlots()
        {
            return new NotSupportedException("The reservation service keeps no list of free slots.");
        }
    }
}
