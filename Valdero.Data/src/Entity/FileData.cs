using System;
using System.IO;
using System.Resources;
using System.Security.Permissions;


namespace Valdero.Data.Entity {
    /// <summary>
    /// This specialized an enumeration is used to set up the transfer deescription
    /// file in order to specify the type of the transfered files as an
    /// input (that is coming from the client), as an output (received back from the
    /// cluster or as a shared file that can be reused across multiple application runs.
    /// </summary>
    [Flags]
    public enum FileDataType
    {
        None = 0,
        Input = 1,
        Output = 2,
        Shared = 4,
        All = 7,
        Any = All,
        FILE_INPUT = Input,
        FileInput = Shared,
        FileOutput = Output,
        SHARED_FILE = Shared,
        SharedData = Shared,
        SharedInput = Shared,
        RemoteInput = Input,
        TMP_SHARED_FILE = 16,
        WorkUnit = 32,
        DirectInput = 64,
        ExecutableInput = 128
    }

    /// <summary>
    /// This enumeration is used to specify the transfer attributes
    /// of a file.
    /// </summary>
    [Flags]
    public enum FileDataAttributes
    {
        /// <summary>
        /// No particular attribute is defined for the file.
        /// </summary>
        None = 0,

        /// <summary>
        /// The file is transfered by the client by passing the content of
        /// the file through the clientNetworking connection.
        /// </summary>
        Local = 1,

        /// <summary>
        /// A transient file is stored on the local file system
        /// for the duration of the application.
        /// </summary>
        Transient = 2,

        /// <summary>
        /// If this attribute is set and the file has not been transferred
        /// correctly the transfer manager does not raise an exception but
        /// simply logs the error.
        /// </summary>
        Optional = 4,
        LocalStorage = Local,
        Remote = Local,
        Directory = 16,
        Required = 32
    }

    /// <summary>
    /// This class describes a file involved in a transfer: its path, its
    /// type, its owner and its transfer attributes.
    /// </summary>
    [Serializable]
    public class FileData
    {
        private string path;
        protected string fileName;
        private string virtualPath;
        private FileDataAttributes attributes;
        private string storgeBucketId;
        private string fileServerUri = null;
        private bool ready = false;
        private FileDataType type = FileDataType.Input;
        private string ownerId = null;

        /// <summary>
        /// Gets and sets the path of the file. Setting a non empty path
        /// also updates the file name.
        /// </summary>
        public string Path
        {
            get { return this.path; }
            set
            {
                this.path = value;
                if (!String.IsNullOrEmpty(this.path))
                {
                    this.fileName = System.IO.Path.GetFileName(this.path);
                }
            }
        }

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        public string FileName
        {
            get { return this.fileName; }
        }

        /// <summary>
        /// Gets and sets the URI of the storage server holding the file.
        /// </summary>
        public string StorageServer
        {
            get { return this.fileServerUri; }
            set { this.fileServerUri = value; }
        }

        /// <summary>
        /// Gets and sets whether the file is ready.
        /// </summary>
        public bool Ready
        {
            get { return this.ready; }
            set { this.ready = value; }
        }

        /// <summary>
        /// Tells whether the file has the Local attribute.
        /// </summary>
        public bool IsLocal
        {
            get { return (this.attributes & FileDataAttributes.Local) != FileDataAttributes.None; }
        }

        /// <summary>
        /// Gets and sets the virtual path of the file.
        /// </summary>
        public string VirtualPath
        {
            get { return this.virtualPath; }
            set { this.virtualPath = value; }
        }

        /// <summary>
        /// Gets and sets the transfer attributes of the file.
        /// </summary>
        public FileDataAttributes Attributes
        {
            get { return this.attributes; }
            set { this.attributes = value; }
        }

        /// <summary>
        /// Gets and sets the type of the file.
        /// </summary>
        public FileDataType Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        /// <summary>
        /// Gets and sets the identifier of the owner of the file.
        /// </summary>
        public string OwnerId
        {
            get { return this.ownerId; }
            set { this.ownerId = value; }
        }

        /// <summary>
        /// Gets and sets the identifier of the storage bucket of the file.
        /// </summary>
        public string StorgeBucketId
        {
            get { return this.storgeBucketId; }
            set { this.storgeBucketId = value; }
        }

        /// <summary>
        /// Initializes a new instance of the FileData class with the Local attribute.
        /// </summary>
        public FileData()
        {
            this.attributes = FileDataAttributes.Local;
        }

        /// <summary>
        /// Initializes a new instance of the FileData class with the Local attribute.
        /// </summary>
        public FileData(string path, FileDataType type) : this(path, type, FileDataAttributes.Local) {}

        /// <summary>
        /// Initializes a new instance of the FileData class without an owner.
        /// </summary>
        public FileData(string path, FileDataType type, FileDataAttributes attributes) : this(null, path, type, attributes) {}

        /// <summary>
        /// Initializes a new instance of the FileData class with the Local attribute.
        /// </summary>
        public FileData(string ownerId, string path, FileDataType type) : this(ownerId, path, type, FileDataAttributes.Local) {}

        /// <summary>
        /// Initializes a new instance of the FileData class.
        /// </summary>
        public FileData(string ownerId, string path, FileDataType type, FileDataAttributes attributes)
        {
            this.ownerId = ownerId;
            this.path = path;
            this.fileName = System.IO.Path.GetFileName(path);
            this.type = type;
            this.attributes = attributes;
        }

        /// <summary>
        /// Tells whether the file has any of the given attributes.
        /// </summary>
        public bool HasAttributes(FileDataAttributes attributes)
        {
            return (this.attributes & attributes) != FileDataAttributes.None;
        }

        /// <summary>
        /// Two files are equal when they have the same name (case insensitive),
        /// the same owner and the same type.
        /// </summary>
        public override bool Equals(object obj)
        {
            FileData other = obj as FileData;
            if (other != null)
            {
                return String.Compare(this.fileName, other.fileName, true) == 0 && this.ownerId == other.ownerId && this.type == other.type;
            }
            else return false;
        }
    }
}
