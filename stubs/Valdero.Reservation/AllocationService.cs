// STAND-IN: the allocation service of a worker node is not part of this source. This service
// keeps the node's table of reserved slots, installed and removed by the reservation service, and
// answers the execution services of the node and the reservation-aware scheduler: whether a work
// unit may execute now, and the start and the end of its execution, which take and free its slot.
// The node's slots are its Queue; a reservation holds one slot of it for its time slot.
using System;
using System.Collections.Generic;
using Valdero.Entity;
using Valdero.Runtime;

namespace Valdero.Reservation
{
    /// <summary>
    /// The execution slots of this node: those reserved, with the work unit that holds each, and
    /// those taken by work units without a reservation.
    /// </summary>
    public class AllocationService : ServiceBase
    {
        /// <summary>
        /// A reserved slot of this node and the work unit executing in it, if any.
        /// </summary>
        private class Allocation
        {
            public NodeReservation Reservation;
            public string WorkUnitId;
        }

        private readonly List<Allocation> allocations = new List<Allocation>();
        private readonly List<string> unreservedUnits = new List<string>();

        public AllocationService()
        {
            Name = Constants.AllocationService;
        }

        /// <summary>
        /// Answers the allocation messages of the reservation service, and the execution queries
        /// and updates with an <see cref="ExecutionReplyMessage"/>.
        /// </summary>
        public override Message HandleMessage(Message input)
        {
            lock (allocations)
            {
                if (input is AllocationMessage)
                {
                    return Allocate((AllocationMessage)input);
                }
                if (input is ExecutionQueryMessage)
                {
                    ExecutionQueryMessage query = (ExecutionQueryMessage)input;
                    TimeSlot slot = Find(query.ReservationId, query.WorkUnitId, query.Slot.StartTime, query.Slot.EndTime);
                    return Reply(input, query.WorkUnitId, slot != null, slot);
                }
                if (input is ExecutionUpdateMessage)
                {
                    return Update((ExecutionUpdateMessage)input);
                }
            }
            return base.HandleMessage(input);
        }

        /// <summary>
        /// Installs a reservation's part if the node has a slot that no other reservation holds
        /// during its time slot, or removes the reservation's parts.
        /// </summary>
        private Message Allocate(AllocationMessage message)
        {
            NodeReservation reservation = message.Reservation;
            if (message.Release)
            {
                allocations.RemoveAll(a => a.Reservation.ReservationId == reservation.ReservationId);
                return new EmptyMessage();
            }
            if (Held(reservation.Slot.StartTime, reservation.Slot.EndTime) >= Container.NodeInfo.Queue)
            {
                return new ErrorMessage(Name, message.SourceService, String.Format(
                    "Node {0} has no free slot from {1} to {2}.", Container.NodeInfo.Id, reservation.Slot.StartTime, reservation.Slot.EndTime));
            }
            allocations.Add(new Allocation { Reservation = reservation });
            logger.Info("AllocationService: reservation {0} holds a slot from {1} to {2}.",
                reservation.ReservationId, reservation.Slot.StartTime, reservation.Slot.EndTime);
            return new EmptyMessage();
        }

        /// <summary>
        /// Finds the slot a work unit may execute in from start to end: with a reservation, a slot
        /// of it open at start and free or held by the unit; without, the time asked when a slot
        /// of the node is held neither by a reservation nor by another unit. Null when none.
        /// </summary>
        private TimeSlot Find(string reservationId, string workUnitId, DateTime start, DateTime end)
        {
            Allocation allocation = FindAllocation(reservationId, workUnitId, start);
            if (allocation != null)
            {
                return allocation.Reservation.Slot;
            }
            if (String.IsNullOrEmpty(reservationId) &&
                Held(start, end) + unreservedUnits.FindAll(id => id != workUnitId).Count < Container.NodeInfo.Queue)
            {
                return new TimeSlot(start, end - start);
            }
            return null;
        }

        /// <summary>
        /// Finds a slot of the reservation open at the time, free or held by the unit.
        /// </summary>
        private Allocation FindAllocation(string reservationId, string workUnitId, DateTime time)
        {
            return allocations.Find(a => a.Reservation.ReservationId == reservationId &&
                a.Reservation.Slot.StartTime <= time && time < a.Reservation.Slot.EndTime &&
                (a.WorkUnitId == null || a.WorkUnitId == workUnitId));
        }

        /// <summary>
        /// The start of a unit's execution takes the slot it may execute in, its end frees the
        /// slot; an update for which there is no such slot is not confirmed.
        /// </summary>
        private Message Update(ExecutionUpdateMessage update)
        {
            bool reserved = !String.IsNullOrEmpty(update.ReservationId);
            if (update.State == WorkUnitState.Started)
            {
                TimeSlot slot = Find(update.ReservationId, update.WorkUnitId, update.Time, update.Time);
                if (slot != null && reserved)
                {
                    FindAllocation(update.ReservationId, update.WorkUnitId, update.Time).WorkUnitId = update.WorkUnitId;
                }
                else if (slot != null && !unreservedUnits.Contains(update.WorkUnitId))
                {
                    unreservedUnits.Add(update.WorkUnitId);
                }
                return Reply(update, update.WorkUnitId, slot != null, slot);
            }
            if (update.State == WorkUnitState.Executed)
            {
                Allocation allocation = allocations.Find(a => a.WorkUnitId == update.WorkUnitId);
                if (allocation != null)
                {
                    allocation.WorkUnitId = null;
                    return Reply(update, update.WorkUnitId, true, allocation.Reservation.Slot);
                }
                bool freed = !reserved && unreservedUnits.Remove(update.WorkUnitId);
                return Reply(update, update.WorkUnitId, freed, freed ? new TimeSlot(update.Time, TimeSpan.Zero) : null);
            }
            return Reply(update, update.WorkUnitId, false, null);
        }

        /// <summary>
        /// Gets the number of reserved slots held at some time from start to end, or still taken
        /// by a unit that runs past its reservation.
        /// </summary>
        private int Held(DateTime start, DateTime end)
        {
            return allocations.FindAll(a => a.WorkUnitId != null ||
                (a.Reservation.Slot.StartTime <= end && start < a.Reservation.Slot.EndTime)).Count;
        }

        /// <summary>
        /// Answers an execution query or update, and logs the answer.
        /// </summary>
        private Message Reply(Message request, string workUnitId, bool confirmed, TimeSlot slot)
        {
            logger.Debug("AllocationService: {0} of {1} from {2} {3}.", request.GetType().Name, workUnitId,
                request.SourceService, confirmed ? "confirmed" : "refused");
            return new ExecutionReplyMessage(Name, request.SourceService, confirmed, slot);
        }

        protected override bool DoStart()
        {
            return true;
        }

        protected override bool DoStop()
        {
            return true;
        }

        protected override bool DoPause()
        {
            return true;
        }

        protected override bool DoContinue()
        {
            return true;
        }
    }
}
