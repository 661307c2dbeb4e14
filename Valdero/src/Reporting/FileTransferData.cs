using System;
using Valdero.Data.Entity;

namespace Valdero.Reporting
{
    /// <summary>
    /// Defines the reporting data that is exchanged for capturing file transfer
    /// activity among nodes. It can be employed for recording internal file transfers
    /// as well as external ones.
    /// </summary>
    [Serializable]
    public class FileTransferData : ReportingData
    {
        private String application;
        /// <summary>
        /// Get or set the identifier of the application that owns the file data.
        /// </summary>
        public String Application
        {
            get { return application; }
            set { application = value; }
        }
        private String owner;
        /// <summary>
        /// Get or set the identifier of the owner of the file, which can differ from the application
        /// owner.
        /// </summary>
        public String Owner
        {
            get { return owner; }
            set { owner = value; }
        }
        private String user;
        /// <summary>
        /// Get or set the user identifier, in cases where this information is passed during the 
        /// file transfer.
        /// </summary>
        public String User
        {
            get { return user; }
            set { user = value; }
        }
        private String fileName;
        /// <summary>
        /// Get or set the name of the file being transferred.
        /// </summary>
        public String FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
        private FileDataType fileDataType;
        /// <summary>
        /// Get or set the type of the FileData being sent.
        /// This attribute is meaningful only for internal file transfers.
        /// </summary>
        public FileDataType FileDataType
        {
            get { return fileDataType; }
            set { fileDataType = value; }
        }
        /// <summary>
        /// The size is a whole number of megabytes, so a transfer under one megabyte is recorded as
        /// whatever the reporting code rounds it to.
        /// </summary>
        private long fileSize;
        /// <summary>
        /// Get or set the size in megabytes of the file being transferred.
        /// </summary>
        public long FileSize
        {
            get { return fileSize; }
            set { fileSize = value; }
        }
        private DateTime startTime;
        /// <summary>
        /// Get or set the time the transfer has been started
        /// </summary>
        public DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }
        /// <summary>
        /// No check ties the finish time to the start time; a finish earlier than the start is
        /// stored unchanged.
        /// </summary>
        private DateTime finishTime;
        /// <summary>
        /// Get or set the time the transfer has been finished
        /// </summary>
        public DateTime FinishTime
        {
            get { return finishTime; }
            set { finishTime = value; }
        }
        private String remoteEndPoint;
        /// <summary>
        /// Get or set the remote end point of the transfer operation, which is represented by a URI
        /// </summary>
        public String RemoteEndPoint
        {
            get { return remoteEndPoint; }
            set { remoteEndPoint = value; }
        }
        /// <summary>
        /// When this is true the FileDataType value carries no meaning, as stated on that property.
        /// </summary>
        private bool external;
        /// <summary>
        /// Gets or sets a value indicating whether the file transfer is external or internal.
        /// </summary>
        public bool External
        {
            get { return external; }
            set { external = value; }
        }

        /// <summary>
        /// Only the timestamp is set; every transfer field starts at its default (null strings,
        /// zero size, DateTime.MinValue times, false for External).
        /// </summary>
        public FileTransferData()
            : base()
        {

        }
    }
}
