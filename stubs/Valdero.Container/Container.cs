// STAND-IN: the container, the host program of the services, is not part of this source. This
// static facade is the part of it the services call: the node's identity, the services hosted
// on the node, and the security providers. The container host (ValderoHost) fills it at start.
using System;
using System.Collections.Generic;
using Valdero.Security;

namespace Valdero.Runtime
{
    /// <summary>
    /// Global access to the container that hosts the services of this node.
    /// </summary>
    public static class Container
    {
        private static readonly Dictionary<string, IService> services = new Dictionary<string, IService>();
        private static NodeInfo nodeInfo;
        private static SecurityManager securityManager = new SecurityManager();
        private static IAuthenticationProvider authenticationProvider = new AnonymousAuthenticationProvider();
        private static IAuthorisationProvider authorisationProvider = new AnonymousAuthorisationProvider();

        /// <summary>
        /// Raised when this node becomes the active master.
        /// </summary>
        public static event EventHandler OnActiveMaster;

        /// <summary>
        /// Raised when this node becomes a passive master.
        /// </summary>
        public static event EventHandler OnPassiveMaster;

        /// <summary>
        /// Gets or sets the identity of this node.
        /// </summary>
        public static NodeInfo NodeInfo
        {
            get { return nodeInfo; }
            set { nodeInfo = value; }
        }

        public static SecurityManager SecurityManager
        {
            get { return securityManager; }
            set { securityManager = value; }
        }

        public static IAuthenticationProvider AuthenticationProvider
        {
            get { return authenticationProvider; }
            set { authenticationProvider = value; }
        }

        public static IAuthorisationProvider AuthorisationProvider
        {
            get { return authorisationProvider; }
            set { authorisationProvider = value; }
        }

        /// <summary>
        /// Hosts a service under its name.
        /// </summary>
        public static void AddService(IService service)
        {
            lock (services)
            {
                services[service.Name] = service;
            }
        }

        /// <summary>
        /// Gets the service hosted under the name, or null.
        /// </summary>
        public static IService GetService(string serviceName)
        {
            lock (services)
            {
                IService service;
                return serviceName != null && services.TryGetValue(serviceName, out service) ? service : null;
            }
        }

        /// <summary>
        /// Tells whether the service is hosted on this node and running.
        /// </summary>
        public static bool IsServiceAvailable(string serviceName)
        {
            IService service = GetService(serviceName);
            return service != null && service.Status == ServiceStatus.Running;
        }

        /// <summary>
        /// Tells the services that this node is the active master.
        /// </summary>
        public static void BecomeActiveMaster()
        {
            EventHandler handler = OnActiveMaster;
            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// The security settings of the container, such as the shared authentication key.
    /// </summary>
    public class SecurityManager
    {
        private readonly IDictionary<string, string> properties = new Dictionary<string, string>();

        public IDictionary<string, string> Properties
        {
            get { return properties; }
        }
    }
}
