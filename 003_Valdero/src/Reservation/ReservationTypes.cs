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
    /// A slot of time that may be reserved on a node.
    /// </summary>
    [Serializable]
    public class VirtualSlot
    {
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
    /// The answer of the reservation service to a request.
    /// </summary>
    [Serializable]
    public class ReservationResponse
    {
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
