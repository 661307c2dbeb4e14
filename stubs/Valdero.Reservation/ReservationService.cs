// STAND-IN: the reservation service of the master is not part of this source. This service hands
// out its client (DefaultReservationClient) to whoever asks for it, reserves slots on the nodes of
// the membership catalogue that host an allocation service by installing each part on the node's
// allocation service, and answers confirmations, cancellations and queries from its table of
// reservations. A reservation holds its slots from the time it is made until it is cancelled;
// confirming it changes nothing else.
using System;
using System.Collections.Generic;
using Valdero.Entity;
using Valdero.Runtime;

namespace Valdero.Reservation
{
    /// <summary>
    /// The reservations made, by identifier, with their parts on the nodes.
    /// </summary>
    public class ReservationService : ServiceBase
    {
        private readonly Dictionary<string, IList<NodeReservation>> reservations = new Dictionary<string, IList<NodeReservation>>();

        public ReservationService()
        {
            Name = Constants.ReservationService;
        }

        /// <summary>
        /// Answers the messages of its client and the result queries; a client message gets the
        /// client.
        /// </summary>
        public override Message HandleMessage(Message input)
        {
            if (input is ReserveMessage)
            {
                return new ReservationResponseMessage(Reserve((ReserveMessage)input));
            }
            if (input is ReservationPhaseMessage)
            {
                ReservationPhaseMessage message = (ReservationPhaseMessage)input;
                return new ReservationResponseMessage(ChangePhase(message.ReservationId, message.Phase));
            }
            if (input is ReservationQueryMessage)
            {
                ReservationQueryMessage query = (ReservationQueryMessage)input;
                return new ReservationResultQueryResponseMessage(Find(query.Type, query.Key));
            }
            if (input is ReservationResultQueryMessage)
            {
                ReservationResultQueryMessage query = (ReservationResultQueryMessage)input;
                return new ReservationResultQueryResponseMessage(Find(ReservationQueryType.ReservationId, query.ReservationId));
            }
            return base.HandleMessage(input);
        }

        /// <summary>
        /// Gives the client that sends its requests to this service on this node.
        /// </summary>
        protected override IServiceClient CreateClient(ClientMessage message)
        {
            return new DefaultReservationClient(message.ClientName, Name, Container.NodeInfo.Uri);
        }

        /// <summary>
        /// Places every slot on a node, or none: a reservation that cannot place all its slots
        /// releases those it placed and is unavailable.
        /// </summary>
        private ReservationResponse Reserve(ReserveMessage message)
        {
            string reservationId = Guid.NewGuid().ToString();
            List<NodeReservation> parts = new List<NodeReservation>();
            foreach (VirtualSlot slot in message.Slots)
            {
                NodeReservation part = Place(reservationId, slot, message.Services, parts);
                if (part == null)
                {
                    Release(parts);
                    return new ReservationResponse(null, ResultCode.RequestUnavailable);
                }
                parts.Add(part);
            }
            lock (reservations)
            {
                reservations[reservationId] = parts;
            }
            logger.Info("ReservationService: reservation {0} holds {1} slot(s).", reservationId, parts.Count);
            return new ReservationResponse(reservationId, ResultCode.Ok);
        }

        /// <summary>
        /// Installs the slot on the first node that takes it: the node it names, or a node hosting
        /// an allocation service and the services, those the reservation holds no slot on first.
        /// </summary>
        private NodeReservation Place(string reservationId, VirtualSlot slot, string[] services, List<NodeReservation> parts)
        {
            IMembershipCatalogue catalogue = (IMembershipCatalogue)Container.GetService(Constants.MembershipCatalogue);
            List<NodeInfo> nodes = new List<NodeInfo>(catalogue.FindMembers(Constants.AllocationService));
            nodes.RemoveAll(n => (slot.NodeId != null && n.Id != slot.NodeId) ||
                Array.Exists(services ?? new string[0], s => Array.IndexOf(n.GetServices(), s) < 0));
            nodes.Sort((a, b) => parts.Exists(p => p.NodeUri == a.Uri).CompareTo(parts.Exists(p => p.NodeUri == b.Uri)));
            foreach (NodeInfo node in nodes)
            {
                NodeReservation part = new NodeReservation(reservationId, node.Uri, slot.Slot);
                if (MessageDispatcher.SendMessage(Container.NodeInfo.Uri, node.Uri, new AllocationMessage(part, false)) is EmptyMessage)
                {
                    return part;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the reservations of the parts from the allocation services of their nodes.
        /// </summary>
        private void Release(IList<NodeReservation> parts)
        {
            foreach (NodeReservation part in parts)
            {
                MessageDispatcher.SendMessage(Container.NodeInfo.Uri, part.NodeUri, new AllocationMessage(part, true));
            }
        }

        /// <summary>
        /// Confirms a reservation, or cancels it and frees its slots on their nodes.
        /// </summary>
        private ReservationResponse ChangePhase(string reservationId, ReservationPhase phase)
        {
            IList<NodeReservation> parts;
            lock (reservations)
            {
                if (reservationId == null || !reservations.TryGetValue(reservationId, out parts) ||
                    (phase != ReservationPhase.Confirmation && phase != ReservationPhase.Cancel))
                {
                    return new ReservationResponse(reservationId, ResultCode.Error);
                }
                if (phase == ReservationPhase.Cancel)
                {
                    reservations.Remove(reservationId);
                }
            }
            if (phase == ReservationPhase.Cancel)
            {
                Release(parts);
            }
            return new ReservationResponse(reservationId, ResultCode.Ok);
        }

        /// <summary>
        /// Gets the node reservations of a reservation or on a node; a null key matches all.
        /// </summary>
        private IList<NodeReservation> Find(ReservationQueryType type, string key)
        {
            List<NodeReservation> found = new List<NodeReservation>();
            NodeInfo node = type == ReservationQueryType.NodeId && key != null ?
                ((IMembershipCatalogue)Container.GetService(Constants.MembershipCatalogue)).GetMemberById(key) : null;
            lock (reservations)
            {
                foreach (IList<NodeReservation> parts in reservations.Values)
                {
                    foreach (NodeReservation part in parts)
                    {
                        if (key == null ||
                            (type == ReservationQueryType.ReservationId && part.ReservationId == key) ||
                            (type == ReservationQueryType.NodeId && node != null && part.NodeUri == node.Uri))
                        {
                            found.Add(part);
                        }
                    }
                }
            }
            return found;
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
