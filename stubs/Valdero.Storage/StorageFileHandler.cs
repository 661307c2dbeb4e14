// STAND-IN: part of the storage service stand-in (see StorageService.cs). The file transfer
// provider that the service hands to clients and workers with an application's ticket: the
// factory, its file handler and the ticket. They travel in this assembly (the ticket's
// FactoryDependencies); the handler moves files to and from the service's folder by messages
// to the service's node.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using Valdero.Data;
using Valdero.Data.Entity;
using Valdero.Entity;

namespace Valdero.Storage
{
    /// <summary>
    /// The ticket to an application's storage: the application and the URI of the storage
    /// service's node.
    /// </summary>
    [Serializable]
    public class StorageServiceTicket : StorageTicket
    {
        public StorageServiceTicket(string applicationId, Uri baseUri)
            : base(applicationId, baseUri)
        {
        }

        protected StorageServiceTicket(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Makes the file handlers of the storage service.
    /// </summary>
    public class StorageFileTransferFactory : IFileTransferFactory
    {
        /// <summary>
        /// Gets the type of the storage: the files are kept in a folder of the service's node.
        /// </summary>
        public StorageType StorageType
        {
            get { return StorageType.Sfs; }
        }

        public IFileHandler CreateFileHandler(StorageTicket ticket)
        {
            return new StorageFileHandler(ticket);
        }

        public IFileHandler CreateFileHandler(string applicationId, PropertyGroup storageBucket)
        {
            throw new NotSupportedException("The storage service holds no storage buckets.");
        }

        public IFileChannelController CreateFileChannelController()
        {
            throw new NotSupportedException("The storage service has no file channel controller.");
        }
    }

    /// <summary>
    /// Moves the files of the ticket's application to and from the storage service. Paths on the
    /// service's side are relative to the application's folder.
    /// </summary>
    public class StorageFileHandler : IFileHandler
    {
        private const string SourceService = "FileHandler";
        private readonly StorageTicket ticket;

        public event EventHandler<FileTransferArgs> Error;

        public StorageFileHandler(StorageTicket ticket)
        {
            this.ticket = ticket;
        }

        public StorageTicket Ticket
        {
            get { return ticket; }
        }

        public void Upload(string localFilePath, string destinationFile)
        {
            Send(new StorageFileMessage(SourceService, StorageOperation.Upload, ticket.Application, destinationFile,
                File.ReadAllBytes(localFilePath)));
        }

        public void Download(string sourceFile, string downloadedFilePath)
        {
            StorageFileMessage reply = Send(new StorageFileMessage(SourceService, StorageOperation.Download,
                ticket.Application, sourceFile, null));
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(downloadedFilePath)));
            File.WriteAllBytes(downloadedFilePath, reply.Content);
        }

        /// <summary>
        /// Downloads the files of a remote folder (and of its subfolders when recursive) into the
        /// local folder, keeping their relative paths.
        /// </summary>
        public void DownloadDirectory(string remoteDir, string localDir, bool recursive)
        {
            StorageFileMessage list = new StorageFileMessage(SourceService, StorageOperation.List,
                ticket.Application, remoteDir, null);
            list.Recursive = recursive;
            foreach (string file in Send(list).Files)
            {
                Download(Path.Combine(remoteDir, file), Path.Combine(localDir, file));
            }
        }

        public IAsyncResult BeginUpload(string localFilePath, string destinationFile, AsyncCallback callback)
        {
            throw new NotSupportedException();
        }

        public void EndUpload(IAsyncResult uploadResult)
        {
            throw new NotSupportedException();
        }

        public IAsyncResult BeginDownload(string sourceFile, string downloadedFilePath, AsyncCallback callback)
        {
            throw new NotSupportedException();
        }

        public void EndDownload(IAsyncResult downloadResult)
        {
            throw new NotSupportedException();
        }

        public bool Lookup(string fileUri)
        {
            throw new NotSupportedException();
        }

        public bool DeleteFile(string fileUri)
        {
            throw new NotSupportedException();
        }

        public bool DeleteDirectory(string dirUri)
        {
            throw new NotSupportedException();
        }

        public IList<string> List(string ownerId, FileDataType type)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sends the request to the storage service of the ticket; an error answer is thrown.
        /// </summary>
        private StorageFileMessage Send(StorageFileMessage request)
        {
            Message reply = MessageDispatcher.SendMessage(Dns.GetHostName(), ticket.BaseUri.ToString(), request);
            ErrorMessage error = reply as ErrorMessage;
            if (error != null)
            {
                throw new IOException(String.Format("The storage service refused {0} of {1}.", request.Operation, request.Path), error.Cause);
            }
            return reply as StorageFileMessage;
        }
    }
}
