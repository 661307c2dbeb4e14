using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

using Valdero.Data.Entity;

namespace Valdero.Data
{
    /// <summary>
    /// It defines the event arguments for the channel events.
    /// </summary>
    public class FileChannelArgs : EventArgs
    {
        private StorageTicket ticket;
        private string file;
        private DateTime time;
        private long fileSize = -1;
        private IPEndPoint remoteEndPoint;

        /// <summary>
        /// Fetches the ticket used by the handle.
        /// </summary>
        public StorageTicket Ticket
        {
            get { return this.ticket; }
        }

        /// <summary>
        /// Fetches the file.
        /// </summary>
        public string FilePath
        {
            get { return this.file; }
        }

        /// <summary>
        /// Fetches the size of the file.
        /// </summary>
        public long FileSize
        {
            get { return this.fileSize; }
            set { this.fileSize = value; }
        }

        /// <summary>
        /// Fetches the time this message output was generated.
        /// </summary>
        public DateTime Time
        {
            get { return this.time; }
            set { this.time = value; }
        }

        /// <summary>
        /// Fetches the remote endpoint of this connection.
        /// </summary>
        public IPEndPoint RemoteEndPoint
        {
            get { return this.remoteEndPoint; }
            set { this.remoteEndPoint = value; }
        }

        /// <summary>
        /// Initializes a new instance of the FileChannelArgs with
        /// the ticket used in the transfer and the given file.
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="file"></param>
        public FileChannelArgs(StorageTicket ticket, string  file) : this(ticket, file, DateTime.Now) {}

        public FileChannelArgs(StorageTicket ticket, string file, DateTime time) : 
            this(ticket, file, time, -1L) {}

        public FileChannelArgs(StorageTicket ticket, string file, DateTime time, long fileSize) :
            this(ticket, file, time, fileSize, null) {}

        public FileChannelArgs(StorageTicket ticket, string file, DateTime time, IPEndPoint remoteEndPoint) :
            this(ticket, file, time, -1L, remoteEndPoint) { }

        public FileChannelArgs(StorageTicket ticket, string file, DateTime time, long fileSize, IPEndPoint remoteEndPoint)
        {
            this.ticket = ticket;
            this.file = file;
            this.time = time;
            this.fileSize = fileSize;
            this.remoteEndPoint = remoteEndPoint;
        }
    }

    public class FileChannelErrorArgs : EventArgs
    {
        private string applicationId;
        private string ownerId;
        private bool optional;
        private Exception exception;

        public string ApplicationId
        {
            get { return this.applicationId; }
            set { this.applicationId = value; }
        }

        public string OwnerId
        {
            get { return this.ownerId; }
            set { this.ownerId = value; }
        }

        public bool Optional
        {
            get { return this.optional; }
            set { this.optional = value; }
        }

        public Exception Exception
        {
            get { return this.exception; }
            set { this.exception = value; }
        }

        public FileChannelErrorArgs(string applicationId, string ownerId, bool optional, Exception exception)
        {
            this.applicationId = applicationId;
            this.ownerId = ownerId;
            this.optional = optional;
            this.exception = exception;
        }
    }

    /// <summary>
    /// This interface allows starting and shutting down the file transfer channel
    /// and all its underlying facilities. Such a service is typically used by the
    /// container in conjunction with the runtime port in order to allow mediated
    /// file transservice between applications and the Valdero cloud.
    /// The service is initialized with a file transfer configuration file. This is
    /// and XML document containing the information about the file transfer provider
    /// as well as other storage specific settings such as credentials.
    /// </summary>
    public interface IFileChannelController
    {
        /// <summary>
        /// Retrieves and sets the configuration file. It must be set before the
        /// Activate method is invoked.
        /// </summary>
        string ConfigurationFile { get; set;}

        /// <summary>
        /// This event is raised when a file is started to transfer.
        /// </summary>
        event EventHandler<FileChannelArgs> BeginReceive;

        /// <summary>
        /// This event ie raised when a file transfer is completed.
        /// </summary>
        event EventHandler<FileChannelArgs> EndReceive;

        /// <summary>
        /// This event is raised when a file is started to send.
        /// </summary>
        event EventHandler<FileChannelArgs> BeginSend;

        /// <summary>
        /// Ths event ie raised when a file transfer is completed.
        /// </summary>
        event EventHandler<FileChannelArgs> EndSend;

        /// <summary>
        /// This event is fired when an eventual error occurring during a
        /// file transfer cannot be notified through tha IAsyncResult object
        /// (for example because the transfer is a passive one).
        /// </summary>
        event EventHandler<FileChannelErrorArgs> Error;

        /// <summary>
        /// This event is fired when a fatal error is raised in the listening
        /// channel. A fatal error means that subsequent access attempts
        /// will fail.
        /// </summary>
        event EventHandler<ErrorEventArgs> Fatal;

        /// <summary>
        /// Activate the incoming channel.
        /// </summary>
        bool Activate();

        /// <summary>
        /// This method wraps up everything: it closes down the opened channel
        /// and eventually shuts down acive transfers.
        /// </summary>
        void Shutdown();

        /// <summary>
        /// This method creates a ticket for a specific application. That is, the ticket
        /// is unique for the combination:
        /// - Storage area
        /// - Acess point
        /// - Credentials
        /// - Application identifier
        /// </summary>
        StorageTicket CreateTicket(string applicationId);

        /// <summary>
        /// This method forceabily destroies a ticket for a specific application. This can be rather
        /// harmful to other application sharing the same ticket for the previous combination.
        /// </summary>
        bool DestroyTicket(string applicationId, bool force);

        /// <summary>
        /// Iterates over the given list of files by keeping into account
        /// the parameters specified in the file data class and issues an import
        /// operation by using the specified handle. The handle must be created
        /// in the context of the specified application.
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="handler"></param>
        /// <param name="fileDataList"></param>
        void ImportFrom(string applicationId, IFileHandler handler, IList<FileData> fileDataList);
 
        /// <summary>
        /// Iterates over the given list of files by keeping into account
        /// the parameters specified in the file data class and issues an export operation
        /// by using the specified handle. The handle must be installed in the context of the
        /// specified application and the AMES's VirtualDirectory attribute on the files will
        /// be used to resolve relative paths. If the attribute is not present the application
        /// base directory will be used to resolve relative paths instead. In the presence of
        /// such a directive the method triggers also the creation of the path specified in the
        /// VirtualDirectory attribute.
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="handler"></param>
        /// <param name="fileDataList"></param>
        void ExportTo(string applicationId, IFileHandler handler, IList<FileData> fileDataList);
    }
}
