using System;
using System.Collections.Generic;
using Valdero.Data.Entity;

namespace Valdero.Entity
{
    /// <summary>
    /// Tells a scheduler that a file of an application or work unit has reached a storage server.
    /// </summary>
    [Serializable]
    public class FileTransferMessage : Message
    {
        private readonly FileDataType fileType;
        private readonly string ownerId;
        private readonly string filePath;
        private readonly string storageServer;

        public FileTransferMessage(string sourceService, string targetService, FileDataType fileType,
            string ownerId, string filePath, string storageServer)
            : base(sourceService, targetService)
        {
            this.fileType = fileType;
            this.ownerId = ownerId;
            this.filePath = filePath;
            this.storageServer = storageServer;
        }

        public FileDataType FileType
        {
            get { return fileType; }
        }

        /// <summary>
        /// Gets the identifier of the application or work unit the file belongs to.
        /// </summary>
        public string OwnerId
        {
            get { return ownerId; }
        }

        public string FilePath
        {
            get { return filePath; }
        }

        /// <summary>
        /// Gets the URI of the storage server that holds the file.
        /// </summary>
        public string StorageServer
        {
            get { return storageServer; }
        }
    }

    /// <summary>
    /// A request to the storage service about the ticket of an application.
    /// </summary>
    [Serializable]
    public abstract class ApplicationTicketRequestMessage : Message
    {
        private readonly string applicationId;
        private readonly FileTransferSource source;

        protected ApplicationTicketRequestMessage(string sourceService, string applicationId, FileTransferSource source, byte[] securityToken)
            : base(sourceService, Constants.StorageService)
        {
            this.applicationId = applicationId;
            this.source = source;
            SecurityToken = securityToken;
        }

        public string ApplicationId
        {
            get { return applicationId; }
        }

        public FileTransferSource Source
        {
            get { return source; }
        }
    }

    /// <summary>
    /// Asks the storage service for a ticket to the storage of an application.
    /// </summary>
    [Serializable]
    public class ApplicationTicketCreationMessage : ApplicationTicketRequestMessage
    {
        public ApplicationTicketCreationMessage(string sourceService, string applicationId, FileTransferSource source, byte[] securityToken)
            : base(sourceService, applicationId, source, securityToken)
        {
        }
    }

    /// <summary>
    /// Asks the storage service for the ticket of an application created before.
    /// </summary>
    [Serializable]
    public class RestoreApplicationTicketMessage : ApplicationTicketRequestMessage
    {
        public RestoreApplicationTicketMessage(string sourceService, string applicationId, FileTransferSource source, byte[] securityToken)
            : base(sourceService, applicationId, source, securityToken)
        {
        }
    }

    /// <summary>
    /// A storage ticket: the file transfer factory type, its serialised instance and the
    /// assemblies it needs.
    /// </summary>
    [Serializable]
    public class ApplicationTicketMessage : Message
    {
        private readonly string factoryType;
        private readonly byte[] ticketInstance;
        private readonly IList<ModuleDependency> factoryDependencies;

        public ApplicationTicketMessage(string sourceService, string targetService, string factoryType,
            byte[] ticketInstance, IList<ModuleDependency> factoryDependencies)
            : base(sourceService, targetService)
        {
            this.factoryType = factoryType;
            this.ticketInstance = ticketInstance;
            this.factoryDependencies = factoryDependencies;
        }

        public string FactoryType
        {
            get { return factoryType; }
        }

        public byte[] TicketInstance
        {
            get { return ticketInstance; }
        }

        public IList<ModuleDependency> FactoryDependencies
        {
            get { return factoryDependencies; }
        }
    }

    /// <summary>
    /// A request to the storage service about the remote files of a work unit.
    /// </summary>
    [Serializable]
    public abstract class RemoteFilesMessage : Message
    {
        private readonly string applicationId;
        private readonly string workUnitId;
        private readonly IList<FileData> files;
        private readonly PropertyGroup storageBuckets;

        protected RemoteFilesMessage(string sourceService, string applicationId, string workUnitId,
            IList<FileData> files, PropertyGroup storageBuckets)
            : base(sourceService, Constants.StorageService)
        {
            this.applicationId = applicationId;
            this.workUnitId = workUnitId;
            this.files = files;
            this.storageBuckets = storageBuckets;
        }

        public string ApplicationId
        {
            get { return applicationId; }
        }

        public string WorkUnitId
        {
            get { return workUnitId; }
        }

        public IList<FileData> Files
        {
            get { return files; }
        }

        public PropertyGroup StorageBuckets
        {
            get { return storageBuckets; }
        }
    }

    /// <summary>
    /// Asks the storage service to bring remote files of a work unit into its buckets.
    /// </summary>
    [Serializable]
    public class ImportRemoteFilesMessage : RemoteFilesMessage
    {
        public ImportRemoteFilesMessage(string sourceService, string applicationId, string workUnitId,
            IList<FileData> files, PropertyGroup storageBuckets)
            : base(sourceService, applicationId, workUnitId, files, storageBuckets)
        {
        }
    }

    /// <summary>
    /// Asks the storage service to send files of a work unit out to their remote locations.
    /// </summary>
    [Serializable]
    public class ExportRemoteFilesMessage : RemoteFilesMessage
    {
        public ExportRemoteFilesMessage(string sourceService, string applicationId, string workUnitId,
            IList<FileData> files, PropertyGroup storageBuckets)
            : base(sourceService, applicationId, workUnitId, files, storageBuckets)
        {
        }
    }
}
