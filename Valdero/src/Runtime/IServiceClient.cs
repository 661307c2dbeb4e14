using Valdero.Entity;

namespace Valdero.Runtime
{
    /// <summary>
    /// Basic template interface for service client.
    /// </summary>
    public interface IServiceClient
    {
        /// <summary>
        /// Gets the url on which the client is targetting.
        /// </summary>
        string ServiceUrl { get; }

        /// <summary>
        /// Gets the client name.
        /// </summary>
        string ClientName { get; }

        /// <summary>
        /// Gets or sets a service name.
        /// </summary>
        string Service { get; set;}

        /// <summary>
        /// Gets or sets a client configuration.
        /// </summary>
        Configuration Configuration { get; set; }

        /// <summary>
        /// Gets or sets a node to which a client binds or connects to.
        /// </summary>
        string Host { get; set; }
    }
}
