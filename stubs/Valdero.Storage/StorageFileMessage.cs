// STAND-IN: part of the storage service stand-in (see StorageService.cs). The message its file
// handler sends to move a file to or from the service's folder, and the service's answer.
using System;
using System.Collections.Generic;

namespace Valdero.Storage
{
    /// <summary>
    /// What a file handler asks of the storage service.
    /// </summary>
    public enum StorageOperation
    {
        Upload,
        Download,
        List
    }

    /// <summary>
    /// A file of an application's storage: the request of a file handler (the path is relative to
    /// the application's folder) and the answer of the service (the content of a file, or the
    /// files of a folder).
    /// </summary>
    [Serializable]
    public class StorageFileMessage : Message
    {
        private readonly StorageOperation operation;
        private readonly string applicationId;
        private readonly string path;
        private readonly byte[] content;
        private bool recursive;
        private IList<string> files;

        public StorageFileMessage(string sourceService, StorageOperation operation, string applicationId, string path, byte[] content)
            : base(sourceService, Constants.StorageService)
        {
            this.operation = operation;
            this.applicationId = applicationId;
            this.path = path;
            this.content = content;
        }

        public StorageOperation Operation
        {
            get { return operation; }
        }

        public string ApplicationId
        {
            get { return applicationId; }
        }

        /// <summary>
        /// Gets the path of the file or folder, relative to the application's folder.
        /// </summary>
        public string Path
        {
            get { return path; }
        }

        /// <summary>
        /// Gets the content of the file uploaded or downloaded.
        /// </summary>
        public byte[] Content
        {
            get { return content; }
        }

        /// <summary>
        /// Gets or sets whether a list takes the files of the subfolders too.
        /// </summary>
        public bool Recursive
        {
            get { return recursive; }
            set { recursive = value; }
        }

        /// <summary>
        /// Gets or sets the files of a folder, relative to it.
        /// </summary>
        public IList<string> Files
        {
            get { return files; }
            set { files = value; }
        }
    }
}
