// STAND-IN: part of the reservation stand-ins (see ReservationService.cs). The messages the
// reservation client sends to the reservation service, and those the reservation service sends to
// the allocation services of the nodes it reserves on.
using System;
using System.Collections.Generic;

namespace Valdero.Reservation
{
    /// <summary>
    /// Asks the reservation service to reserve the slots, on nodes hosting the services when some
    /// are named.
    /// </summary>
    [Serializable]
    public class ReserveMessage : Message
    {
        private readonly IList<VirtualSlot> slots;
        private readonly string[] services;

        public ReserveMessage(IList<VirtualSlot> slots, string[] services)
            : base(Constants.ReservationService)
        {
            this.slots = slots;
            this.services = services;
        }

        public IList<VirtualSlot> Slots
        {
            get { return slots; }
        }

        /// <summary>
        /// Gets the services a chosen node must host, or null.
        /// </summary>
        public string[] Services
        {
            get { return services; }
        }
    }

    /// <summary>
    /// Asks the reservation service to move a reservation to a phase: confirm or cancel it.
    /// </summary>
    [Serializable]
    public class ReservationPhaseMessage : Message
    {
        private readonly string reservationId;
        private readonly ReservationPhase phase;

        public ReservationPhaseMessage(string reservationId, ReservationPhase phase)
            : base(Constants.ReservationService)
        {
            this.reservationId = reservationId;
            this.phase = phase;
        }

        public string ReservationId
        {
            get { return reservationId; }
        }

        public ReservationPhase Phase
        {
            get { return phase; }
        }
    }

    /// <summary>
    /// Reply of the reservation service to a <see cref="ReserveMessage"/> or a
    /// <see cref="ReservationPhaseMessage"/>.
    /// </summary>
    [Serializable]
    public class ReservationResponseMessage : Message
    {
        private readonly ReservationResponse response;

        public ReservationResponseMessage(ReservationResponse response)
        {
            this.response = response;
        }

        public ReservationResponse Response
        {
            get { return response; }
        }
    }

    /// <summary>
    /// Asks the reservation service for the node reservations of a reservation
    /// (<see cref="ReservationQueryType.ReservationId"/>) or on a node
    /// (<see cref="ReservationQueryType.NodeId"/>); a null key matches all. The reply is a
    /// <see cref="ReservationResultQueryResponseMessage"/>.
    /// </summary>
    [Serializable]
    public class ReservationQueryMessage : Message
    {
        private readonly ReservationQueryType type;
        private readonly string key;

        public ReservationQueryMessage(ReservationQueryType type, string key)
            : base(Constants.ReservationService)
        {
            this.type = type;
            this.key = key;
        }

        public ReservationQueryType Type
        {
            get { return type; }
        }

        public string Key
        {
            get { return key; }
        }
    }

    /// <summary>
    /// Installs the part of a reservation on the allocation service of its node, or removes the
    /// parts of that reservation from it.
    /// </summary>
    [Serializable]
    public class AllocationMessage : Message
    {
        private readonly NodeReservation reservation;
        private readonly bool release;

        public AllocationMessage(NodeReservation reservation, bool release)
            : base(Constants.ReservationService, Constants.AllocationService)
        {
            this.reservation = reservation;
            this.release = release;
        }

        public NodeReservation Reservation
        {
            get { return reservation; }
        }

        /// <summary>
        /// Gets whether the reservation's parts are removed rather than installed.
        /// </summary>
        public bool Release
        {
            get { return release; }
        }
    }
}
