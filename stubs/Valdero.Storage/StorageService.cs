// STAND-IN: the storage service of the platform, which the first commit's schedulers and
// execution services call (003 Entity/FileMessages.cs) but does not hold. It keeps each
// application's files in a folder of its own (Shared, <unit>/Input, <unit>/Output), hands out an
// application's ticket with the file transfer factory that clients and workers use to reach it
// (StorageFileHandler.cs), tells the scheduler that asked for the ticket of each file uploaded,
// and removes an application's files at its clean-up. It holds no storage buckets.
using System;
using System.Collections.Generic;
using System.IO;
using Valdero.Data;
using Valdero.Data.Entity;
using Valdero.Entity;
using Valdero.Runtime;

namespace Valdero.Storage
{
    /// <summary>
    /// The storage service: the files of the applications that use file transfer.
    /// </summary>
    public class StorageService : ServiceBase
    {
        private readonly Dictionary<string, Message> ticketRequests = new Dictionary<string, Message>();
        private IList<ModuleDependency> factoryDependencies;
        private string storageDirectory = "Storage";

        public StorageService()
        {
            Name = Constants.StorageService;
        }

        /// <summary>
        /// Gets or sets the folder that holds a folder per application.
        /// </summary>
        public string StorageDirectory
        {
            get { return storageDirectory; }
            set { storageDirectory = value; }
        }

        public override Message HandleMessage(Message input)
        {
            if (input is ApplicationTicketCreationMessage || input is RestoreApplicationTicketMessage)
            {
                return HandleTicketRequest((ApplicationTicketRequestMessage)input);
            }
            if (input is StorageFileMessage)
            {
                return HandleFile((StorageFileMessage)input);
            }
            if (input is ApplicationCleanUpMessage)
            {
                string applicationId = ((ApplicationCleanUpMessage)input).ApplicationId;
                lock (ticketRequests)
                {
                    ticketRequests.Remove(applicationId);
                }
                string folder = GetApplicationFolder(applicationId);
                if (System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.Delete(folder, true);
                }
                logger.Info("StorageService: removed the files of application {0}.", applicationId);
                return new EmptyMessage();
            }
            if (input is RemoteFilesMessage)
            {
                return new ErrorMessage(Name, input.SourceService, "The storage service holds no storage buckets: remote files cannot be imported or exported.");
            }
            return new ErrorMessage(Name, input.SourceService, "The storage service does not handle " + input.GetType().Name + ".");
        }

        /// <summary>
        /// Answers the ticket of an application. A creation makes the application's folder and
        /// keeps the scheduler that asked, to tell it of the files uploaded; a restore needs the
        /// folder made before.
        /// </summary>
        private Message HandleTicketRequest(ApplicationTicketRequestMessage request)
        {
            string folder = GetApplicationFolder(request.ApplicationId);
            if (request is ApplicationTicketCreationMessage)
            {
                System.IO.Directory.CreateDirectory(folder);
                lock (ticketRequests)
                {
                    ticketRequests[request.ApplicationId] = request;
                }
            }
            else if (!System.IO.Directory.Exists(folder))
            {
                return new ErrorMessage(Name, request.SourceService, "No storage was created for application " + request.ApplicationId + ".");
            }
            StorageServiceTicket ticket = new StorageServiceTicket(request.ApplicationId, new Uri(Container.NodeInfo.Uri));
            return new ApplicationTicketMessage(Name, request.SourceService, typeof(StorageFileTransferFactory).FullName,
                IOUtil.Serialize(ticket), factoryDependencies);
        }

        /// <summary>
        /// Stores, gives or lists the files of an application's folder.
        /// </summary>
        private Message HandleFile(StorageFileMessage request)
        {
            string folder = GetApplicationFolder(request.ApplicationId);
            string path = Path.GetFullPath(Path.Combine(folder, request.Path));
            if (!path.StartsWith(Path.GetFullPath(folder) + Path.DirectorySeparatorChar))
            {
                return new ErrorMessage(Name, request.SourceService, "The path " + request.Path + " is outside the application's storage.");
            }
            switch (request.Operation)
            {
                case StorageOperation.Upload:
                    System.IO.Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, request.Content);
                    NotifyScheduler(request.ApplicationId, request.Path);
                    return new EmptyMessage();
                case StorageOperation.Download:
                    return new StorageFileMessage(Name, StorageOperation.Download, request.ApplicationId, request.Path,
                        File.ReadAllBytes(path));
                default:
                    StorageFileMessage reply = new StorageFileMessage(Name, StorageOperation.List, request.ApplicationId, request.Path, null);
                    reply.Files = new List<string>();
                    if (System.IO.Directory.Exists(path))
                    {
                        foreach (string file in System.IO.Directory.GetFiles(path, "*",
                            request.Recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                        {
                            reply.Files.Add(file.Substring(path.Length + 1));
                        }
                    }
                    return reply;
            }
        }

        /// <summary>
        /// Tells the scheduler that asked for the application's ticket that a file has reached
        /// the storage: a shared file (Shared/name) of the application, or an input or output file
        /// (unit/Input/name, unit/Output/name) of a work unit.
        /// </summary>
        private void NotifyScheduler(string applicationId, string relativePath)
        {
            string[] parts = relativePath.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            FileDataType type;
            string ownerId = parts[0];
            if (parts.Length == 2 && parts[0] == FileTransferConstant.SharedFileDirectory)
            {
                type = FileDataType.Shared;
                ownerId = applicationId;
            }
            else if (parts.Length == 3 && parts[1] == FileTransferConstant.InputFileDirectory)
            {
                type = FileDataType.Input;
            }
            else if (parts.Length == 3 && parts[1] == FileTransferConstant.OutputFileDirectory)
            {
                type = FileDataType.Output;
            }
            else
            {
                return;
            }
            Message ticketRequest;
            lock (ticketRequests)
            {
                ticketRequests.TryGetValue(applicationId, out ticketRequest);
            }
            if (ticketRequest != null)
            {
                FileTransferMessage message = new FileTransferMessage(Name, ticketRequest.SourceService, type, ownerId,
                    parts[parts.Length - 1], Container.NodeInfo.Uri);
                message.InternalMessage = true;
                Message reply = MessageDispatcher.SendMessage(Container.NodeInfo.Uri, ticketRequest.SourceNode, message);
                if (reply is ErrorMessage)
                {
                    logger.Warn(String.Format("StorageService: the scheduler did not take the file {0} of application {1}: {2}",
                        relativePath, applicationId, ((ErrorMessage)reply).Cause.Message));
                }
            }
        }

        private string GetApplicationFolder(string applicationId)
        {
            return Path.Combine(storageDirectory, applicationId);
        }

        /// <summary>
        /// Makes the storage folder and the dependencies of the file transfer factory: this
        /// assembly and what it needs besides the assemblies every client and node holds.
        /// </summary>
        protected override bool DoStart()
        {
            System.IO.Directory.CreateDirectory(storageDirectory);
            factoryDependencies = ReflectionUtil.WrapDependencies(typeof(StorageFileTransferFactory), new string[]
            {
                typeof(Logger).Assembly.FullName, typeof(FileData).Assembly.FullName, typeof(WorkUnit).Assembly.FullName
            });
            return true;
        }

        protected override bool DoStop()
        {
            return true;
        }

        protected override bool DoPause()
        {
            return true;
        }

        protected override bool DoContinue()
        {
            return true;
        }
    }
}
