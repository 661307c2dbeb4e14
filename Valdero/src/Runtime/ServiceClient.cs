/*
 * Looks up a client object for a named service. It asks the membership catalogue at a master URI
 * for the nodes that host the service, then asks each node in turn for a serialized client. The
 * first node that answers with a ClientMessage has its module dependencies filtered and stored to
 * a directory, and its client bytes deserialized and returned. Error replies and exceptions from a
 * node are logged and the next node is tried; null comes back when no node succeeds. The
 * configuration-based overload derives the master URI, the security token and the storage
 * directory from the configuration, and afterwards attaches the configuration to the returned
 * client.
 */
using System;
using System.Collections.Generic;

using Valdero.Entity;
using Valdero.Runtime.Membership;

namespace Valdero.Runtime
{
    /// <summary>
    ///     Base class for Valdero service client manager.
    /// </summary>
    public class ServiceClient
    {
        /// <summary>
        /// Shared by every call, so messages from every client name go to the same logger.
        /// </summary>
        protected static readonly Logger logger = new Logger();
        protected const string DynamicGroup = "DynamicCode";
        protected const string DynamicPath = "DynamicPath";

        /// <summary>
        /// Get the service client as specified in the configuration file.
        /// </summary>
        /// <param name="clientName">The client name.</param>
        /// <param name="serviceName">The service name to be managed.</param>
        /// <param name="configuration">The specific configuration.</param>
        /// <returns>A service management manager.</returns>
        protected static IServiceClient GetClient(string clientName,
            string serviceName, Configuration configuration)
        {
            string masterUri = configuration.SchedulerUri.ToString();
            byte[] securityToken = configuration.UserCredential != null ? configuration.UserCredential.ToByte() : null;
            // Composes the property key "DynamicCode.DynamicPath", which names the directory for
            // downloaded dependencies.
            string dynamicPathKey = String.Format("{0}.{1}", DynamicGroup, DynamicPath);
            string binPath = configuration.GetProperty(dynamicPathKey, false);

            IServiceClient client = GetClient(clientName, serviceName, masterUri, securityToken, binPath);
            if (client != null)
            {
                // For a DefaultServiceClient this setter also rebuilds the security token from the
                // configuration's user credential.
                client.Configuration = configuration;
            }
            return client;
        }

        protected static IServiceClient GetClient(string clientName, string serviceName,
            string masterUri, byte[] securityToken, string binPath)
        {
            string[] names = new string[] { serviceName };
            // Asks the catalogue for the nodes whose services match serviceName.
            MemberQueryMessage memberQuery = new MemberQueryMessage(
                Constants.MembershipCatalogue, names, MemberFilterCriteria.ServiceName);
            // The same token goes on both the catalogue query and every per-node client request.
            memberQuery.SecurityToken = securityToken;
            Message reply = MessageDispatcher.SendMessage(clientName, masterUri, memberQuery);

            MemberInfoMessage memberReply = reply as MemberInfoMessage;
            if (memberReply != null)
            {
                if (memberReply.Members != null && memberReply.Members.Count > 0)
                {
                    // Nodes are tried in reply order, and the first node that returns a
                    // ClientMessage ends the search.
                    for (int i = 0; i < memberReply.Members.Count; i++)
                    {
                        NodeInfo node = memberReply.Members[i];
                        try
                        {
                            // The request is addressed to the service by name and carries no
                            // client data.
                            ClientMessage clientMessage = new ClientMessage(serviceName);
                            clientMessage.SecurityToken = securityToken;
                            // node.Uri is composed from the node's Host and Port.
                            Message clientReply = MessageDispatcher.SendMessage(clientName, node.Uri, clientMessage);

                            ClientMessage clientResponse = clientReply as ClientMessage;
                            if (clientResponse != null)
                            {
                                // Without a configured path, dependencies go to the application's
                                // base directory.
                                string path = binPath == null ? AppDomain.CurrentDomain.BaseDirectory : binPath;
                                IList<ModuleDependency> dependencies = ReflectionUtil.FilterDependencies(clientResponse.Dependencies);
                                // Dependencies are stored before the client bytes are
                                // deserialized, which needs the client's type to resolve.
                                ReflectionUtil.StoreDependencies(
                                    path,
                                    dependencies, true, false);

                                // If the bytes deserialize to something that is not an
                                // IServiceClient, this returns null at once without trying the
                                // remaining nodes.
                                IServiceClient clientInstance = IOUtil.Deserialize(clientResponse.ClientInstance) as IServiceClient;
                                return clientInstance;
                            }
                            else
                            {
                                if (clientReply is ErrorMessage)
                                {
                                    ErrorMessage error = (ErrorMessage)clientReply;
                                    logger.Error(clientName + ": cannot obtain the client instance from the server.", error.Cause);
                                }
                                else
                                {
                                    logger.Error(String.Format("{0}: cannot obtain the client instance from the server (Unexpected Message Type: {1}).",
                                        clientName, clientReply.GetType().FullName), null);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure with one node is logged and the loop moves on to the
                            // next node.
                            logger.Error(clientName + ": error while obtaining client instance.", ex);
                        }
                    }
                }
            }
            else
            {
                // Any reply other than a MemberInfoMessage, including an error reply, is logged
                // here and leads to null; an empty member list returns null without logging.
                logger.Error(clientName + ": error in retrieving the information about the service", null);
            }

            return null;
        }
    }
}
