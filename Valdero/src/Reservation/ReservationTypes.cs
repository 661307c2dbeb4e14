using System;

namespace Valdero.Reservation
{
    /// <summary>
    /// A window of time: from its start, for its duration.
    /// </summary>
    [Serializable]
    public class TimeSlot
    {
        private readonly DateTime startTime;
        private readonly TimeSpan duration;

        public TimeSlot(DateTime startTime, TimeSpan duration)
        {
            this.startTime = startTime;
            this.duration = duration;
        }

        public DateTime StartTime
        {
            get { return startTime; }
        }

        public DateTime EndTime
        {
            get { return startTime + duration; }
        }
    }

    /// <summary>
    /// A slot of time that may be reserved on a node: one execution slot for the time slot, on the
    /// node named or, when none is named, on a node the reservation service picks.
    /// </summary>
    [Serializable]
    public class VirtualSlot
    {
        private readonly string nodeId;
        private readonly TimeSlot slot;

        public VirtualSlot(string nodeId, TimeSlot slot)
        {
            this.nodeId = nodeId;
            this.slot = slot;
        }

        /// <summary>
        /// Gets the identifier of the node to reserve on, or null for any node.
        /// </summary>
        public string NodeId
        {
            get { return nodeId; }
        }

        public TimeSlot Slot
        {
            get { return slot; }
        }
    }

    /// <summary>
    /// The part of a reservation held on one node.
    /// </summary>
    [Serializable]
    public class NodeReservation
    {
        private readonly string reservationId;
        private readonly string nodeUri;
        private readonly TimeSlot slot;

        public NodeReservation(string reservationId, string nodeUri, TimeSlot slot)
        {
            this.reservationId = reservationId;
            this.nodeUri = nodeUri;
            this.slot = slot;
        }

        public string ReservationId
        {
            get { return reservationId; }
        }

        public string NodeUri
        {
            get { return nodeUri; }
        }

        public TimeSlot Slot
        {
            get { return slot; }
        }
    }

    /// <summary>
    /// A reservation as a node knows it.
    /// </summary>
    [Serializable]
    public class ReservationInfo
    {
        private readonly TimeSlot slot;

        public ReservationInfo(TimeSlot slot)
        {
            this.slot = slot;
        }

        public TimeSlot Slot
        {
            get { return slot; }
        }
    }

    /// <summary>
    /// The answer of the reservation service to a request: its outcome and the reservation it is
    /// about (null when none was made).
    /// </summary>
    [Serializable]
    public class ReservationResponse
    {
        private readonly string reservationId;
        private readonly ResultCode code;

        public ReservationResponse(string reservationId, ResultCode code)
        {
            this.reservationId = reservationId;
            this.code = code;
        }

        public string ReservationId
        {
            get { return reservationId; }
        }

        public ResultCode Code
        {
            get { return code; }
        }
    }

    /// <summary>
    /// A record of the execution of a work unit in a reserved slot.
    /// </summary>
    [Serializable]
    public class ExecutionRecord
    {
    }

    /// <summary>
    /// What a result query asks for.
    /// </summary>
    public enum ResultQueryType
    {
        Reservation = 0
    }
}
