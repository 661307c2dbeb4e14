using System;
using System.Collections.Generic;


namespace Valdero.Runtime.Common
{
    /// <summary>
    /// Implements some utility methods to be used for invoking the Membership Catalogue capabilities.
    /// This code is implemented inside the Valdero.Runtime assembly since it uses also the underlying
    /// communication channels used by the Framework - using a pluggable channel interface.
    /// </summary>
    public static class MembershipCatalogueHelper
    {
        /// <summary>
        /// Retrieves the nodeinfo from a node.
        /// </summary>
        /// <param name="clientUri"></param>
        /// <param name="nodeUri"></param>
        /// <param name="securityToken"></param>
        /// <returns></returns>
        public static NodeInfo GetNodeInfo(
            string clientUri, 
            string nodeUri, byte[] securityToken)
        {
            NodeInfo nodeinfo = null;
            NodeInfoQueryMessage msg = new NodeInfoQueryMessage();
            // A null token marks the query as internal rather than leaving it unauthenticated;
            // every helper in this class follows the same rule.
            if (securityToken != null)
                msg.SecurityToken = securityToken;
            else
                msg.InternalMessage = true;

            Message result = MessageDispatcher.SendMessage(clientUri, nodeUri, msg);

            // Any reply other than a NodeInfoReplyMessage, including an error reply, yields null
            // here instead of an exception.
            if (result is NodeInfoReplyMessage)
            {
                NodeInfoReplyMessage nim = result as NodeInfoReplyMessage;
                nodeinfo = nim.NodeInfo;
            }

            return nodeinfo;
        }

        /// <summary>
        /// Retrieves the nodeinfo from a node.
        /// </summary>
        /// <param name="clientUri"></param>
        /// <param name="nodeUri"></param>
        /// <returns></returns>
        public static NodeInfo GetNodeInfo(string clientUri, string nodeUri)
        {
            return GetNodeInfo(clientUri, nodeUri, null);
        }

        /// <summary>
        /// Overload without a security token, so the query is sent as an internal message.
        /// </summary>
        public static PerformanceInfo GetNodePerformanceInfo( 
            string clientUri, string indexServerUri, string nodeId)
        {
            return GetNodePerformanceInfo(clientUri, indexServerUri, nodeId, null);
        }

        /// <summary>
        /// Retrieve all the PerformanceInfo instances from all the nodes of an Valdero Cloud.
        /// </summary>
        /// <param name="clientUri"></param>
        /// <param name="indexServerUri"></param>
        /// <returns></returns>
        public static PerformanceInfo[] GetNodePerformanceInfos(
            string clientUri, string indexServerUri)
        {
            return GetNodePerformanceInfos(clientUri, indexServerUri, null);
        }

        /// <summary>
        /// Retrieve all the PerformanceInfo instances from all the nodes of an Valdero Cloud.
        /// </summary>
        /// <param name="clientUri"></param>
        /// <param name="indexServerUri"></param>
        /// <param name="securityToken"></param>
        /// <returns></returns>
        public static PerformanceInfo[] GetNodePerformanceInfos(
            string clientUri, string indexServerUri, byte[] securityToken)
        {
            PerformanceInfo[] piArray = null;

            // With no client URI, one is derived from the index server URI so that the reply can
            // be routed back.
            if (String.IsNullOrEmpty(clientUri))
                clientUri = NetworkUtil.GetClientUri(indexServerUri);

            // A null node list asks the catalogue for the performance of every node.
            PerformanceQueryMessage msg = new PerformanceQueryMessage(
                String.Empty, "MembershipCatalogue", null);

            if (securityToken != null)
                msg.SecurityToken = securityToken;
            else
                msg.InternalMessage = true;

            Message result = MessageDispatcher.SendMessage(clientUri, indexServerUri, msg);
            // The exact type is compared, so a subclass of PerformanceInfoMessage falls through to
            // the unknown reply branch.
            if (result.GetType().Equals(typeof(PerformanceInfoMessage)))
            {
                PerformanceInfoMessage pim = result as PerformanceInfoMessage;
                piArray = pim.Performance;
            }
            else if (result.GetType().Equals(typeof(Valdero.Entity.ErrorMessage)))
            {
                // The remote cause is rethrown as is, so callers see the original exception type
                // from the catalogue.
                throw ((Valdero.Entity.ErrorMessage)result).Cause;
            }
            else
            {
                throw new UnknownReplyException(
                    "Unknown reply from MembershipCatalogue", result);
            }

            // This can still be null when the catalogue replies with a null array.
            return piArray;
        }

        /// <summary>
        /// Retrieve the performance information of the nodes available in an
        /// Valdero cloud.
        /// </summary>
        /// <param name="clientUri">The URI of the node where the client is running</param>
        /// <param name="indexUri">The URI of the Membership Catalogue</param>
        /// <param name="nodeId">The identifier of the node to retrieve the performance info.</param>
        /// <param name="securityToken">The security token used for authenticating the user.</param>
        /// <returns></returns>
        public static PerformanceInfo GetNodePerformanceInfo(
            string clientUri, string indexUri, string nodeId, byte[] securityToken)
        {
            PerformanceInfo pInfo = null;

            if (String.IsNullOrEmpty(clientUri))
                clientUri = NetworkUtil.GetClientUri(indexUri);

            // The single node identifier is wrapped in a one-element array, which is the same
            // query shape used for all nodes.
            PerformanceQueryMessage msg = new PerformanceQueryMessage(
                    String.Empty, "MembershipCatalogue", new string[] { nodeId });
            if (securityToken != null)
                msg.SecurityToken = securityToken;
            else
                msg.InternalMessage = true;

            Message result = MessageDispatcher.SendMessage(clientUri, indexUri, msg);

            if (result.GetType().Equals(typeof(PerformanceInfoMessage)))
            {
                PerformanceInfoMessage pim = result as PerformanceInfoMessage;
                // Only the first entry is read; an empty array from the catalogue throws
                // IndexOutOfRangeException here.
                pInfo = pim.Performance[0];
            }
            else if (result.GetType().Equals(typeof(Valdero.Entity.ErrorMessage)))
            {
                throw ((Valdero.Entity.ErrorMessage)result).Cause;
            }
            else
            {
                throw new UnknownReplyException(
                    "Unknown reply from MembershipCatalogue", result);
            }

            return pInfo;
        }

        /// <summary>
        /// The null service filter is cast to string[] so that the call binds to the three-argument
        /// FindMembers overload.
        /// </summary>
        public static IList<NodeInfo> GetMembers(string clientUri, 
            string indexServerUri)
        {
            return FindMembers(clientUri, indexServerUri, null);
        }

        public static IList<NodeInfo> GetMembers(string clientUri, 
            string indexServerUri, byte[] securityToken)
        {
            return FindMembers(clientUri, indexServerUri, null, securityToken);
        }

        public static IList<NodeInfo> FindMembers(string clientUri, 
            string indexServerUri, string[] serviceNames)
        {
            return FindMembers(clientUri, indexServerUri, serviceNames, null);
        }

        /// <summary>
        /// Retrieves the list of members matching a certain list of service names.
        /// </summary>
        /// <param name="clientUri"></param>
        /// <param name="indexServerUri"></param>
        /// <param name="serviceNames"></param>
        /// <param name="securityToken"></param>
        /// <returns></returns>
        public static IList<NodeInfo> FindMembers(
            string clientUri, string indexServerUri, 
            string[] serviceNames, byte[] securityToken)
        {
            if (String.IsNullOrEmpty(clientUri))
                clientUri = NetworkUtil.GetClientUri(indexServerUri);

            // Members are filtered by service name; a null list of names is passed through
            // unchanged for the catalogue to interpret.
            Valdero.Runtime.Membership.MemberQueryMessage query =
                new Valdero.Runtime.Membership.MemberQueryMessage(
                    "MembershipCatalogue", serviceNames,
                    Valdero.Runtime.Membership.MemberFilterCriteria.ServiceName);

            if (securityToken != null)
                query.SecurityToken = securityToken;
            else
                query.InternalMessage = true;

            // Send the query wait for reply
            Message result = MessageDispatcher.SendMessage(clientUri, indexServerUri, query);

            Valdero.Runtime.Membership.MemberInfoMessage reply =
                result as Valdero.Runtime.Membership.MemberInfoMessage;

            // Defaults to an empty list when the reply is not a MemberInfoMessage, so error
            // replies are swallowed rather than thrown.
            IList<NodeInfo> members = new List<NodeInfo>();

            if (reply != null)
            {
                // This replaces the empty default and may itself be null when the reply carries no
                // members.
                members = reply.Members;

                if (members != null)
                {
                    foreach (NodeInfo member in members)
                    {
                        // Each member is stamped with the catalogue that answered, so later calls
                        // know which index server to use.
                        member.IndexServerUri = indexServerUri;
                    }
                }
            }

            return members;
        }
        
        public static NodeInfo GetMemberById(
            string clientUri, string indexServerUri, string nodeId)
        {
            return GetMemberById(clientUri, indexServerUri, nodeId, null);
        }

        /// <summary>
        /// Retrieves the information of a member.
        /// </summary>
        /// <param name="clientUri"></param>
        /// <param name="indexServerUri"></param>
        /// <param name="nodeId"></param>
        /// <param name="securityToken"></param>
        /// <returns></returns>
        public static NodeInfo GetMemberById(
            string clientUri, string indexServerUri, string nodeId, byte[] securityToken)
        {
            // Unlike the other queries, this one does not derive a missing client URI from the
            // index server URI.
            string[] nodeIds = new string[] { nodeId };
            Valdero.Runtime.Membership.MemberQueryMessage msg =
                new Valdero.Runtime.Membership.MemberQueryMessage(
                    "MembershipCatalogue", nodeIds,
                    Valdero.Runtime.Membership.MemberFilterCriteria.NodeId);

            if (securityToken != null)
                msg.SecurityToken = securityToken;
            else
                msg.InternalMessage = true;

            Message msgRes = MessageDispatcher.SendMessage(clientUri, indexServerUri, msg);

            NodeInfo nInfo = null;

            if (msgRes is Valdero.Runtime.Membership.MemberInfoMessage)
            {
                Valdero.Runtime.Membership.MemberInfoMessage memInfoMsg =
                    msgRes as Valdero.Runtime.Membership.MemberInfoMessage;

                // Only the first match is returned, and a null Members list would throw here.
                if (memInfoMsg.Members.Count > 0)
                    nInfo = memInfoMsg.Members[0];           
            }
            else if (msgRes is Valdero.Entity.ErrorMessage)
            {
                throw ((Valdero.Entity.ErrorMessage)msgRes).Cause;
            }
            else if (msgRes is Valdero.Entity.EmptyMessage)
            {   // the node is not registered for some reason
                // a message could be reported
            }
            else
            {
                throw new UnknownReplyException(msgRes);
            }

            return nInfo;
        }

        /// <summary>
        /// Overload without a security token, so the query is sent as an internal message.
        /// </summary>
        public static NodeInfo[] GetMembersByIds(
            string clientUri, string indexServerUri, string[] nodeIds)
        {
            return GetMembersByIds(clientUri, indexServerUri, nodeIds, null);
        }

        /// <summary>
        /// Retrieves the machine info about the nodes specified by <see cref="nodeIds"/>. 
        /// <b>Note</b> In many situations non-member nodes may be requested
        /// as well. In this case the corresponding <see cref="NodeInfo"/>
        /// instances will be missing (it's not garanteed the provided array
        /// will have one entry per each <see cref="nodeIds"/> entry).
        /// </summary>
        /// <param name="clientUri">The URI of the client host</param>
        /// <param name="indexServerUri">The URI of the index server</param>
        /// <param name="nodeIds">An array of node identifiers</param>
        /// <param name="securityToken">The user SecurityToken</param>
        /// <returns>An array of NodeInfo objects; can be length 0</returns>
        /// <exception cref="Valdero.Runtime.Exceptions.UnknownReplyException"/>
        /// <exception cref="Valdero.Runtime.Exceptions.ServiceNotFoundException"/>
        public static NodeInfo[] GetMembersByIds(
            string clientUri, string indexServerUri, string[] nodeIds, byte[] securityToken)
        {
            Valdero.Runtime.Membership.MemberQueryMessage msg =
                new Valdero.Runtime.Membership.MemberQueryMessage(
                    "MembershipCatalogue", nodeIds,
                    Valdero.Runtime.Membership.MemberFilterCriteria.NodeId);

            if (securityToken != null)
                msg.SecurityToken = securityToken;
            else
                msg.InternalMessage = true;

            // The index server URI is passed as both the source and the target, and clientUri is
            // ignored.
            Message msgRes = MessageDispatcher.SendMessage(indexServerUri, indexServerUri, msg);

            // This stays null on an EmptyMessage reply, so callers must handle null as well as an
            // empty array.
            NodeInfo[] nInfos = null;

            if (msgRes is Valdero.Runtime.Membership.MemberInfoMessage)
            {
                Valdero.Runtime.Membership.MemberInfoMessage memInfoMsg =
                    msgRes as Valdero.Runtime.Membership.MemberInfoMessage;

                nInfos = Util.ListToArray(memInfoMsg.Members);
            }
            else if (msgRes is Valdero.Entity.ErrorMessage)
            {
                throw ((Valdero.Entity.ErrorMessage)msgRes).Cause;
            }
            else if (msgRes is Valdero.Entity.EmptyMessage)
            {   // the node is not registered for some reason
                // a message could be reported
            }
            else
            {
                throw new UnknownReplyException(msgRes);
            }

            return nInfos;
        }

        /// <summary>
        /// Sends a <see cref="Valdero.Runtime.Heartbeat.IndexServerRegistrationMessage"/>
        /// to each <see cref="memberUris"/> in order to require them to register to
        /// the specified <see cref="indexServerUri"/> index server.
        /// </summary>
        /// <exception cref="Valdero.Runtime.Exceptions.ServiceNotFoundException">thrown when the member denoted by <see cref="indexServerUri"/> does not offer a membership catalogue service</exception>
        public static void RegisterMemebers(
            string clientUri, string indexServerUri, string[] memberUris)
        {
            // Only the index server URI is checked; a null memberUris throws
            // NullReferenceException in the loop below.
            if (String.IsNullOrEmpty(indexServerUri))
            {
                throw new ArgumentException(
                    "IndexServerUri must not be empty or null",
                    "IndexServerUri");
            }

            // One message instance is reused for every member.
            Valdero.Runtime.Heartbeat.IndexServerRegistrationMessage msg =
                new Valdero.Runtime.Heartbeat.IndexServerRegistrationMessage(
                    indexServerUri);

            // Registration is always internal, because no security token is accepted by this
            // method.
            msg.InternalMessage = true;

            foreach (string memberUri in memberUris)
            {
                // A failure on one member stops the loop, and the remaining members are not
                // contacted.
                MessageDispatcher.SendMessage(clientUri, memberUri, msg);
            }
        }
    }
}
