/*
 * Defines the immutable, serializable messages exchanged with a node's allocation service and with
 * the reservation service. A caller asks whether a work unit may run in a time slot with
 * ExecutionQueryMessage, reports state changes with ExecutionUpdateMessage, and gets back an
 * ExecutionReplyMessage. Results of a reservation are requested with ReservationResultQueryMessage
 * and returned as a list of node reservations in ReservationResultQueryResponseMessage. Each
 * message sets its readonly fields once in its constructor and exposes them through get-only
 * properties, so a message cannot change after it is built.
 */
using System;
using System.Collections.Generic;
using Valdero.Entity;

namespace Valdero.Reservation
{
    /// <summary>
    /// Asks the allocation service of a node whether a work unit may execute in a slot.
    /// </summary>
    [Serializable]
    public class ExecutionQueryMessage : Message
    {
        private readonly string workUnitId;
        private readonly string reservationId;
        private readonly string model;
        private readonly TimeSlot slot;

        /// <summary>
        /// The source and target service names go to the Message base constructor. No argument is
        /// checked, so null identifiers or a null slot are stored as given.
        /// </summary>
        public ExecutionQueryMessage(string sourceService, string targetService, string workUnitId,
            string reservationId, string model, TimeSlot slot)
            : base(sourceService, targetService)
        {
            this.workUnitId = workUnitId;
            this.reservationId = reservationId;
            this.model = model;
            this.slot = slot;
        }

        public string WorkUnitId
        {
            get { return workUnitId; }
        }

        public string ReservationId
        {
            get { return reservationId; }
        }

        public string Model
        {
            get { return model; }
        }

        public TimeSlot Slot
        {
            get { return slot; }
        }
    }

    /// <summary>
    /// Tells the allocation service of a node that the execution of a work unit changed state.
    /// </summary>
    [Serializable]
    public class ExecutionUpdateMessage : Message
    {
        private readonly string reservationId;
        private readonly string applicationId;
        private readonly string workUnitId;
        private readonly string model;
        private readonly WorkUnitState state;
        /// <summary>
        /// Stored exactly as passed; the constructor neither converts its kind nor compares it with
        /// the slot of the reservation.
        /// </summary>
        private readonly DateTime time;

        /// <summary>
        /// As with the query, every value is kept as given. The reservation, application and work
        /// unit identifiers together with the model name the execution whose state changed.
        /// </summary>
        public ExecutionUpdateMessage(string sourceService, string targetService, string reservationId,
            string applicationId, string workUnitId, string model, WorkUnitState state, DateTime time)
            : base(sourceService, targetService)
        {
            this.reservationId = reservationId;
            this.applicationId = applicationId;
            this.workUnitId = workUnitId;
            this.model = model;
            this.state = state;
            this.time = time;
        }

        public string ReservationId
        {
            get { return reservationId; }
        }

        public string ApplicationId
        {
            get { return applicationId; }
        }

        public string WorkUnitId
        {
            get { return workUnitId; }
        }

        public string Model
        {
            get { return model; }
        }

        public WorkUnitState State
        {
            get { return state; }
        }

        public DateTime Time
        {
            get { return time; }
        }
    }

    /// <summary>
    /// Reply to an execution query or update: whether it is confirmed, and the slot granted.
    /// </summary>
    [Serializable]
    public class ExecutionReplyMessage : Message
    {
        private readonly bool isConfirmed;
        private readonly TimeSlot slot;

        /// <summary>
        /// The constructor does not relate the two values, so the flag and the slot are set
        /// independently of each other.
        /// </summary>
        public ExecutionReplyMessage(string sourceService, string targetService, bool isConfirmed, TimeSlot slot)
            : base(sourceService, targetService)
        {
            this.isConfirmed = isConfirmed;
            this.slot = slot;
        }

        public bool IsConfirmed
        {
            get { return isConfirmed; }
        }

        public TimeSlot Slot
        {
            get { return slot; }
        }
    }

    /// <summary>
    /// Asks the reservation service for the results of a reservation.
    /// </summary>
    [Serializable]
    public class ReservationResultQueryMessage : Message
    {
        private readonly ResultQueryType type;
        private readonly string reservationId;

        /// <summary>
        /// The target is always Constants.ReservationService, so a caller names only its own
        /// service, the query type and the reservation.
        /// </summary>
        public ReservationResultQueryMessage(string sourceService, ResultQueryType type, string reservationId)
            : base(sourceService, Constants.ReservationService)
        {
            this.type = type;
            this.reservationId = reservationId;
        }

        public ResultQueryType Type
        {
            get { return type; }
        }

        public string ReservationId
        {
            get { return reservationId; }
        }
    }

    /// <summary>
    /// Reply to a <see cref="ReservationResultQueryMessage"/>: the node reservations.
    /// </summary>
    [Serializable]
    public class ReservationResultQueryResponseMessage : Message
    {
        /// <summary>
        /// Holds the caller's list object itself, not a copy, so later changes made through the
        /// constructor argument or through Result show up on both sides.
        /// </summary>
        private readonly IList<NodeReservation> result;

        /// <summary>
        /// No source or target service is passed on; this relies on the parameterless constructor
        /// of Message.
        /// </summary>
        public ReservationResultQueryResponseMessage(IList<NodeReservation> result)
        {
            this.result = result;
        }

        public IList<NodeReservation> Result
        {
            get { return result; }
        }
    }
}
