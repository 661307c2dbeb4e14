using System;

using Valdero.Entity;

namespace Valdero.Runtime
{
    /// <summary>
    ///<para>
    ///  A subclass of the <see cref="ServiceClient" /> class for creating Membership Catalogue services.
    ///  This class create an interface for connecting to the remote MembershipCatalogue service executing
    ///  on the Valdero server. The interface helps user to manage a client connectiion to a remote service.
    /// </para>
    /// </summary>
    public class MembershipClient : ServiceClient
    {
        /// <summary>
        /// Get the Membership Catalogue client.
        /// </summary>
        /// <param name="configuration">User configurations for the remote service.</param>
        /// <returns>Subclass of <see cref="IServiceClient"/>, containing an interface
        /// for managing user requests.
        /// </returns>
        public static IMembershipClient GetClient(Configuration configuration)
        {
            IServiceClient memberClient = GetClient("MembershipClient", Constants.MembershipCatalogue, configuration);

            if (memberClient != null)
            {
                IMembershipClient client = (IMembershipClient)memberClient;
                return client;
            }

            return null;
        }

        /// <summary>
        /// Get the Membership Catalogue client.
        /// </summary>
        /// <param name="nodeUri">Uri of the master node to query.</param>
        /// <param name="securityToken">Security token for authentication and authorization.</param>
        /// <returns>Subclass of <see cref="IServiceClient"/>, containing an interface
        /// for managing user requests.
        /// </returns>
        public static IMembershipClient GetClient(string nodeUri, byte[] securityToken)
        {
            IServiceClient memberClient = GetClient("MembershipClient", Constants.MembershipCatalogue, nodeUri, securityToken, null);

            if (memberClient != null)
            {
                IMembershipClient client = (IMembershipClient)memberClient;
                return client;
            }

            return null;
        }

    }
}
