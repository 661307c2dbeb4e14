/*
 * Defines membership messages: an event that carries a node's NodeInfo to a named target service,
 * a query for service information, and a reply that lists a node's services.
 */
using System;
using Valdero.Entity;
using Valdero.Runtime;
namespace Valdero.Runtime.Membership
{
	[Serializable]
	public class MemberEventMessage : Message {
		private NodeInfo node;

        /// <summary>
        /// Retrieve the NodeInfo of the node object
        /// </summary>
		public NodeInfo Node {
			get {
				return node;
			}
		}

		/// <summary>
		/// Every event message is marked with InternalMessage set to true at construction.
		/// </summary>
		public MemberEventMessage(NodeInfo node, string targetService):base(targetService) {
			this.node = node;
			InternalMessage = true;
		}
	}
    [Serializable]
    public class ServiceInfoQueryMessage : Message {
        /// <summary>
        /// Addressed to MembershipCatalogue, the same target that LicenseInfoQueryMessage uses.
        /// </summary>
        public ServiceInfoQueryMessage()
            : base("MembershipCatalogue") { }
    }
    [Serializable]
    public class ServiceInfoReplyMessage : Message {
        private readonly ServiceInfo[] services;
        private readonly string nodeUri;

        public ServiceInfo[] Services {
			get {
				return services;
			}
        }
        public string NodeUri {
			get {
				return nodeUri;
			}
        }
        /// <summary>
        /// Both arguments are required; when both are null, the exception names nodeUri. The array
        /// is stored as given, not copied.
        /// </summary>
        public ServiceInfoReplyMessage(string nodeUri, ServiceInfo[] services) {
			if(services == null || nodeUri == null)
				throw new ArgumentNullException((nodeUri == null ? "nodeUri" : "services"));
			this.services = services;
			this.nodeUri = nodeUri;
		}
	}
}
