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
        private readonly string nodeId;
        private readonly TimeSlot slot;

        public VirtualSlot(string nodeId, TimeSlot slot)
        {
            this.nodeId = nodeId;
            this.slot = slot;
        }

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
        private readonly string reservationId;
        private readonly TimeSlot slot;

        public ReservationInfo(string reservationId, TimeSlot slot)
        {
            this.reservationId = reservationId;
            this.slot = slot;
        }

        public string ReservationId
        {
            get { return reservationId; }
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
        private readonly string reservationId;
        private readonly ResultCode result;

        public ReservationResponse(string reservationId, ResultCode result)
        {
            this.reservationId = reservationId;
            this.result = result;
        }

        public string ReservationId
        {
            get { return reservationId; }
        }

        public ResultCode Result
        {
            get { return result; }
        }
    }

    /// <summary>
    /// A record of the execution of a work unit in a reserved slot.
    /// </summary>
    [Serializable]
    public class ExecutionRecord
    {
        private readonly string reservationId;
        private readonly string workUnitId;
        private readonly string model;
        private readonly TimeSlot slot;

        public ExecutionRecord(string reservationId, string workUnitId, string model, TimeSlot slot)
        {
            this.reservationId = reservationId;
            this.workUnitId = workUnitId;
            this.model = model;
            this.slot = slot;
        }

        public string ReservationId
        {
            get { return reservationId; }
        }

        public string WorkUnitId
        {
            get { return workUnitId; }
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
    /// What a result query asks for.
    /// </summary>
    public enum ResultQueryType
    {
        Reservation = 0
    }
}
