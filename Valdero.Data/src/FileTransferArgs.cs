using System;

namespace Valdero.Data
{
    public class FileTransferArgs : EventArgs
    {
        /// <summary>
        /// The exception to signal. Can be null in case the transfer
        /// has been performed successfully.
        /// </summary>
        private Exception exception;

        /// <summary>
        /// This is the location of the file which has caused the exception.
        /// Additional processing must be done by the exception handlers and any
        /// further exception caused while handling this event is not 
        /// repotable by the file transfer service.
        /// </summary>
        private string destinationPath;

        /// <summary>
        /// Returns the exception caused by the transfer.
        /// </summary>
        public Exception Exception
        {
            get { return this.exception; }
        }

        /// <summary>
        /// Returns the destination path of the transfer.
        /// </summary>
        public string DestinationPath
        {
            get { return this.destinationPath; }
        }

        /// <summary>
        /// Initializes a new instance of the FileTransferArgs class.
        /// </summary>
        public FileTransferArgs(string destinationPath, Exception exception)
        {
            this.destinationPath = destinationPath;
            this.exception = exception;
        }
    }
}
