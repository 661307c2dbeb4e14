/*
 * Runs work units in a working directory. It stages shared, input and dependency files there,
 * hands the work to a subclass through ExecuteWorkUnit, and uploads output and std.* files
 * afterwards. CreateManager has to run before the download methods, which use the transfer manager
 * without checking it, while the upload methods do nothing until it exists. WorkingDirectory
 * should be set before CreateManager, since its value is passed to the manager at that point.
 * Every finished transfer reports back through OnFileTransferDone, which logs one line per file
 * with the current logger.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.IO;
using Valdero.Data;
using System.Diagnostics;
using Valdero.Data.Entity;
namespace Valdero.Execution
{
    /// <summary>
    /// Derives from MarshalByRefObject so it can be called across application domains through a
    /// proxy.
    /// </summary>
    public abstract class Executor : MarshalByRefObject
    {
        private Logger logger = new Logger();
        private AssemblyLoader loader = new AssemblyLoader();
        private FileTransferManager manager;
        private string tempDir = string.Empty;

        private string sharedDir;

        public string WorkingDirectory
        {
            get { return tempDir; }
            set { tempDir = value; }
        }

        public Executor()
        {
            // Assembly loads that the runtime cannot satisfy in this application domain are passed
            // to the loader by name.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);
        }

        private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly assembly = loader.LoadAssembly(args.Name);

            return assembly;
        }

        public override object InitializeLifetimeService()
        {
            // Returning null gives the remoting lease an unlimited lifetime, so the proxy does not
            // expire while the executor is idle.
            return null;
        }

        public void CreateManager(HostData storageHost)
        {
            manager = new FileTransferManager(tempDir, storageHost, tempDir);
            manager.Done += new EventHandler<FileTransferManagerEventArgs>(OnFileTransferDone);
        }

        /// <summary>
        /// Files with an Error are logged with its message and the rest as SUCCESS, both at Info
        /// level.
        /// </summary>
        private void OnFileTransferDone(object sender, FileTransferManagerEventArgs args)
        {
            foreach (FileTransferItem fileItem in args.Files)
            {
                if (fileItem.Error != null)
                {
                    logger.Info("ExecutionService: [{0} - {1} - Error: {2}]",
                        args.Type, fileItem.FileData.FileName, fileItem.Error.Message);
                }
                else
                {
                    logger.Info("ExecutionService: [{0} - {1} - SUCCESS]",
                       args.Type, fileItem.FileData.FileName);
                }
            }
        }

        public void DownloadSharedFiles(string sharedDir)
        {
            try
            {
                // The shared files are downloaded only when the directory does not exist yet; an
                // existing directory is reused as it stands.
                if (!Directory.Exists(sharedDir))
                {
                    Directory.CreateDirectory(sharedDir);
                    manager.DownloadDirectory("Shared", sharedDir, true);
                }
                // Only files at the top level of the directory are copied, and each one overwrites
                // any file of the same name in the working directory.
                string[] files = Directory.GetFiles(sharedDir);
                foreach (string file in files)
                {
                    File.Copy(Path.Combine(sharedDir, Path.GetFileName(file)),
                        Path.Combine(WorkingDirectory, Path.GetFileName(file)), true);
                }
            }
            catch (Exception ex)
            {
                // Deleting the directory on failure makes the next call download the shared files
                // again instead of reusing a partial copy.
                if (Directory.Exists(sharedDir))
                {
                    Directory.Delete(sharedDir, true);
                }
                // Only the message is carried into the new exception.
                throw new ValderoException(ex.Message);
            }
        }

        public void DownloadInputFiles(IList<FileData> inputFiles)
        {
            manager.Download(inputFiles, false);
            
            // When a shared directory is known, its contents are copied into the working directory
            // after the inputs are downloaded.
            if ((sharedDir != null) && Directory.Exists(sharedDir))
            {
                IOUtil.CopyTo(sharedDir, tempDir, true);
            }
        }

        public void UploadOutputFiles(IList<FileData> outputFiles, bool bRaiseException)
        {
            IList<FileData> fileList = new List<FileData>();
            IList<FileData> notExistedList = new List<FileData>();

            if (manager != null)
            {
                foreach (FileData fileData in outputFiles)
                {
                    // A file normally resolves to FileName under the working directory. A relative
                    // VirtualPath is taken under the working directory, and a rooted one is used
                    // as it is. For example, VirtualPath out/r.txt gives <tempDir>/out/r.txt.
                    string filePath = Path.Combine(tempDir, fileData.FileName);

                    if (!String.IsNullOrEmpty(fileData.VirtualPath))
                    {
                        if (!Path.IsPathRooted(fileData.VirtualPath))
                        {
                            filePath = Path.Combine(tempDir, fileData.VirtualPath);
                        }
                        else
                        {
                            filePath = fileData.VirtualPath;
                        }
                    }
                    // Entries flagged as directories are uploaded even when no file exists at the
                    // path; other missing files are set aside.
                    if (!File.Exists(filePath) && !fileData.HasAttributes(FileDataAttributes.Directory))
                    {
                        notExistedList.Add(fileData);
                    }
                    else
                    {
                        fileList.Add(fileData);
                    }
                }

                // Files that exist are uploaded before any exception is raised, so a missing file
                // does not stop the others.
                manager.Upload(fileList, false, false);

                // When bRaiseException is false, missing files are skipped without notice. Each
                // message line reads "- [VirtualPath or Path => Path]".
                if (notExistedList.Count > 0 & bRaiseException)
                {
                    StringBuilder sb = new StringBuilder("Cannot upload the following files:" + Environment.NewLine);
                    foreach (FileData file in notExistedList)
                    {
                        sb.AppendFormat("- [{0} => {1}]{2}",
                            String.IsNullOrEmpty(file.VirtualPath)? file.Path : file.VirtualPath,
                            file.Path,
                            Environment.NewLine);
                    }
                    throw new ValderoException(sb.ToString());
                }
            }
        }

        public void UploadStandardFiles(string ownerId)
        {
            if (manager != null)
            {
                List<FileData> fileList = new List<FileData>();

                // The three standard file names are always offered, and only those found on disk
                // are uploaded.
                fileList.Add(new FileData(ownerId, "std.err", FileDataType.FileOutput));
                fileList.Add(new FileData(ownerId, "std.out", FileDataType.FileOutput));
                fileList.Add(new FileData(ownerId, "std.trace", FileDataType.FileOutput));

                List<FileData> existList = new List<FileData>();

                if (Environment.OSVersion.Platform != PlatformID.Unix)
                {
                    logger.Debug("ExecutionService: Uploading standard output files to the storage server");
                }

                foreach (FileData fileData in fileList)
                {
                    // A relative Path is resolved against the working directory before the
                    // existence check.
                    if (!Path.IsPathRooted(fileData.Path))
                    {
                        fileData.Path = Path.Combine(tempDir, fileData.Path);
                    }
                    if (File.Exists(fileData.Path))
                    {
                        existList.Add(fileData);
                    }
                }

                if (existList.Count > 0)
                {
                    // An upload failure is logged with every attempted path and is not rethrown,
                    // so the caller carries on.
                    try
                    {
                        manager.Upload(existList, false, false);
                    }
                    catch (Exception ex)
                    {
                        StringBuilder sbFailedFiles = new StringBuilder(existList[0].Path);
                        for (int i = 1; i < existList.Count; ++i)
                            sbFailedFiles.AppendFormat(", {0}", existList[i].Path);

                        logger.Error(String.Format("Could not upload std.* files ({0}).",
                            sbFailedFiles.ToString()),
                            ex);
                    }
                }
                else
                {
                    logger.Error("There is no std.* file to upload.", null);
                }
            }
        }

        /// <summary>
        /// Each dependency's assembly content is written into the working directory under its
        /// FileName. A null list writes nothing.
        /// </summary>
        public void LoadDependencies(IList<ModuleDependency> dependencies)
        {
            if (dependencies != null)
            {

                foreach (ModuleDependency md in dependencies)
                {
                    IOUtil.WriteToDisk(GetPathInWorkingDirectory(md.FileName), md.GetAssemblyContent());
                }
            }
        }

        private string GetPathInWorkingDirectory(string fileName)
        {
            // An empty working directory stands for the current directory. The trailing separator
            // in prefix keeps a sibling such as /w2 from passing as inside /w.
            string baseDir = Path.GetFullPath(String.IsNullOrEmpty(tempDir) ? "." : tempDir);
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
            string prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? baseDir : baseDir + Path.DirectorySeparatorChar;
            // Example: base /tmp/w and file name ../x.dll resolve to /tmp/x.dll, which lacks the
            // /tmp/w/ prefix and is rejected. The comparison ignores case.
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new ValderoException("Dependency file name is outside the working directory: " + fileName);
            }
            // The returned path is built from tempDir as it stands, not from the full path checked
            // above.
            return Path.Combine(tempDir, fileName);
        }

        public byte[] Execute(Object executableObject)
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                logger.Info("Start executing task...");
            }
            // The subclass does the actual work and returns the result as bytes.
            byte[] ret = ExecuteWorkUnit(executableObject);
            logger.Info("GetObject:" + ret);
            return ret;
        }


        /// <summary>
        /// Each executor kind implements this; it receives the object passed to Execute and returns
        /// the bytes that Execute hands back.
        /// </summary>
        protected abstract byte[] ExecuteWorkUnit(Object executableObject);

        /// <summary>
        /// Replaces the logger for all later messages, including those from OnFileTransferDone.
        /// </summary>
        public void SetLogger(Logger logger)
        {
            this.logger = logger;
        }
    }
}
