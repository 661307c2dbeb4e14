using System;
using System.Collections.Generic;

using Valdero.Data.Entity;

namespace Valdero.Data
{
    /// <summary>
    /// This interface is used to manage communications with backends providing
    /// capabilities to manage files such as FTP and SSH servers. A handler is supposed to destroy all
    /// the response objects in case such objects are maintained by the underlying
    /// protocol implementation to achieve the connectin they are using.
    /// A file handler is intsantiated by providing a ticket that is started, that
    /// is targeted to a particular storage area and makesuse of a possibly restricted
    /// number of connections.
    /// </summary>
    public interface IFileHandler
    {
        /// <summary>
        /// Gets the ticket used by this handler to communicate with the storage.
        /// </summary>
        StorageTicket Ticket
        {
            get;
        }

        /// <summary>
        /// This event is fired whenever an error occurred during a transfer.
        /// </summary>
        event EventHandler<FileTransferArgs> Error;

        /// <summary>
        /// This method is used to upload a file to the service.
        /// The path of the destination file must be specified relative to the root
        /// of the remote file system.
        /// That is, path must not be absolute.
        /// </summary>
        /// <param name="localFilePath"></param>
        /// <param name="destinationFile"></param>
        void Upload(string localFilePath, string destinationFile);

        /// <summary>
        /// This method is used to start an upload operation asynchronously.
        /// </summary>
        /// <param name="localFilePath"></param>
        /// <param name="destinationFile"></param>
        /// <param name="callback"></param>
        IAsyncResult BeginUpload(string localFilePath, string destinationFile, AsyncCallback callback);

        /// <summary>
        /// This method is used to end an asynchronous upload operation.
        /// </summary>
        /// <param name="uploadResult"></param>
        void EndUpload(IAsyncResult uploadResult);

        /// <summary>
        /// Downloads a remote directory including all the files within it recursively
        /// if the third argument is TRUE
        /// </summary>
        /// <param name="remoteDir"></param>
        /// <param name="localDir"></param>
        /// <param name="recursive"></param>
        void DownloadDirectory(string remoteDir, string localDir, bool recursive);

        /// <summary>
        /// This method is used to download a file from the storage.
        /// The path of the source file must be specified relative to the root
        /// of the remote file system.
        /// That is, sourceFile must not be absolute.
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="downloadedFilePath"></param>
        void Download(string sourceFile, string downloadedFilePath);

        /// <summary>
        /// This method is used to start a download operation asynchronously.
        /// This method allows to start the (asynchronous) download operation and eventually to
        /// specify a callback. The callback must implement the AsyncCallback delegate
        /// and is fired whenever the operationcompletes successfully, with an exception
        /// (which can be rethrown by the EndDownload method) or it is cancelled.
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="downloadedFilePath"></param>
        /// <param name="callback"></param>
        IAsyncResult BeginDownload(string sourceFile, string downloadedFilePath, AsyncCallback callback);

        /// <summary>
        /// This method is used to end an asynchronous download operation.
        /// </summary>
        /// <param name="downloadResult"></param>
        void EndDownload(IAsyncResult downloadResult);

        /// <summary>
        /// This method is used to verify wether the file specified by the given URI 
        /// exists. The URI should be resolved relative to the root of the remote
        /// file system. A relative path can be retrieved by resolving the file
        /// URI against the files base URL specified in the ticket.
        /// </summary>
        /// <param name="fileUri"></param>
        bool Lookup(string fileUri);

        /// <summary>
        /// This method is used top delete the file specified by the given URI.
        /// </summary>
        /// <param name="fileUri"></param>
        bool DeleteFile(string fileUri);

        /// <summary>
        /// This method is used top delete the directory specified by the given URI.
        /// </summary>
        /// <param name="dirUri"></param>
        bool DeleteDirectory(string dirUri);

        /// <summary>
        /// This method gets the list of files in the storage for a particular directory. 
        /// </summary>
        /// <param name="ownerId"></param>
        /// <param name="type"></param>
        IList<string> List(string ownerId, FileDataType type);
    }

    /// <summary>
    /// This interface describes an object which is able to create file handlers
    /// and file channle controllers depending on the specified parameters.
    /// </summary>
    /// <see cref="Valdero.Data.IFileHandler"/>
    /// <see cref="Valdero.Data.IFileChannelController"/>
    public interface IFileTransferFactory
    {
        /// <summary>
        /// Gets the type of storage handled by this factory.
        /// </summary>
        StorageType StorageType
        {
            get;
        }

        /// <summary>
        /// This method creates an IFileHandler instance according to the provided ticket.
        /// </summary>
        /// <param name="ticket"></param>
        IFileHandler CreateFileHandler(StorageTicket ticket);

        /// <summary>
        /// This method creates an IFileHandler instance according to the provided parameters.
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="storageBucket"></param>
        IFileHandler CreateFileHandler(string applicationId, PropertyGroup storageBucket);

        /// <summary>
        /// This method creates an IFileChannelController instance.
        /// </summary>
        IFileChannelController CreateFileChannelController();
    }
}
