// STAND-IN: part of the container (see Container.cs). The membership catalogue of the master:
// the nodes that joined, the services they host, and the sinks told when a node joins, comes
// back or goes silent.
using System;
using System.Collections.Generic;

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

        public MembershipCatalogue()
        {
            Name = Constants.MembershipCatalogue;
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
