using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Valdero.Data.Entity;

namespace Valdero.Data
{
    /// <summary>
    /// This class represents an element of a file transfer in the
    /// Valdero platform. A file transfer item contains the file that
    /// is being transferred and, if any, the information which
    /// eventually caused the failure of the transfer for the file.
    /// </summary>
    [Serializable]
    public class FileTransferItem
    {
        /// <summary>
        /// A file transfer element is defined by the
        /// file being transferred and the eventual exception
        /// that was caused at the moment of the attempted transfer.
        /// </summary>
        protected FileData fileData;

        /// <summary>
        /// The eventual exception that was caused at the moment of the attempted transfer.
        /// </summary>
        protected Exception error;

        /// <summary>
        /// Gets the file information for the file that attempted to transfer.
        /// </summary>
        public FileData FileData
        {
            get { return this.fileData; }
        }

        /// <summary>
        /// Gets the eventual exception that was caused at the moment of the attempted transfer.
        /// </summary>
        public Exception Error
        {
            get { return this.error; }
        }

        /// <summary>
        /// Initializes a new instance of the FileTransferItem class.
        /// </summary>
        public FileTransferItem(FileData fileData)
            : this(fileData, null)
        {}

        /// <summary>
        /// Initializes a new instance of the FileTransferItem class.
        /// </summary>
        public FileTransferItem(FileData fileData, Exception error)
        {
            this.fileData = fileData;
            this.error = error;
        }

        /// <summary>
        /// Initializes a new instance of the FileTransferItem object from serialized data.
        /// </summary>
        public FileTransferItem(SerializationInfo info, StreamingContext context)
        {
            bool bExceptionNull = info.GetBoolean("bExceptionNull");
            if (!bExceptionNull)
            {
				error = (Exception)info.GetValue("error", typeof(Exception));
            }
            
            fileData = (FileData)info.GetValue("fileData", typeof(FileData));
        }

        /// <summary>
        /// Implements the serialization of the object.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            bool bExceptionNull = (error == null);
            info.AddValue("bExceptionNull", bExceptionNull); 
            if(!bExceptionNull)
            {
                info.AddValue("error", error); 
            }

            info.AddValue("fileData", this.fileData); 
        }

        /// <summary>
        /// Used to set the error instance into
        /// the file transfer item.
        /// </summary>
        internal void SetError(Exception error)
        {
            this.error = error;
        }
    }
}
