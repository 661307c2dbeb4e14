using Valdero.Runtime;
using Valdero.Entity;

namespace Valdero.Provisioning
{
    /// <summary>
    /// A public class employed for retrieving provisioning clients that can 
    /// access the Valdero provisioning services for requesting and releasing resources
    /// </summary>
    public class ProvisioningClient : ServiceClient
    {
        /// <summary>
        /// Gets the client instance for accessing provisioning service of Valdero.
        /// </summary>
        /// <param name="configuration">
        /// The Configuration instance containing the necessary information 
        /// for contacting the Valdero infrastructure.
        /// </param>
        /// <returns>
        /// An object representing the requested client service if the service 
        /// is available and reachable, a null value otherwise.
        /// </returns>
        public static IProvisioningClient GetClient(Configuration configuration)
        {
            // The client and service names are fixed strings and must match what the configuration
            // resolution expects.
            IServiceClient client = GetClient("ProvisioningClient", "ResourceProvisioningService", configuration);

            if (client != null)
            {
                // A direct cast, so a returned client that does not implement IProvisioningClient
                // throws InvalidCastException instead of yielding null.
                IProvisioningClient provClient = (IProvisioningClient) client;
                return provClient;
            }

            return null;
        }
    }
}
