/*
 * Requests performance data for the listed nodes; MembershipCatalogueHelper passes null to ask for
 * every node and a one-element array for a single node.
 */
using System;

namespace Valdero.Runtime.Common
{
    [Serializable]
    public class PerformanceQueryMessage : Message
    {
        private string[] nodeIds;

        public PerformanceQueryMessage(
            string sourceService, string targetService, string[] nodeIds)
            : base(sourceService, targetService)
        {
            this.nodeIds = nodeIds;
        }

        public string[] Nodes
        {
            get { return nodeIds; }
        }
    }
}
