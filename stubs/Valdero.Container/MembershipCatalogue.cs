// STAND-IN: part of the container (see Container.cs). The membership catalogue of the master:
// the nodes that joined, the services they host, and the sinks told when a node joins, comes
// back or goes silent.
using System;
using System.Collections.Generic;
using System.Threading;
using Valdero.Entity;
using Valdero.Runtime.Common;
using Valdero.Runtime.Membership;

namespace Valdero.Runtime
{
    /// <summary>
    /// Receives the changes of the membership.
    /// </summary>
    public interface IMembershipEventSink
    {
        void ReceiveMembershipEvent(NodeInfo node);
    }

    /// <summary>
    /// The in-process view of the membership.
    /// </summary>
    public interface IMembershipCatalogue
    {
        IList<NodeInfo> FindMembers(string[] services);
        IList<NodeInfo> FindMembers(string service);
        NodeInfo GetMemberById(string nodeId);
        NodeInfo[] GetMembersByIds(string[] nodeIds);
        void RegisterEventSink(IMembershipEventSink sink);
    }

    /// <summary>
    /// The membership catalogue service: keeps the connected nodes by their identifier.
    /// </summary>
    public class MembershipCatalogue : ServiceBase, IMembershipCatalogue
    {
        private readonly Dictionary<string, NodeInfo> members = new Dictionary<string, NodeInfo>();
        private readonly List<IMembershipEventSink> sinks = new List<IMembershipEventSink>();
        private Timer livenessTimer;
        private int heartbeatInterval = Configuration.DefaultHeartbeatInterval;
        private int maxWorkerNodes = 1;

        /// <summary>
        /// Gets or sets the number of nodes besides this one that the licence allows to join.
        /// </summary>
        public int MaxWorkerNodes
        {
            get { return maxWorkerNodes; }
            set { maxWorkerNodes = value; }
        }

        /// <summary>
        /// Gets or sets the interval of the nodes' heartbeat, in milliseconds: a node silent for
        /// three intervals is marked disconnected.
        /// </summary>
        public int HeartbeatInterval
        {
            get { return heartbeatInterval; }
            set { heartbeatInterval = value; }
        }

        public MembershipCatalogue()
        {
            Name = Constants.MembershipCatalogue;
        }

        /// <summary>
        /// Answers the membership protocol: a member info message registers its nodes (the
        /// heartbeat of a node), queries are answered from the members kept.
        /// </summary>
        public override Message HandleMessage(Message input)
        {
            if (input is MemberInfoMessage)
            {
                foreach (NodeInfo node in ((MemberInfoMessage)input).Members)
                {
                    if (!IsAllowed(node))
                    {
                        logger.Warn(String.Format("MembershipCatalogue: node {0} refused, the licence allows {1} worker node(s).",
                            node.Id, maxWorkerNodes));
                        return new ErrorMessage(Name, input.SourceService, String.Format(
                            "The licence allows {0} worker node(s): node {1} is refused.", maxWorkerNodes, node.Id));
                    }
                    node.Connected = true;
                    node.LastPingTime = DateTime.Now;
                    NodeInfo known = GetMemberById(node.Id);
                    if (known != null && known.Connected)
                    {
                        // A heartbeat of a connected node only refreshes it: the sinks hear of
                        // joins, returns and silences, not of every heartbeat.
                        lock (members)
                        {
                            members[node.Id] = node;
                        }
                    }
                    else
                    {
                        Save(node);
                    }
                }
                return new EmptyMessage();
            }
            if (input is MemberQueryMessage)
            {
                MemberQueryMessage query = (MemberQueryMessage)input;
                IList<NodeInfo> found;
                if (query.Filter == MemberFilterCriteria.NodeId)
                {
                    found = new List<NodeInfo>(GetMembersByIds(query.Names)).FindAll(n => n != null);
                }
                else if (query.Filter == MemberFilterCriteria.ServiceName)
                {
                    found = FindMembers(query.Names);
                }
                else
                {
                    lock (members)
                    {
                        found = new List<NodeInfo>(members.Values);
                    }
                }
                return new MemberInfoMessage(input.SourceService, found);
            }
            if (input is NodeInfoQueryMessage)
            {
                return new NodeInfoReplyMessage(Container.NodeInfo);
            }
            if (input is ProbeQueryMessage)
            {
                return new ProbeReplyMessage((ProbeQueryMessage)input);
            }
            return base.HandleMessage(input);
        }

        /// <summary>
        /// Adds or updates a node and tells the sinks.
        /// </summary>
        public void Save(NodeInfo node)
        {
            lock (members)
            {
                members[node.Id] = node;
            }
            foreach (IMembershipEventSink sink in GetSinks())
            {
                try
                {
                    sink.ReceiveMembershipEvent(node);
                }
                catch (Exception ex)
                {
                    logger.Error("MembershipCatalogue: a membership sink failed.", ex);
                }
            }
        }

        /// <summary>
        /// A node may join when it is known already, or when the nodes besides this one are
        /// fewer than the licence allows.
        /// </summary>
        private bool IsAllowed(NodeInfo node)
        {
            lock (members)
            {
                if (members.ContainsKey(node.Id))
                {
                    return true;
                }
                int others = 0;
                foreach (string id in members.Keys)
                {
                    if (Container.NodeInfo == null || id != Container.NodeInfo.Id)
                    {
                        others++;
                    }
                }
                return others < maxWorkerNodes;
            }
        }

        public IList<NodeInfo> FindMembers(string[] services)
        {
            List<NodeInfo> found = new List<NodeInfo>();
            lock (members)
            {
                foreach (NodeInfo node in members.Values)
                {
                    if (node.Connected && Array.Exists(node.GetServices(), s => Array.IndexOf(services, s) >= 0))
                    {
                        found.Add(node);
                    }
                }
            }
            return found;
        }

        public IList<NodeInfo> FindMembers(string service)
        {
            return FindMembers(new string[] { service });
        }

        public NodeInfo GetMemberById(string nodeId)
        {
            lock (members)
            {
                NodeInfo node;
                return nodeId != null && members.TryGetValue(nodeId, out node) ? node : null;
            }
        }

        public NodeInfo[] GetMembersByIds(string[] nodeIds)
        {
            return Array.ConvertAll(nodeIds, GetMemberById);
        }

        public void RegisterEventSink(IMembershipEventSink sink)
        {
            lock (sinks)
            {
                if (!sinks.Contains(sink))
                {
                    sinks.Add(sink);
                }
            }
        }

        private List<IMembershipEventSink> GetSinks()
        {
            lock (sinks)
            {
                return new List<IMembershipEventSink>(sinks);
            }
        }

        /// <summary>
        /// Marks the nodes silent for three heartbeat intervals as disconnected and tells the sinks.
        /// </summary>
        private void CheckLiveness(object state)
        {
            List<NodeInfo> silent = new List<NodeInfo>();
            DateTime limit = DateTime.Now.AddMilliseconds(-3.0 * heartbeatInterval);
            lock (members)
            {
                foreach (NodeInfo node in members.Values)
                {
                    if (node.Connected && node.LastPingTime < limit && Container.NodeInfo != null && node.Id != Container.NodeInfo.Id)
                    {
                        node.Connected = false;
                        silent.Add(node);
                    }
                }
            }
            foreach (NodeInfo node in silent)
            {
                logger.Warn(String.Format("MembershipCatalogue: node {0} is silent, marked disconnected.", node.Id));
                Save(node);
            }
        }

        protected override bool DoStart()
        {
            livenessTimer = new Timer(CheckLiveness, null, heartbeatInterval, heartbeatInterval);
            return true;
        }

        protected override bool DoStop()
        {
            if (livenessTimer != null)
            {
                livenessTimer.Dispose();
            }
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
