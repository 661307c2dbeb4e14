/*
 * Runs map-reduce tasks on this node as a container service. Start sets up storage, then a sandbox
 * directory, then an executor manager, and a failed step stops the later ones. Storage is either a
 * built-in SimFTP server, which reports files already on disk to the scheduler, or a client
 * configuration for external meta and chunk servers. Incoming messages become commands queued on
 * the manager or go to the storage server. The manager's progress and finish events are sent back
 * to a scheduler, and stopping tears down the manager, the storage server and the sandbox tree.
 */
namespace Valdero.MapReduce.Execution {
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Collections;
    using System.Collections.Generic;

    using Valdero;
    using Valdero.Entity;
    using Valdero.Security;
    using Valdero.MapReduce.SimFTP;
    using Valdero.MapReduce.Protocol;
    using Valdero.Runtime;

    public class MapReduceExecutorService : ServiceBase {
        /// <summary>
        /// Selects the SetupStorage branch: true hosts a Server built from directory, username,
        /// password and bClearHome; false builds a client config from metaHost, metaPort and
        /// chunkServerPort.
        /// </summary>
        private bool isBuiltInStore = true;
        private int chunkServerPort;
        private string metaHost;
        private int metaPort;
        private string username;
        private string password;
        private string directory;
        /// <summary>
        /// SetupSandbox turns a null or empty value back into this default and makes a relative
        /// path absolute, so after start this holds the full path that DoStop deletes.
        /// </summary>
        private string sandboxRoot = "MapReduceExecutor";
        private bool bClearHome = true;
        /// <summary>
        /// Both SetupStorage branches assign this, and SetupManager passes it to the
        /// ExecutorManager, so storage setup must run first.
        /// </summary>
        private StorageClientCfg storageCfg;
        /// <summary>
        /// Non-null only while the built-in store is running; HandleMessage uses it to answer
        /// SimFTP messages.
        /// </summary>
        private Server storageServer;

        /// <summary>
        /// Read only when SetupManager builds the ExecutorManager, so changing it after start does
        /// not affect the running manager.
        /// </summary>
        private int maxExecutors = 1;
        private ExecutorManager manager;
        private string defaultSchedulerUri = null;

        public int ChunkServerPort {
            get {
                return chunkServerPort;
            }
            set {
                chunkServerPort = value;
            }
        }

        public string MetaHost {
            get {
                return metaHost;
            }
            set {
                metaHost = value;
            }
        }

        public int MetaPort {
            get {
                return metaPort;
            }
            set {
                metaPort = value;
            }
        }

        public bool IsBuiltInStore {
            get {
                return isBuiltInStore;
            }
            set {
                isBuiltInStore = value;
            }
        }

        public string Username {
            get {
                return username;
            }
            set {
                username = value;
            }
        }

        public string Password {
            get {
                return password;
            }
            set {
                password = value;
            }
        }

        public string Directory
        {
            get
            {
                return directory;
            }
            set
            {
                directory = value;
            }
        }
        public string SandboxRoot
        {
            get
            {
                return sandboxRoot;
            }
            set
            {
                sandboxRoot = value;
            }
        }

        public bool ClearStorageHome {
            get {
                return bClearHome;
            }
            set {
                bClearHome = value;
            }
        }

        public int MaxExecutors {
            get {
                return maxExecutors;
            }
            set {
                maxExecutors = value;
            }
        }

        /// <summary>
        /// Lazily copied from the container's index server URI on first read; if that is null the
        /// field stays null and the lookup is repeated on the next read.
        /// </summary>
        public string DefaultSchedulerUri {
            get {
                if (defaultSchedulerUri == null) {
                    defaultSchedulerUri = Container.NodeInfo.IndexServerUri;
                }
                return defaultSchedulerUri;
            }
        }

        public MapReduceExecutorService()
            : base() {
        }

        /// <summary>
        /// The base class handles the message first, and the type checks below run only when it
        /// returns null. Submission, stop and job-finish messages are queued on the manager as
        /// commands and answered at once with an EmptyMessage, SimFTP messages get the storage
        /// server's synchronous reply, and unrecognised types also get an EmptyMessage.
        /// </summary>
        public override Message HandleMessage(Message input) {
            Message result = base.HandleMessage(input);

            if(result == null) {
                if(input is TaskSubmissionMessage) {
                    TaskSubmissionMessage msg = (TaskSubmissionMessage)input;
                    // The sender's node travels with the task info and context into the command
                    // queued for the manager.
                    ExecTaskCommand cmd = new ExecTaskCommand(msg.TaskInfo, input.SourceNode);
                    cmd.Context = msg.Context;
                    manager.AddCommand(cmd);

                    logger.Info("MapReduceExecutor: Received task submission [JobID:{0}, ExecID:{1}].", msg.JobID, msg.TaskInfo.ExecutionID);
                }
                else if(input is SyncStartMessage) {
                    // SyncStart is only logged; no command is queued for it.
                    SyncStartMessage reply = (SyncStartMessage)input;

                    logger.Info("MapReduceExecutor: Received SyncStart message [TaskID:{0}].", reply.TaskID);
                }
                else if(input is TaskStopMessage) {
                    TaskStopMessage msg = (TaskStopMessage)input;
                    logger.Info("MapReduceExecutor: Received Job termionation message [JobID:{0}, ExecID:{1}].", msg.JobID, msg.ExecutionID);
                    // simply terminate the whole Job []
                    StopTaskCommand cmd = new StopTaskCommand(msg.ExecutionID);
                    manager.AddCommand(cmd);

                }
                else if (input is JobFinishMessage)
                {
                    JobFinishMessage msg = (JobFinishMessage)input;
                    logger.Info("MapReduceExecutor: Received Job termionation message [TaskID: {0}].", msg.JobID);
                    // simply terminate the whole Job []
                    RemoveJobCommand cmd = new RemoveJobCommand(msg.JobID);
                    manager.AddCommand(cmd);

                }
                else if(input is Valdero.MapReduce.SimFTP.SimFTPMessage) {
                    SimFTPMessage msg = (SimFTPMessage)input;

                    if (storageServer != null) {
                        result = storageServer.ProcessCommand(msg);
                        // A null from ProcessCommand means the server did not recognise the
                        // command, and it becomes an error reply to the sending service.
                        if (result == null) {
                            result = new ErrorMessage(Name, msg.SourceService, "Unknown SimFTP command.");
                        }
                    }
                    else {
                        result = new ErrorMessage(Name, msg.SourceService, "SimFTP server is not configured.");
                    }
                }

                // Guarantees a non-null reply whenever the base class returned null.
                if (result == null) {
                    result = new EmptyMessage();
                }
            }
                
            return result;
        }

        /// <summary>
        /// Steps run in order: storage, then sandbox, then manager. When the sandbox fails, a
        /// built-in storage server that was already started is stopped and cleared, and the manager
        /// is created only when both earlier steps succeed.
        /// </summary>
        protected override bool DoStart() {
            bool flag = SetupStorage();
            if (flag) {
                flag = SetupSandbox();
                if (flag) {
                    SetupManager();
                }
                else {
                    if (storageServer != null) {
                        storageServer.Stop();
                        storageServer = null;
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Stops the manager, then the storage server, then removes the sandbox tree. A failed
        /// delete is only logged, and stop still reports success.
        /// </summary>
        protected override bool DoStop() {
            manager.Stop();
            if (storageServer != null) {
                storageServer.Stop();
                storageServer = null;
            }

            try {
                // The recursive delete removes everything under the resolved sandbox root.
                System.IO.Directory.Delete(sandboxRoot, true);
            }
            catch (Exception ex) {
                logger.Error(String.Format("MapReduceExecutor: Error while deleting the sandbox root: {2} [Msg:{0}, Type:{1}].", 
                    ex.Message, ex.GetType().FullName, sandboxRoot), ex);
            }

            return true;
        }

        /// <summary>
        /// Pausing is not supported and always reports failure.
        /// </summary>
        protected override bool DoPause() {
            return false;
        }

        /// <summary>
        /// Continuing is not supported and always reports failure.
        /// </summary>
        protected override bool DoContinue() {
            return false;
        }

        /// <summary>
        /// In the built-in case, files the server finds on disk are reported to the default
        /// scheduler. A missing acknowledgement only logs a warning, while any exception while
        /// creating, starting or reporting makes setup fail. The external case just records
        /// connection settings and leaves storageServer null, so SimFTP messages then get an error
        /// reply.
        /// </summary>
        private bool SetupStorage() {
            if(this.isBuiltInStore) {
                storageCfg = new StorageClientCfg(Container.NodeInfo.Uri, "MapReduceExecutor",
                    "MapReduceExecutor");
                try {
                    storageServer = new Server(Dns.GetHostName(), 
                        directory, 
                        username, 
                        password,
                        bClearHome);
                    storageServer.Start();
                    //if we have existing files then we should sent those list to the scheduler
                    if (storageServer != null && storageServer.HasExistingFiles) {
                        IDictionary<string, long> files = storageServer.ExistingFiles;
                        FilesNotifyMessage message = new FilesNotifyMessage(files, Container.NodeInfo.Uri);
                        message.InternalMessage = true;
                        Message reply_msg = MessageDispatcher.SendMessage(Container.NodeInfo.Uri,DefaultSchedulerUri,message);
                        FilesReplyMessage reply = reply_msg as FilesReplyMessage;
                        // The reply counts only if it is a FilesReplyMessage with Acknowledged
                        // set; a null reply or any other message type, including an error, counts
                        // as not acknowledged.
                        bool flag = (reply != null && reply.Acknowledged);
                        if (!flag) {
                            logger.Warn("MapReduceExecutor: Unable to contact the scheduler storage server for communicating the list of existing files.");
                        }//if
                    }//if
                }//try
                catch(Exception ex) {
                    logger.Error(String.Format("MapReduceExecutor: Cannot start BuiltInStore [Mas:{0}, Type:{1}]",ex.Message,ex.GetType()),ex);
                    return false;
                }//catch
            }
            else {
                storageCfg = new StorageClientCfg(metaHost, metaPort, chunkServerPort);
            }

            return true;
        }

        /// <summary>
        /// Both event handlers are attached before Start, so events raised once the manager runs
        /// reach this service.
        /// </summary>
        private void SetupManager() {
            manager = new ExecutorManager(maxExecutors, storageCfg);
            manager.TaskFinished += new EventHandler<ManagerTaskFinishEventArgs>(OnTaskFinished);
            manager.TaskProgress += new EventHandler<ManagerTaskProgressEventArgs>(OnTaskProgress);
            manager.Start();
        }

        private bool SetupSandbox() {
            try {
                // Example: "work" with the process running in /srv becomes /srv/work, because
                // GetFullPath resolves against the current directory.
                if (String.IsNullOrEmpty(sandboxRoot)) {
                    sandboxRoot = "MapReduceExecutor";
                }

                if (!Path.IsPathRooted(sandboxRoot)) {
                    sandboxRoot = Path.GetFullPath(sandboxRoot);
                }

                if (!System.IO.Directory.Exists(sandboxRoot)) {
                    System.IO.Directory.CreateDirectory(sandboxRoot);
                    logger.Info("MapReduceExecutor: Created sandbox root: {0}.", sandboxRoot);
                }
                else {
                    logger.Info("MapReduceExecutor: Found sandbox root: {0}.", sandboxRoot);
                }

                // Points the shared sandbox factory at the resolved absolute root, so sandboxes
                // created after this are placed under it.
                SandboxFactory.Instance.Root = sandboxRoot;

                return true;
            }
            catch (Exception ex) {
                logger.Error(String.Format("MapReduceExecutor: Cannot create sandbox root: {2} [Msg:{0}, Type:{1}].",
                    ex.Message, ex.GetType().FullName, sandboxRoot), ex);
                return false;
            }
        }

        /// <summary>
        /// Sends the manager status, plus the active task report when it is non-empty, and expects
        /// an EmptyMessage back. A null or other reply is only logged, and an ErrorMessage also has
        /// its cause logged; nothing is retried.
        /// </summary>
        private void OnTaskProgress(object sender, ManagerTaskProgressEventArgs args) {
            // The scheduler named in the event takes precedence and the default is the fallback;
            // when both are null no report is sent.
            string uri = args.SchedulerUri == null ? DefaultSchedulerUri : args.SchedulerUri;
            if (uri != null) {
                ExecManagerReportMessage msg = new ExecManagerReportMessage(args.ManagerStatus);

                if (args.Report != null && args.Report.Length > 0) {
                    msg.ActiveTasks = args.Report;
                }
                msg.InternalMessage = true;

                Message replyMsg = MessageDispatcher.SendMessage(Container.NodeInfo.Uri,uri, msg);
                if (replyMsg == null) {
                    logger.Warn(String.Format("MapReduceExecutor: Received <NULL> reply from {0}.", uri));
                }
                else if (!(replyMsg is EmptyMessage)) {
                    logger.Error(String.Format("MapReduceExecutor: Unexpected message received from {0} [Type:{1}] [Info:{2}]",
                        uri, replyMsg.GetType().FullName, replyMsg.ToString()));
                    if(replyMsg.GetType() == typeof (ErrorMessage)) {
                        logger.Error("MapReduceExecutor:Message:" + ((ErrorMessage) replyMsg).Cause.Message + ":stacktrace:" +
                                     ((ErrorMessage) replyMsg).Cause.Message);
                    }

                }//else
            }
        }

        /// <summary>
        /// Like the progress report, but puts the finished task into CompletedTasks; with a null
        /// task it sends the status alone.
        /// </summary>
        private void OnTaskFinished(object sender, ManagerTaskFinishEventArgs args) {
            string uri = args.SchedulerUri == null ? DefaultSchedulerUri : args.SchedulerUri;
            if (uri != null) {
                ExecManagerReportMessage msg = new ExecManagerReportMessage(args.ManagerStatus);

                if (args.Task != null)
                {
                  // Stamps the finished task with this node's URI as its executor before it is
                  // sent.
                  args.Task.Executor = Container.NodeInfo.Uri;

                  TaskFinish[] finishes = new TaskFinish[] { args.Task };
                  msg.CompletedTasks = finishes;
                  logger.Info("MapReduceExecutor: Sending task finish msg to {0} for job {1} and task {2}", uri, args.Task.JobID, args.Task.ExecutionID);
                }
                msg.InternalMessage = true;

                Message replyMsg = MessageDispatcher.SendMessage(Container.NodeInfo.Uri,uri, msg);
                if (replyMsg == null) {
                    logger.Warn(String.Format("MapReduceExecutor: Received <NULL> reply from {0}.", uri));
                }
                else if (!(replyMsg is EmptyMessage)) {
                    logger.Error(String.Format("MapReduceExecutor: Unexpected message received from {0} [Type:{1}]",
                        uri, replyMsg.GetType().FullName));
                }//else if
            }
        }

    }

}
