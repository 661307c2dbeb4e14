using System;
using System.Collections.Generic;

namespace Valdero.Runtime
{
    /// <summary>
    ///     Contains service client information.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         A service client message is used to transfer service client
    ///         object from server to client.
    ///     </para>
    /// </remarks>
    /// <threadsafety static="true" instance="false"/>
    [Serializable]
    public class ClientMessage : Message
    {
        #region Fields

        protected IList<ModuleDependency> dependencies;
        protected string clientName;
        protected byte[] instance;
        #endregion

        #region Properties
        /// <summary>
        /// Get the assembly dependency of the client.
        /// </summary>
        public IList<ModuleDependency> Dependencies
        {
            get { return dependencies; }
            set { dependencies = value; }
        }

        /// <summary>
        /// Get the fully qualified type name of the client.
        /// </summary>
        public string ClientName
        {
            get { return clientName; }
            set { clientName = value; }
        }

        /// <summary>
        /// Get the client instance in byte array format.
        /// </summary>
        public byte[] ClientInstance
        {
            get { return instance; }
            set { instance = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        ///     Create a new message without specifying any parameters.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         Use this constructor to create a new instance of this class
        ///         without specifying any parameter. Other constructor should be used
        ///         for specific requirement.
        ///     </para>
        /// </remarks>
        public ClientMessage() : this(string.Empty, string.Empty) { }

        /// <summary>
        ///     Create a new message from the specified client instance.
        /// </summary>
        /// <param name="client">The client instance.</param>
        public ClientMessage(IServiceClient client)
            : this()
        {
            if (client == null)
            {
                throw new ArgumentNullException(
                    "client", "Client instance cannot be null!");
            }

            Type clientType = client.GetType();
            instance = IOUtil.Serialize(client);
            clientName = clientType.AssemblyQualifiedName;
            ICollection<ModuleDependency> deps = ReflectionUtil.WrapDependencies(clientType);
            foreach (ModuleDependency dep in deps)
            {
                dependencies.Add(dep);
            }
        }

        /// <summary>
        ///     Create a new message for the specific target service.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         Use this constructor to create a new instance of this class
        ///         with the destination service specified.
        ///     </para>
        /// </remarks>
        /// <param name="targetService">
        ///     A <see cref="System.String" /> value containing the service name.
        /// </param>
        public ClientMessage(string targetService) : this(string.Empty, targetService)
        {
            this.dependencies = new List<ModuleDependency>();
        }
        
        /// <summary>
        ///     Create a new message by specifying both source and target service
        ///     name.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         Use this constructor to create a new instance of this class
        ///         with both source and target service names being specified.
        ///     </para>
        /// </remarks>
        /// <param name="sourceService">
        ///     A <see cref="System.String" /> that specifed the source service name.
        /// </param>
        /// <param name="targetService">
        ///     A <see cref="System.String" /> that specifed the target service name.
        /// </param>
        public ClientMessage(string sourceService, string targetService) :
            base(sourceService, targetService) 
        {
            this.dependencies = new List<ModuleDependency>();
        }
        #endregion
    }
}
