using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Valdero.Entity;
using Valdero.Runtime.Common;
using Valdero.Runtime.Membership;

namespace Valdero.Runtime
{
    /// <summary>
    /// Wrapper for accessing MembershipCatalogue service.
    /// </summary>
    [Serializable]
    public class DefaultMembershipClient : DefaultServiceClient, IMembershipClient
    {
        /// <summary>
        /// Create a client by specifying its name, the service and the service URL.
        /// </summary>
        public DefaultMembershipClient(string clientName, string service, string serviceUrl) 
            : base(clientName, service, serviceUrl) { }

        /// <summary>
        /// A serializable constructor.
        /// </summary>
        public DefaultMembershipClient(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }


        /// <summary>
        /// Get the node info for the current running instance.
        /// </summary>
        /// <returns>The node info of the current instance.</returns>
		public NodeInfo GetInfo()
        {
            NodeInfo result = null;

            NodeInfoQueryMessage message = new NodeInfoQueryMessage();
            Message reply = this.SendMessage(message);

            NodeInfoReplyMessage replyMsg = reply as NodeInfoReplyMessage;
            if (replyMsg != null)
            {
                result = replyMsg.NodeInfo;
            }
            else
            {
                ErrorMessage error = reply as ErrorMessage;
                if (error != null)
                {
                    throw error.Cause;
                }
                else
                {
                    throw new UnknownReplyException(reply);
                }
            }

            return result;
        }

        /// <summary>
        /// Get node info given the node ID.
        /// </summary>
        /// <param name="nodeId">The node ID for the node.</param>
        /// <returns>The node info for the specified node.</returns>
		public NodeInfo GetInfo(string nodeId)
        {
            IList<NodeInfo> infos = this.GetInfos(new string[] { nodeId }, MemberFilterCriteria.NodeId);
            NodeInfo info = infos.Count > 0 ? infos[0] : null;

            return info;
        }

        /// <summary>
        /// Get all the node infos.
        /// </summary>
        /// <returns>A list of node infos.</returns>
		public IList<NodeInfo> GetInfos()
        {
            IList<NodeInfo> infos = this.GetInfos(null, MemberFilterCriteria.None);
            return infos;
        }


        /// <summary>
        /// Get the node infos given the queried parameters.
        /// </summary>
        /// <param name="elements">The queried parameters.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>A list of nodes matched with the specified parameters.</returns>
		public IList<NodeInfo> GetInfos(string[] elements, MemberFilterCriteria filter)
        {
            MemberQueryMessage message = new MemberQueryMessage(
                Constants.MembershipCatalogue, elements, filter);
            Message reply = this.SendMessage(message);
            MemberInfoMessage replyMsg = reply as MemberInfoMessage;
            IList<NodeInfo> result = new List<NodeInfo>();

            if (replyMsg != null)
            {
                result = replyMsg.Members;
            }
            else
            {
                ErrorMessage error = reply as ErrorMessage;
                if (error != null)
                {
                    throw error.Cause;
                }

                throw new UnknownReplyException(reply);
            }

            return result;
        }

        /// <summary> 
        /// Get the performance info pertaining to the current local node.
        /// </summary>
        /// <returns>Performance info for the current local node.</returns>
		public PerformanceInfo GetPerformanceInfo()
        {
            NodeInfo info = GetInfo();
            PerformanceQueryMessage message = new PerformanceQueryMessage(string.Empty, Constants.MembershipCatalogue,
                new string[] { info.Id });
            PerformanceInfo result = null;
            Message reply = SendMessage(message);
            Type type = reply.GetType();

            // the reply could only be non-null and contain only 1 PerformanceInfo
            PerformanceInfoMessage replyMsg = reply as PerformanceInfoMessage;
            if (replyMsg != null)
            {
                result = replyMsg.Performance[0];
                return result;
            }

            ErrorMessage error = reply as ErrorMessage;
            if (error != null)
            {
                throw error.Cause;
            }

            throw new UnknownReplyException("Unknown reply from " +
                Constants.MembershipCatalogue, reply);
        }

        /// <summary> 
        /// Get the performance information of the node with the specified node ID.
        /// </summary>
        /// <param name="nodeId">The specified node ID.</param>
        /// <returns>Performance info of the specified node.</returns>
		public PerformanceInfo GetPerformanceInfo(string nodeId)
        {
            IList<PerformanceInfo> infos = this.GetPerformanceInfos(new string[] { nodeId },
                MemberFilterCriteria.NodeId);

            if (infos.Count > 0)
            {
                PerformanceInfo info = infos[0];
                return info;
            }

            return null;
        }
        /// <summary> 
        /// Get the performance info of all nodes.
        /// </summary>
        /// <returns>A list of node performance infos.</returns>
		public IList<PerformanceInfo> GetPerformanceInfos()
        {
            IList<PerformanceInfo> infos = GetPerformanceInfos(null, MemberFilterCriteria.NodeId);
            return infos;
        }

        /// <summary> 
        /// Get the performance infos matched with specified parameters.
        /// </summary>
        /// <param name="elements">The queried parameters.</param>
        /// <param name="filter">The filter be applied on the parameters.</param>
        /// <returns>A list of node perfromance infos.</returns>
        /// <exception cref="System.ArgumentException">
        ///     The only method supported is : MemberFilterCriteria.NodeId
        /// </exception>
        public IList<PerformanceInfo> GetPerformanceInfos(string[] elements,
            MemberFilterCriteria filter)
        {
            if (filter != MemberFilterCriteria.NodeId)
            {
                throw new ArgumentException("The only method supported is: " +
                    "MemberFilterCriteria.NodeId");
            }

            List<PerformanceInfo> result = new List<PerformanceInfo>();
            PerformanceQueryMessage message = new PerformanceQueryMessage(string.Empty,
                Constants.MembershipCatalogue, elements);
            Message reply = SendMessage(message);
            Type type = reply.GetType();

            PerformanceInfoMessage replyMsg = reply as PerformanceInfoMessage;
            if (replyMsg != null)
            {
                result.AddRange(replyMsg.Performance);
            }            
            else
            {
                ErrorMessage error = reply as ErrorMessage;
                if (error != null)
                {
                    throw error.Cause;
                }

                throw new UnknownReplyException("Unknown reply from " +
                    Constants.MembershipCatalogue, reply);
            }

            return result;
        }
    }
}
