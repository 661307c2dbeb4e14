using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Valdero.Data.Entity
{
    /// <summary>
    /// This wrapper class is used to wrap all the information being
    /// shipped around by the file handler framework.
    /// </summary>
    /// <seealso cref="Valdero.Data.IFileHandler"/>
    /// <seealso cref="Valdero.Data.IFileTransferFactory"/>
    /// <seealso cref="Valdero.Data.IFileChannelController"/>
    [Serializable]
    public class HostData : ISerializable
    {
        /// <summary>
        /// The serialized instance of a file transfer ticket to be passed
        /// to handlers and controllers.
        /// </summary>
        /// <seealso cref="Valdero.Data.StorageTicket"/>
        private byte[] ticketInstance;

        /// <summary>
        /// The file transfer factory to be used by the remote end to construct
        /// file transfer facilities.
        /// </summary>
        /// <seealso cref="Valdero.Data.IFileTransferFactory"/>
        private string factoryType;

        /// <summary>
        /// The access URI of the file transfer protocol server.
        /// </summary>
        private string hostUri;

        /// <summary>
        /// The file handler ticket used by the requesting node to connect to
        /// the storage resource its is being attached to.
        /// </summary>
        /// <seealso cref="Valdero.Data.IFileHandler"/>
        /// <seealso cref="Valdero.Data.StorageTicket"/>
        private StorageTicket ticket;

        /// <summary>
        /// The name of the type implementing the IFileTransferFactory.
        /// It is used by the client to reflect the proper factory instance
        /// on the remote node.
        /// </summary>
        /// <see cref="Valdero.Data.IFileTransferFactory" />
        public string FileTransferFactory
        {
            get { return this.factoryType; }
            set { this.factoryType = value; }
        }

        /// <summary>
        /// This method represents the list of dependencies defining the
        /// contract of the underlying file transfer factory.
        /// </summary>
        public IList<ModuleDependency> FactoryDependencies
        {
            get { return this.dependencies; }
            set { this.dependencies = value; }
        }

        /// <summary>
        /// Gets and sets the node URI where this information has to be
        /// forwarded.
        /// </summary>
        public string Uri
        {
            get { return this.hostUri; }
            set { this.hostUri = value; }
        }

        /// <summary>
        /// Gets the StorageTicket instance to be passed to the factory
        /// that will create the handles and the controllers.
        /// </summary>
        public StorageTicket Ticket
        {
            get { return this.ticket; }
        }

        /// <summary>
        /// A collection of dependency objects that the host should use to
        /// successively initialize the file transfer system.
        /// </summary>
        /// <see cref="Valdero.Data.IFileTransferFactory" />
        /// <see cref="Valdero.Data.ModuleDependency"/>
        private IList<ModuleDependency> dependencies = new List<ModuleDependency>();

        /// <summary>
        /// Default constructor of the wrapper. Nothing is initialized.
        /// </summary>
        public HostData()
        {}

        /// <summary>
        /// Initializes a new instance of the HostData class from serialized data.
        /// </summary>
        public HostData(SerializationInfo info, StreamingContext context)
        {
            this.ticketInstance = (info.GetValue("ticketInstance", typeof(byte[])) as Byte[]);
            this.factoryType = info.GetString("factoryType");
            this.hostUri = info.GetString("uri");
            this.dependencies = (IList<ModuleDependency>)info.GetValue("dependencies", typeof(IList<ModuleDependency>));
        }

        /// <summary>
        /// This constructor initializes the instance of this wrapper class
        /// by setting up all the required information that's it the uri
        /// of the target host, the name of the type implementing the
        /// IFileTransferFactory interface and all the dependencies
        /// required to reflect the factory and the ticket instance.
        /// </summary>
        /// <param name="uri">The access URI of the file transfer server.</param>
        /// <param name="factoryType">The factory type implementing the IFileTransferFactory interface.</param>
        /// <param name="ticket">The serialized StorageTicket to be passed to the file system controller and the handlers.</param>
        /// <param name="dependencies">The list of dependencies to be passed to configure the file transfer system.</param>
        public HostData(string uri, string factoryType, byte[] ticket, IList<ModuleDependency> dependencies)
        {

            this.hostUri = uri;
            if (String.IsNullOrEmpty(factoryType))
            {
                throw new ArgumentException("factoryType", "File transfer factory type name cannot be null or empty.");
            }

            this.factoryType = factoryType;
            this.ticketInstance = ticket;
            this.dependencies = dependencies;
        }

        /// <summary>
        /// This utility method is used to create an instance of the file transfer
        /// factory to be used on the remote node. The method first uses the Valdero
        /// reflection utility to reflect the factory type and then effectively creates an
        /// instance of the factory. This instance is then used to build the file handlers
        /// and the file channel controllers required by the Valdero clusters.
        /// </summary>
        /// <seealso cref="Valdero.Data.IFileTransferFactory"/>
        public IFileTransferFactory GetFileTransferFactory()
        {
            IFileTransferFactory factory = (IFileTransferFactory)ReflectionUtil.CreateInstance(this.FileTransferFactory);
            return factory;
        }

        /// <summary>
        /// Restores the ticket from its serialized instance.
        /// </summary>
        public void RestoreTicket(string domainBase)
        {
            if (this.ticketInstance != null && this.ticket == null)
            {
                IList<ModuleDependency> selectedDependencies = ReflectionUtil.FilterDependencies(this.dependencies);
                ReflectionUtil.StoreDependencies(domainBase, selectedDependencies, true, false);

                this.ticket = (StorageTicket)IOUtil.Deserialize(this.ticketInstance);
            }
        }

        /// <summary>
        /// Decorates the object state so that it can be serialized
        /// by the .NET Remoting (binary) formatter.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("uri", this.hostUri);
            info.AddValue("factoryType", this.factoryType);
            info.AddValue("ticketInstance", this.ticketInstance);
            info.AddValue("dependencies", this.dependencies);
        }
    }
}
