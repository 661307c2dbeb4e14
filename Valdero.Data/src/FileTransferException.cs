using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Collections.Generic;

namespace Valdero.Data
{
    /// <summary>
    /// This class represents an exception that is raised when one or more transfers initiated by a
    /// <see cref="FileTransferManager"/> object fails.
    /// </summary>
    [Serializable]
    public class FileTransferException : FrameworkException, ISerializable
    {
        /// <summary>
        /// The transfer type of the failed operation.
        /// </summary>
        private FileTransferType type;

        /// <summary>
        /// The list of files that failed to get transferred.
        /// It contains also the file that was being transferred at the
        /// moment in which the exception occured.
        /// </summary>
        private IList<FileTransferItem> files;

        /// <summary>
        /// Gets the transfer type of the failed operation.
        /// </summary>
        public FileTransferType Type
        {
            get { return this.type; }
        }

        /// <summary>
        /// Gets the list of files that failed to get transferred.
        /// It contains also the file that was being transferred at the
        /// moment in which the exception occured.
        /// </summary>
        public IList<FileTransferItem> Files
        {
            get { return this.files; }
        }

        /// <summary>
        /// Initializes a new instance of the FileTransferException class.
        /// </summary>
        public FileTransferException(FileTransferType type, IList<FileTransferItem> files)
            : base()
        {
            this.type = type;
            this.files = files;
        }

        /// <summary>
        /// Initializes a new instance of the FileTransferException class with serialized data.
        /// </summary>
        protected FileTransferException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.files = (IList<FileTransferItem>)info.GetValue("files", typeof(IList<FileTransferItem>));
            this.type = (FileTransferType)info.GetValue("type", typeof(FileTransferType));
        }

        /// <summary>
        /// Implements the serialization of the exception.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("files", this.files, typeof(IList<FileTransferItem>));
            info.AddValue("type", this.type, typeof(FileTransferType));
        }
    }
}
