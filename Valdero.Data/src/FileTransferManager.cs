using System;
using System.IO;
using System.Collections.Generic;

using Valdero.Data.Entity;

namespace Valdero.Data
{
    /// <summary>
    /// It represents event arguments for the transfer completed event.
    /// </summary>
    public class FileTransferManagerEventArgs : EventArgs
    {
        private FileTransferType transferType;

        /// <summary>
        /// The list of eventual files that failed to get transferred.
        /// </summary>
        protected IList<FileTransferItem> files;

        /// <summary>
        /// Gets the transfer type of the failed operation.
        /// </summary>
        public FileTransferType Type
        {
            get { return this.transferType; }
        }

        /// <summary>
        /// Gets the list of files that failed to get transferred.
        /// </summary>
        public IList<FileTransferItem> Files
        {
            get { return this.files; }
        }

        /// <summary>
        /// Tells whether the operation was successful for all the files.
        /// </summary>
        public bool Success
        {
            get { 
                bool success = true;
                foreach (FileTransferItem item in this.files)
                {
                    if (item.Error != null) { 
                        success = false;
                        break;
                    }
                }
                return success; 
            }   
        }

        /// <summary>
        /// Initializes a new instance of the FileTransferManagerEventArgs.
        /// </summary>
        public FileTransferManagerEventArgs(FileTransferType transferType, IList<FileTransferItem> files)
        {
            this.files = files;
            this.transferType = transferType;
        }
    }

    /// <summary>
    /// This class provides the user with the needed funcitonalities to transfer files
    /// from one column to another one. Typically this class is used to manage the transfers
    /// of the input and ouput files to a remote storage. The file services offer 
    /// facilities to upload and download files. The multiplicity of these services can
    /// force the underlying middleware to trigger transfers from many sources to
    /// several endpoints. While this capability give a certain throughput in time it could
    /// cause a substantial bottle neck somewhere else.<p/>
    /// To this aim this class provides a unified point to manage such situation by
    /// simply centrilizing a group of file transfers. Such a central management 
    /// allows to optimize file transfers and makesther easier to implement possible
    /// debugging facilities.
    /// </summary>
    public sealed class FileTransferManager
    {
        protected static readonly Logger logger = new Logger();

        /// <summary>
        /// This string is used to resolve relative path in the fileselements
        /// transfered by this file manager.
        /// </summary>
        private string baseDirectory;

        /// <summary>
        /// This is the handler instance that is used to effectively transfer the file.
        /// </summary>
        private IFileHandler fileHandler;

        /// <summary>
        /// This is the number of retry in the event of a transfer failure.
        /// </summary>
        private int numberOfAttempts = 1;

        /// <summary>
        /// This is the thread pool that manages the files transfer threads.
        /// </summary>
        private CustomThreadPool threadPool = CustomThreadPool.Instance;

        /// <summary>
        /// This event is raised when a bulk upload/download operation is completed
        /// regardless of its outcome.
        /// </summary>
        public event EventHandler<FileTransferManagerEventArgs> Done;

        /// <summary>
        /// Gets and sets the number of retries in the event of a failure in transferring
        /// a file from one place to the other one.
        /// </summary>
        public int NumberOfAttempts 
        {
            get { return this.numberOfAttempts; }
            set { this.numberOfAttempts = value; }
        }

        /// <summary>
        /// Initializes a new instance of the FileTransferManager class by initialing the
        /// staging directory for the transfer and the storage host.
        /// </summary>
        public FileTransferManager(
            string baseDirectory, 
            HostData storageHost, 
            string domainBase)
        {
            this.baseDirectory = baseDirectory;
            storageHost.RestoreTicket(domainBase);            
            IFileTransferFactory factory = storageHost.GetFileTransferFactory();
            fileHandler = factory.CreateFileHandler(storageHost.Ticket);
        }

        /// <summary>
        /// Asynchronosusly uploads a list of files.
        /// Input and Output files will have particular directory structure.
        /// </summary>
        public void Upload(IList<FileData> files, bool bSharedFiles)
        {
            Upload(files, bSharedFiles, true);
        }

        /// <summary>
        /// Uploads a list of files.
        /// Input and Output files will have particular directory structure.
        /// </summary>
        public void Upload(IList<FileData> files, bool bSharedFiles, bool bAsynch)
        {
            IList<FileTransferItem> fileTransferItems = Optimize(files);
            if (bAsynch)
            {
                EventHandler<ThreadTaskEventArgs> doneEventHandler;
                doneEventHandler = new EventHandler<ThreadTaskEventArgs>(OnBulkUploadDone); 
                ThreadTask threadTask = this.threadPool.Queue(new ThreadCallback(this.DoBulkUpload), doneEventHandler, null, new object[] { fileTransferItems, bSharedFiles });
            }
            else
            {
                try
                {
                    DoBulkUpload(new object[] { fileTransferItems, bSharedFiles });
                    RaiseBulkDone(fileTransferItems, FileTransferType.UPLOAD);
                }
                catch (Exception)
                {

                }

            }
        }
        
        /// <summary>
        /// Downloads a list of remote files and stores them on
        /// the local file path.
        /// </summary>
        public void Download(IList<FileData> filesToDownload)
        {
            Download(filesToDownload, true);
        }

        /// <summary>
        /// Downloads a list of remote files and stores them on
        /// the local file path.
        /// </summary>
        public void Download(IList<FileData> filesToDownload, bool bAsynch)
        {
            IList<FileTransferItem> fileTransferItems = Optimize(filesToDownload);
            if (bAsynch)
            {
                EventHandler<ThreadTaskEventArgs> doneEventHandler = new EventHandler<ThreadTaskEventArgs>(OnBulkDownloadDone);
                ThreadTask threadTask = threadPool.Queue(new ThreadCallback(this.DoBulkDownload), doneEventHandler, null, new object[] { fileTransferItems });
            }
            else
            {
                DoBulkDownload(new object[]{fileTransferItems});
                RaiseBulkDone(fileTransferItems, FileTransferType.DOWNLOAD);
                
            }
        }

        /// <summary>
        /// Downloads a directory and all its files to a local directory structur recursively
        /// </summary>
        public void DownloadDirectory(string remoteDir, string localDir, bool bRecursive)
        {
            int attempts = this.numberOfAttempts;

            while (attempts > 0)
            {
                try
                {
                    this.fileHandler.DownloadDirectory(remoteDir,localDir,bRecursive);
                }
                catch (Exception re)
                {
                    logger.Error("Transfer Manager: RETRY downloading the directory again");
                    attempts--;
                    System.Threading.Thread.Sleep(1000);
                    if (attempts <= 0) throw new Exception(re.Message);
                    continue;
                }

                // everything compelted successfully
                return;
            }
        }

        public IList<string> List(string ownerId, FileDataType type)
        {
            IList<string> files = fileHandler.List(ownerId, type);

            return files;
        }
        
        /// <summary>
        /// This method stops any waiting operation in the file manager's
        /// thread pool.
        /// </summary>
        public void Stop()
        {
            threadPool.StopAll();
        }

        /// <summary>
        /// This method stops the waiting operations in the file manager's
        /// thread pool that match the given owner.
        /// </summary>
        public void Stop(string ownerId)
        {
            StopFilter filter = new StopFilter(ownerId);
            threadPool.Stop(new FilterTaskDelegate(filter.Stop));
        }

        private void RaiseBulkDone(IList<FileTransferItem> files, FileTransferType type)
        {
            if (this.Done != null)
            {
                try
                {
                    this.Done(this, new FileTransferManagerEventArgs(type, files));
                }
                catch (Exception e)
                {
                    // I should log this exception since an exception was caused by the
                    // users code running in the callback.
                    logger.Error("Transfer Manager: error of Completed event.", e);
                }
            }
        }

        /// <summary>
        /// This is the callback used by the thread pool to manage an upload
        /// operation. This method, basically, gets the list of file to be uploaded
        /// and send them one by one and tracks failures.
        /// </summary>
        private void DoBulkUpload(object obj)
        {
            object[] args  = (object[])obj;
            IList<FileTransferItem> files = (IList<FileTransferItem>)args[0];
            bool bSharedFiles = (bool)args[1];

            for (int i = 0; i < files.Count; i++)
            {
                FileTransferItem item = files[i];

                FileData file = item.FileData;

                //
                // The first step is to determine the root directory under which
                // to operate the upload of the file. This depends on wether we
                // are uploding a shared file or not. In the former case the
                // root directory is the Shared one. In the other cases the
                // file is Input or Output. So in such case a directory structure
                // will also apply.
                //

                string rootDirectory = null; 
                if (bSharedFiles)
                {
                    rootDirectory = "Shared";
                }
                else
                {
                    string subDir = ""; ;
                    if (file.Type == FileDataType.Input) {
                        subDir = "Input";
                    }
                    else
                    {
                        subDir = "Output";
                    }
                    rootDirectory = Path.Combine(file.OwnerId, subDir);
                }

                //
                // The second step is to determine the source path for the file. That is
                // the path where the file currently is.
                //
                string sourcePath = null;
                if (file.Type == FileDataType.Input || file.Type == FileDataType.Shared)
                {
                    sourcePath = file.Path;
                }
                else if (file.Type == FileDataType.Output)
                {
                    if (!String.IsNullOrEmpty(file.VirtualPath)) {
                        sourcePath = Path.Combine(this.baseDirectory, file.VirtualPath);
                    } else {
                        sourcePath = Path.Combine(this.baseDirectory, file.FileName);
                    }
                }
                //
                // The third step is to determine where to upload the file. The final path is given
                // by the concatenation of the root directory and the file name.
                //
                string finalPath = Path.Combine(rootDirectory, file.FileName);

                //
                // Now it is time to effectively upload the file. Errors are captured here and
                // such that to give the user the possibility of choosing what to do on such
                // event.
                //
                try
                {
                    DoUpload(sourcePath, finalPath);
                }
                catch (Exception e)
                {
                    item.SetError(e);

                    if (!file.HasAttributes(FileDataAttributes.Optional))
                    {
                        for (int j = i + 1; j < files.Count; j++)
                        {
                            Exception exc = new Exception("File not uploaded because of previous errors.");
                            files[j].SetError(exc);
                        }

                        break;
                    }
                }
            }
        }

        private void DoUpload(string sourcePath, string finalPath)
        {
            int attempts = this.numberOfAttempts;

            while (attempts > 0) {
                try {
                    fileHandler.Upload(sourcePath, finalPath);

                } catch (Exception e) {
                    logger.Error(String.Format("Upload failed [{0} => {1}]", sourcePath, finalPath), e);

                    attempts--;
                    if (attempts <= 0) {
                        throw e;
                    }

                    logger.Error("Transfer Manager: RETRY uploading the file again");
                    continue;
                }

                // everything completed successfully
                return;
            }
        }

        /// <summary>
        /// This callback method manages the download operation. It basically iterates over the
        /// list of filedata now with local file path means its the path where to store the file.
        /// </summary>
        private void DoBulkDownload(object obj)
        {
            object[] args = (object[])obj;
            IList<FileTransferItem> remoteFiles = (IList<FileTransferItem>)args[0];

            for (int i = 0; i < remoteFiles.Count; i++)
            {
                FileTransferItem item = remoteFiles[i];
                FileData remoteFile = item.FileData;

                string rootDirectory = Path.Combine(remoteFile.OwnerId, remoteFile.Type == FileDataType.Input ? "Input" : "Output");
                string remotePath = Path.Combine(rootDirectory, remoteFile.FileName);

                string localPath = null;
                if (remoteFile.Type == FileDataType.Input || remoteFile.Type == FileDataType.Shared)
                {
                    if (!String.IsNullOrEmpty(remoteFile.VirtualPath)) {
                        localPath = Path.Combine(this.baseDirectory, remoteFile.VirtualPath);
                    } else {
                        localPath = Path.Combine(this.baseDirectory, Path.GetFileName(remoteFile.FileName));
                    }
                }
                else if (remoteFile.Type == FileDataType.Output)
                {
                    if (Path.IsPathRooted(remoteFile.Path)) {
                        localPath = remoteFile.Path;
                    } else {
                        localPath = Path.Combine(this.baseDirectory, remoteFile.Path);
                    }
                }

                try
                {
                    logger.Info("File Transfer: localPath:{0}:finalPath{1}] ", localPath, remotePath);
                    DoDownload(remotePath, localPath);

                }
                catch (Exception e)
                {
                    logger.Info("File Error:{0} ", e.Message);

                    item.SetError(e);
                }
            }
        }

        private void DoDownload(string remotePath, string localPath)
        {

            int attempts = this.numberOfAttempts;

            while (attempts > 0)
            {

                try
                {
                    fileHandler.Download(remotePath, localPath);            
                }
                catch (Exception e)
                {
					logger.Error(string.Format("Transfer Manager: download failed [{0} => {1}]", remotePath, localPath), e);
                    attempts--;
                    System.Threading.Thread.Sleep(1000);
                    if (attempts <= 0) throw new Exception(e.Message);

                    logger.Error("Transfer Manager: RETRY downloading the file again");
                    continue;
                }

                // everything completed successfully
                return;
            }
        }

        /// <summary>
        /// This method orders the uploads and downloads so that required files
        /// are transferred first and optional files last.
        /// </summary>
        private IList<FileTransferItem> Optimize(IList<FileData> files)
        {
            List<FileTransferItem> required = new List<FileTransferItem>();
            List<FileTransferItem> optionals = new List<FileTransferItem>();

            for (int i = 0; i < files.Count; i++) {
                FileData file = files[i];
                FileTransferItem item = new FileTransferItem(file);
                if (file.HasAttributes(FileDataAttributes.Optional)) { 
                    optionals.Add(item);
                } else { 
                    required.Add(item);
                }
            }

            required.AddRange(optionals);
            return required;
        }

        /// <summary>
        /// This callback method is invoked by the file manager thread pool when a bulk upload
        /// operation is completed and allows to raise the corresponding event to the
        /// users completed event handler.
        /// </summary>
        private void OnBulkUploadDone(object sender, ThreadTaskEventArgs args)
        {
            IList<FileTransferItem> files = (IList<FileTransferItem>)args.Parameters[0];
            RaiseBulkDone(files, FileTransferType.UPLOAD);
        }

        /// <summary>
        /// This callback method is invoked by the file manager thread pool when a bulk download
        /// operation is completed and allows to raise the corresponding event to the
        /// users completed event handler.
        /// </summary>
        private void OnBulkDownloadDone(object sender, ThreadTaskEventArgs args)
        {
            IList<FileTransferItem> files = (IList<FileTransferItem>)args.Parameters[0];
            RaiseBulkDone(files, FileTransferType.DOWNLOAD);
        }

        /// <summary>
        /// This class represents a filter that is used by the stop operation by thread pool
        /// to filter thread to be actually stopped. The stop is performed by specifying an
        /// owner ID. All the running threads aiming to transfer files of the same owner
        /// will get stopped. 
        /// </summary>
        private class StopFilter
        {
            private string ownerId;

            /// <summary>
            /// Initializes a new instance of the StopFilter class.
            /// </summary>
            public StopFilter(string ownerId)
            {
                this.ownerId = ownerId;
            }

            /// <summary>
            /// Determines wether the given thread task matches the owner of this filter.
            /// </summary>
            public bool Stop(ThreadTask threadTask)
            {

                bool filterMatchs = false;
                if (threadTask.Parameters != null && threadTask.Parameters.Length > 0)
                {
                    FileData file = threadTask.Parameters[0] as FileData;
                    if (file != null && file.OwnerId.Equals(this.ownerId))
                    {
                        filterMatchs = true;
                    }
                }

                return filterMatchs;
            }
        }
    }
}
