/*
 * Reply carrying one NodeInfo; MembershipCatalogueHelper.GetNodeInfo returns it and returns null
 * for any other reply type.
 */
using System;

namespace Valdero.Runtime.Common
{
    [Serializable]
	public class NodeInfoReplyMessage : Message
	{
        private readonly NodeInfo nodeInfo;

        public NodeInfo NodeInfo
        {
            get { return nodeInfo; }
        }

        public NodeInfoReplyMessage(NodeInfo nodeInfo)
        {
            this.nodeInfo = nodeInfo;
        }
    }
}
