using System;
using System.Collections.Generic;
using Valdero.Entity;

namespace Valdero.Provisioning
{
    /// <summary>
    /// Message class containing information about a client that requests for resources through Valdero provisioning.
    /// The same resource may result in the client contacting actually different resource providers.
    /// </summary>
    public class ProvisionClientMessage : ProvisionMessage
    {
        #region Instance variables

        /// <summary>
        /// Dependencies, client name and serialized instance are all optional and start as null.
        /// </summary>
        protected IList<ModuleDependency> dependencies;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the list of module dependencies that needs to be installed with the client.
        /// </summary>
        public IList<ModuleDependency> Dependencies
        {
            get { return dependencies; }
            set { dependencies = value; }
        }
        protected String clientName;

        public String ClientName
        {
            get { return clientName; }
            set { clientName = value; }
        }
        /// <summary>
        /// The client is carried as raw bytes; this class does not produce or read them.
        /// </summary>
        protected byte[] instance;

        public byte[] ClientInstance
        {
            get { return instance; }
            set { instance = value; }
        }

        #endregion
    }
}
