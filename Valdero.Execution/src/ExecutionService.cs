/*
 * Runs submitted work units, each on its own thread inside its own AppDomain sandbox under
 * BaseDirectory, and reports the outcome back to the node that submitted it. HandleMessage routes
 * submit, abort and cleanup messages. StartWorkUnits asks GetExecutionSlot for a slot; that call
 * goes through the AllocationService when DoStart found one. It then starts a thread on
 * DoExecuteWorkUnit, which calls Execute to build the sandbox, move files through a storage ticket
 * from GetHostData, run the executor, upload outputs, unload the domain and send a
 * WorkUnitStatusMessage. The runningThreads dictionary, guarded by the static syncLock, links unit
 * ids to threads so AbortWorkUnit and DoStop can abort them. DoStart must run before messages are
 * handled.
 */
using System;
using System.IO;
using System.Reflection; // Assembly
using System.Threading;
using System.Collections.Generic;
using System.Security;
using System.Security.Policy; // PolicyLevel
using System.Security.Permissions;

using Valdero.Data;
using Valdero.Data.Entity;
using Valdero.Entity;
using Valdero.Execution;
using Valdero.MessageStore;
using Valdero.Monitoring;
using Valdero.Reporting;
using Valdero.Reservation;
using Valdero.Runtime;
using Valdero.Runtime.Common;
using Valdero.Security;

namespace Valdero.Execution {

    /// <summary>
    /// ExecutionService receives WorkUnits and carries out the command given.
    /// </summary>
    public class ExecutionService : ServiceBase, IMonitorable {
        static readonly Logger logger = new Logger();
        /// <summary>
        /// Static, so one lock is shared by every instance in the process. It guards
        /// runningThreads, serialises shared-file downloads in Execute, and serialises slot
        /// requests in StartWorkUnits.
        /// </summary>
        static object syncLock = new Object();

        private bool bMonitor = false;
        /// <summary>
        /// Maps each WorkUnitId to the thread running it. Entries are added in StartWorkUnits and
        /// removed by the thread itself in DoExecuteWorkUnit or by StopWorkUnit, always under
        /// syncLock. DoStart replaces the dictionary with a fresh one.
        /// </summary>
        private IDictionary<string, Thread> runningThreads = new Dictionary<string, Thread>();
        private IExecutionHandler executionHandler;
        private string baseDirectory = null;
        private bool bKeepFiles = false;
        /// <summary>
        /// Length of the slot handed out by GetExecutionSlot when no AllocationService is present;
        /// exposed through Timeout.
        /// </summary>
        private TimeSpan expireTime = new TimeSpan(0, 30, 0); // default 30 minutes
        /// <summary>
        /// Set once in DoStart, according to whether the container has a service named
        /// AllocationService. Mark and GetExecutionSlot only talk to that service when this is
        /// true.
        /// </summary>
        private bool bAllocationService;

        /// <summary>
        /// Property to inform if the service is to be monitored or not.
        /// Set this to true prior to starting the service to activate 
        /// monitoring.
        /// </summary>
        public bool IsMonitorable {
            get {
                return this.bMonitor;
            }
            set {
                this.bMonitor = value;
            }
        }

        /// <summary>
        /// Property to set the implementation of the <see cref="IExecutionHandler"/>
        /// interface.
        /// </summary>
        public IExecutionHandler ExecutionHandler {
            get {
                return this.executionHandler;
            }
            set {
                this.executionHandler = value;
            }
        }

        /// <summary>
        /// Get or set the base directory path where this service creates the sandboxes
        /// for running the WorkUnits.
        /// </summary>
        public string BaseDirectory {
            get {
                return this.baseDirectory;
            }
            set {
                // A null or empty value is ignored, leaving the previous directory in place.
                if ((value != null) && (value.Length > 0)) {
                    String temp = value;
                    // Only a relative path is created here, relative to the process's current
                    // directory, and then made absolute so later Path.Combine calls and
                    // IsUnderBaseDirectory work on a full path. A rooted path is stored as given
                    // and created later by DoStart.
                    if (!Path.IsPathRooted(temp)) {
                        if (!Directory.Exists(temp)) {
                            Directory.CreateDirectory(temp);
                        }
                    }
                    if (!Path.IsPathRooted(temp)) {
                        temp = Path.GetFullPath(temp);
                    }

                    this.baseDirectory = temp;
                }
            }
        }

        /// <summary>
        /// Specify if the files unloaded on the sandbox must me kept or not
        /// when the WorkUnit is completed. If false (default) the files are
        /// deleted. 
        /// </summary>
        public bool KeepFiles {
            get {
                return this.bKeepFiles;
            }
            set {
                this.bKeepFiles = value;
            }
        }

        /// <summary>
        /// Specify the time that the thread running the execution task must
        /// be kept before aborting it.
        /// </summary>
        public TimeSpan Timeout {
            get {
                return this.expireTime;
            }
            set {
                this.expireTime = value;
            }
        }

        /// <summary>
        /// Process incoming Message objects
        /// </summary>
        /// <param name="input">Message to be handled</param>
        /// <returns>Data to be returned to sender</returns>
        public override Message HandleMessage(Message input) {
            Message result = null;
            // Dispatch is by runtime message type; each branch returns the reply sent back to the
            // caller.
            if (input is WorkUnitSubmitMessage) {

                result = this.StartWorkUnits(input as WorkUnitSubmitMessage);

            } else if (input is WorkUnitAbortMessage) {

                result = this.AbortWorkUnit(input as WorkUnitAbortMessage);

            } else if (input is ApplicationCleanUpMessage) {

                result = this.CleanApplication(input as ApplicationCleanUpMessage);

            } else {
                // No other messages accepted
                result = ErrorMessage.CreateErrorMessage("Argument invalid for {0}", this.GetType().Name);
            }

            return result;
        }

        /// <summary>
        /// Pause and continue are not supported; both report failure.
        /// </summary>
        protected override bool DoContinue() {
            return false;
        }

        protected override bool DoPause() {
            return false;
        }

        protected override bool DoStart() {
            // A handler is required because every later step asks it for service names, executor
            // types, instances and dependent assemblies.
            if (this.executionHandler == null) {
                throw new InvalidProgramException("ExecutionService: no valid execution handler.");
            }

            // Create basic executing path 
            // <base>/<Handler.Name>
            if (String.IsNullOrEmpty(this.BaseDirectory)) {
                // use default base directory for Thread execution
                this.BaseDirectory = this.executionHandler.ExecutorServiceName;
                // When the handler's ExecutorServiceName is a relative name, the setter has
                // created that folder under the current directory and stored its full path, which
                // is what gets logged here.
                logger.Info("ExecutionService: No root directory for execution, use the default directory '{0}' instead", this.baseDirectory);
            } else {
                logger.Info("ExecutionService: root exeution directory: '{0}'", this.baseDirectory);
            }

            // A fresh dictionary on each start drops any entries left from a previous run.
            this.runningThreads = new Dictionary<string, Thread>();

            // Ensures the root exists even when BaseDirectory was given as a rooted path, which
            // the setter does not create.
            IOUtil.CreateDirectory(this.BaseDirectory);

            // Assembly resolution failures in the host domain are passed to OnAssemblyResolve;
            // DoStop removes the same handler.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);

            logger.Info("ExecutionService: Started - handler: {0}", this.ExecutionHandler.GetType().Name);

            // verify if we have services
            bAllocationService = Container.GetService("AllocationService") != null;

            return true;
        }

        protected override bool DoStop() {

            // A new delegate over the same target and method compares equal to the one added in
            // DoStart, so this removes it.
            AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(OnAssemblyResolve);

            if (this.runningThreads != null) {
                List<KeyValuePair<string, Thread>> threads;
                lock (syncLock) {
                    // The entries are copied under the lock and the threads aborted outside it.
                    // Each aborted thread removes itself from runningThreads in DoExecuteWorkUnit
                    // while taking the same lock, and enumerating the live dictionary during such
                    // a change would throw.
                    threads = new List<KeyValuePair<string, Thread>>(this.runningThreads);
                }
                foreach (KeyValuePair<string, Thread> keyPair in threads) {
                    try {
                        if (keyPair.Value.IsAlive) {
                            // Abort raises ThreadAbortException in the worker; Execute classifies
                            // the unit as aborted only when Status is no longer Running at that
                            // point. Exceptions from threads that already ended are ignored.
                            keyPair.Value.Abort();
                        }
                    } catch (Exception) {
                    }
                }
            }

            logger.Info("{0} Service with {1} handler has been stopped.", 
                this.GetType().Name, this.ExecutionHandler.GetType().Name);
            return true;
        }

        /// <summary>
        /// True when the current local time lies in the half-open interval from StartTime up to
        /// EndTime. For example, a 10:00–11:00 slot matches at 10:00 but not at 11:00.
        /// </summary>
        private static bool IsDateTimeMatch(ReservationInfo reservationInfo) {
            return
                (DateTime.Now.CompareTo(reservationInfo.Slot.StartTime) >= 0) &&
                (DateTime.Now.CompareTo(reservationInfo.Slot.EndTime) < 0);
        }

        #region Monitoring methods
        /// <summary>
        /// Does nothing unless IsMonitorable is set. Otherwise it sends an ExecutionData report for
        /// the unit from the local node to the local node; the reply is not inspected.
        /// </summary>
        private void MonitorExecutionState(string applicationId, string workUnitId, WorkUnitState state) {
            if (IsMonitorable) {
                ExecutionData report = new ExecutionData(
                    Container.NodeInfo.Uri,
                    this.ExecutionHandler.ExecutorServiceName,
                    workUnitId,
                    state,
                    applicationId);

                MonitoringDataMessage message = new MonitoringDataMessage(report);

                Message result = MessageDispatcher.SendMessage(Container.NodeInfo.Uri, Container.NodeInfo.Uri, message);
            }
        }
        #endregion

        #region Files methods

        /// <summary>
        /// Copy dependencies files in the execution path.
        /// </summary>
        /// <param name="applicationBase">directory where copy the dependencies</param>
        private void SetupRuntimeAssemblies(String applicationBase) {
            // provide assemblies required for correct execution
            IList<Assembly> requiredAssemblies = this.GetRequiredAssemblies();

            // copy the files in the here
            foreach (Assembly requiredAssembly in requiredAssemblies) {
                // Assemblies loaded from the global assembly cache are skipped because any domain
                // can load them from there; only privately located files are copied.
                if (!requiredAssembly.GlobalAssemblyCache) {
                    string assemblyPath = requiredAssembly.Location;
                    // The copy keeps the file name and lands directly in the sandbox's
                    // ApplicationBase, where the new domain's probing finds it when the executor's
                    // dependencies are loaded.
                    string copiedAssemblyFile = Path.Combine(applicationBase,
                        Path.GetFileName(assemblyPath));

                    // Overwrite is true, so a duplicate entry in the list, or a file left in a
                    // reused folder, is simply replaced.
                    File.Copy(assemblyPath, copiedAssemblyFile, true);
                }
            }
        }

        /// <summary>
        /// Returns the list of assemblies that are required by the basic application such
        /// as Valdero.dll, valdero.common.dll, and the assemblies used by the modules.
        /// </summary>
        /// <returns>List of assemblies</returns>
        private IList<Assembly> GetRequiredAssemblies() {
            // These types anchor the assemblies the runtime itself needs;
            // ReflectionUtil.GetUniqueAssemblyList turns them into an assembly list.
            Type[] referenceTypes = new Type[] 
			{ 
				typeof( WorkUnit ),
				typeof( FileData ),
				typeof( Logger )
			};

            // get the list of assemblies required by Valdero
            IList<Assembly> requiredAssemblies = ReflectionUtil.GetUniqueAssemblyList(referenceTypes);

            // get the list of assemblies required by the model-specific handler
            IList<Assembly> handlerDependant = this.ExecutionHandler.GetModelDependantAssemblies();

            // create a list composed by the assemblies required by the model-specific
            // handler plus the basic ones
            foreach (Assembly assemblyIndex in requiredAssemblies) {
                // The runtime assemblies are appended to the list the handler returned, so the
                // handler's assemblies come first. No duplicate check is made here; the
                // overwriting File.Copy tolerates repeats.
                handlerDependant.Add(assemblyIndex);
            }

            return handlerDependant;
        }

        private PermissionSet GetPermissionSetForApp( string readonlyDir, string appDir )
        {
            // Returns the FullTrust named permission set from a newly created AppDomain-level
            // policy level. GetSandboxedExecutor passes it to AppDomain.CreateDomain on non-Unix
            // platforms.
            PermissionSet ps = PolicyLevel.CreateAppDomainLevel()
                .GetNamedPermissionSet( "FullTrust" );
            return ps;
        }
        #endregion

        #region Execute methods
        /// <summary>
        /// Runs the executor in the current domain. Each dependency's bytes are written once into a
        /// per-thread temp folder and loaded with LoadFrom; files already present from an earlier
        /// call are skipped.
        /// </summary>
        private Executor GetDebuggableExecutor( string threadId, IList<ModuleDependency> dependencies ) {
            string assemblyName = Assembly.GetExecutingAssembly().FullName;
            string tempFilePath = Util.GetTempPath( Path.Combine( assemblyName, String.Format( "thread-{0}", threadId ) ), true );

            logger.Debug( "ExecutionService: Created temp dir {0}...", tempFilePath );

            foreach( ModuleDependency dependency in dependencies ) {
                String filePath = Path.Combine( tempFilePath, dependency.AssemblyFullName );

                if( !File.Exists( filePath ) ) {
                    byte[] assemblyContent = dependency.GetAssemblyContent();

                    IOUtil.WriteByteArrayToFile( filePath, assemblyContent );

                    Assembly.LoadFrom( filePath );
                }
            }

            Executor executor = (Executor)executionHandler.ProvideExecutorType().TypeInitializer.Invoke( null );

            executor.WorkingDirectory = tempFilePath;
            executor.SetLogger( logger );

            return executor;
        }

        /// <summary>
        /// Builds the sandbox BaseDirectory/applicationId/threadId and creates a domain named after
        /// threadId with that folder as ApplicationBase. It then copies the runtime assemblies in
        /// and instantiates the handler's executor type inside the domain. Because domain is an out
        /// parameter assigned before the copy and instantiation, the caller still holds it for
        /// unloading if either throws.
        /// </summary>
        private Executor GetSandboxedExecutor( string applicationId, string threadId, out AppDomain domain )
        {
            String appdir = Path.Combine(BaseDirectory, applicationId);

            string tempFilePath = Path.GetFullPath(Path.Combine(appdir, threadId));

            // Rejects ids that leave the base before any folder is created. For example, with base
            // /srv/exec, app "a" and threadId "../../x", the path resolves to /srv/x and is
            // refused.
            if (!this.IsUnderBaseDirectory(tempFilePath))
            {
                throw new ArgumentException(String.Format("ExecutionService: invalid execution directory for WorkUnit [{0}].", threadId));
            }

            // create the execution sandbox
            IOUtil.CreateDirectory(tempFilePath);

            logger.Debug("ExecutionService: Created temp dir {0}...", tempFilePath);

            Type executorType = executionHandler.ProvideExecutorType();

            AppDomainSetup setup = new AppDomainSetup();

            setup.ApplicationBase = tempFilePath;

            string executorPath = Path.GetDirectoryName(executorType.Assembly.Location);

            // On Unix the domain is created without a permission set; elsewhere the set from
            // GetPermissionSetForApp is applied.
            if (System.Environment.OSVersion.Platform == PlatformID.Unix)
            {
                domain = AppDomain.CreateDomain(threadId, null, setup);
            }
            else
            {
                // WINDOWS and MAC
                PermissionSet permissions = this.GetPermissionSetForApp(executorPath, tempFilePath);

                domain = AppDomain.CreateDomain(threadId, null, setup, permissions, null);
            }

            logger.Debug("ExecutionService: Created app-domain and set permissions...");

            // Must run before CreateInstanceFromAndUnwrap, so the executor's dependencies are
            // already in the ApplicationBase when the new domain loads its assembly.
            this.SetupRuntimeAssemblies(setup.ApplicationBase);

            // Loads the executor assembly by file path into the new domain and returns a reference
            // usable from this domain; WorkingDirectory and the logger are then set through that
            // reference.
            Executor executor = (Executor)domain.CreateInstanceFromAndUnwrap(
                executorType.Assembly.Location,
                executorType.FullName);

            executor.WorkingDirectory = tempFilePath;
            executor.SetLogger(logger);

            return executor;
        }

        /// <summary>
        /// method that actually executes the task.
        /// </summary>
        /// <param name="obj"></param>
        protected virtual void Execute(object obj)
        {
            // domain - will be created later on.
            bool aborted = false;
            AppDomain domain = null;
            Message message = null;
            WorkUnitStateInfo wus = null;
            // obj is the array built in StartWorkUnits. Index 0 is the submitting node's URI,
            // which receives the final status. Index 1 is the WorkUnitSubmissionInfo. Index 2 is
            // the security token, used as user credentials for the storage ticket.
            object[] parameters = (object[])obj;
            String nodeUri = (String)parameters[0];
            WorkUnitSubmissionInfo submitInfo = (WorkUnitSubmissionInfo)parameters[1];
            byte[] userCredentials = (byte[])parameters[2];
            Executor executor = null;

            try
            {
                TimeSpan startTime = DateTime.Now.TimeOfDay;

                // Creates the folders
                executor = this.GetSandboxedExecutor(submitInfo.SubmitWorkUnit.ApplicationId, submitInfo.WorkUnitId, out domain);
                // Dependencies are loaded into the sandboxed executor before any file transfer or
                // instance creation.
                executor.LoadDependencies(submitInfo.Dependencies);

                // Test if it's required to download the shared files and standard Input files
                if (submitInfo.StorageServerUri != null)
                {
                    // Null when the unit has no files to move or the storage server returned no
                    // ticket. In that case no transfer manager is created and the downloads are
                    // skipped.
                    HostData stordata = this.GetHostData(submitInfo, userCredentials);
                    if (stordata != null)
                    {
                        executor.CreateManager(stordata);

                        string appDir = null;
                        // Shared files go to BaseDirectory/applicationId/Shared, one folder for
                        // all units of an application, so concurrent threads download them one at
                        // a time under the static lock. appDir stays null when no shared files are
                        // required.
                        lock (syncLock)
                        {
                            // first try to download the Shared files
                            if (submitInfo.RequireShareFiles)
                            {
                                appDir = Path.Combine(BaseDirectory, submitInfo.SubmitWorkUnit.ApplicationId);
                                appDir = Path.Combine(appDir, "Shared");
                                executor.DownloadSharedFiles(appDir);
                            }
                        }
                        // now try to download the input files
                        executor.DownloadInputFiles(submitInfo.SubmitWorkUnit.InputFiles);

                        // Only logs the state of each expected file. RuntimeCheckFiles reads
                        // appDir only when RequireShareFiles is true, which is exactly when appDir
                        // was set above.
                        RuntimeCheckFiles(appDir, executor.WorkingDirectory, submitInfo,
                            FileDataType.Input | FileDataType.SharedInput);
                    }
                }

                // parse the incoming work unit
                Object instance = this.ExecutionHandler.ProvideExecutableInstance(submitInfo);

                logger.Debug(String.Format("ExecutionService: ExecutorType: {0}", executor.GetType().FullName));

                logger.Info("ExecutionService: starting execution ");

                bool executed = false;
                byte[] instanceBytes = null;
                try
                {
                    // execute and return the object
                    logger.Info("executor:" + executor);
                    logger.Info("zombie:" + instance);
                    // Returns the unit instance as bytes after running it. These bytes become the
                    // status payload and, when metadata names an instance bucket, an uploaded
                    // file.
                    instanceBytes = executor.Execute(instance);
                    logger.Info("ExecutionService: completed execution");
                    executed = true;
                }
                finally
                {
                    // in any case try to upload output files from working directory.
                    if (submitInfo.StorageServerUri != null)
                    {
                        // This finally block uploads outputs whether or not Execute threw, and
                        // executed tells UploadOutputFiles which case applies. instanceBytes is
                        // still null after a failed execution, so the instance upload is skipped
                        // then.
                        if (instanceBytes != null)
                        {
                            if (submitInfo.Metadata != null)
                            {
                                // case of continuation (output + instance)
                                // we have to upload also the unit instance into the output folder
                                Property p = submitInfo.Metadata.GetProperty("General.InstanceBucketId");
                                
                                if (p != null)
                                {
                                    logger.Info("ExecutionService: [UnitId:{0}, bucketId:{1}] - Uploading instance to the storage.", submitInfo.WorkUnitId, p.Value);
                                    // The instance is written to a file named after the WorkUnitId
                                    // in the working directory (unit "wu-7" gives <working
                                    // dir>/wu-7). It is then uploaded like any output file into
                                    // the bucket named by General.InstanceBucketId.
                                    string instancePath = Path.Combine(executor.WorkingDirectory, submitInfo.WorkUnitId);
                                    IOUtil.WriteByteArrayToFile(instancePath, instanceBytes);

                                    // check if the instance-file is already enqueud for the upload
                                    // in case not, add it to the list of output files
                                    bool alreadyIn = false;
                                    // Matching by file name keeps the instance file from being
                                    // queued twice when OutputFiles already lists it.
                                    foreach (FileData fd in submitInfo.SubmitWorkUnit.OutputFiles)
                                    {
                                        if (fd.FileName.Equals(submitInfo.WorkUnitId))
                                        {
                                            alreadyIn = true;
                                            break;
                                        }
                                    }

                                    if (!alreadyIn)
                                    {
                                        // The new entry is named after the WorkUnitId, marked
                                        // Optional, and tagged with the bucket id taken from the
                                        // metadata property.
                                        FileData fd = new FileData(
                                            submitInfo.WorkUnitId,
                                            submitInfo.WorkUnitId,
                                            FileDataType.Output, FileDataAttributes.Optional);
                                        fd.StorgeBucketId = p.Value;

                                        submitInfo.SubmitWorkUnit.OutputFiles.Add(fd);
                                    }
                                }
                                else
                                {
                                    logger.Warn(String.Format("ExecutionService: [UnitId:{0}] Cannot upload unit instance to the storage: no storage bucket id found.", submitInfo.WorkUnitId), null);
                                }
                            }
                            else
                            {
                                logger.Warn(String.Format("ExecutionService: [UnitId:{0}] Cannot upload unit instance to the storage: no metadata found in the submission info.", submitInfo.WorkUnitId), null);
                            }
                        }

                        // Logs the expected output files just before UploadOutputFiles, so missing
                        // or unreadable outputs show up next to the upload in the log.
                        RuntimeCheckFiles(null, executor.WorkingDirectory, submitInfo, FileDataType.Output);
                        executor.UploadOutputFiles(submitInfo.SubmitWorkUnit.OutputFiles, executed);
                    }
                }

                // Reached only when execution and the uploads in the finally block did not throw;
                // the state carries the returned instance bytes.
                wus = new WorkUnitStateInfo(submitInfo.WorkUnitId,
                    Container.NodeInfo.Id, WorkUnitState.Executed, DateTime.Now, instanceBytes);
            }
            catch (Exception ex)
            {
                // A ThreadAbortException is raised again at the end of a catch block unless
                // ResetAbort is called. Resetting lets the standard-file upload, the state
                // building and the finally block's notification complete.
                if (ex is ThreadAbortException)
                {
                    // Mono raises the abort again inside this block: reset it, so that the status
                    // below is made and sent.
                    Thread.ResetAbort();
                }
                // try to upload the standard files
                try
                {
                    if (executor != null)
                    {
                        // Failures here are logged and swallowed, so they cannot replace the
                        // original exception in the state sent to the scheduler.
                        executor.UploadStandardFiles(submitInfo.SubmitWorkUnit.Id);
                    }
                }
                catch (Exception e)
                {
                    logger.Warn("failed to upload standard files...", e);
                }

                // notify scheduler
                aborted = ((ex is ThreadAbortException) && (this.Status != ServiceStatus.Running));

                // aborted is true only for a thread abort while Status is not Running. An abort
                // from AbortWorkUnit while the service runs is logged as a task failure. Both
                // paths build a state holding the handler's wrapped unit and the exception.
                if (!aborted)
                {
                    logger.Error("Task Failed. Error in executing task (" + submitInfo.WorkUnitId + ")", ex);

                    // provides the failed work unit to the model-specific handler
                    byte[] wrappedUnit = this.ExecutionHandler.WrapUnitInstance(submitInfo);

                    wus = new WorkUnitStateInfo(submitInfo.WorkUnitId, Container.NodeInfo.Id, WorkUnitState.Executed, DateTime.Now, wrappedUnit, ex);
                }
                else
                {
                    // provides the failed work unit to the model-specific handler
                    byte[] wrappedUnit = this.ExecutionHandler.WrapUnitInstance(submitInfo);
                    wus = new WorkUnitStateInfo(submitInfo.WorkUnitId, Container.NodeInfo.Id,
                        WorkUnitState.Executed, DateTime.Now, wrappedUnit, ex);
                }
            }
            finally
            {
                // dispose the app-domain to release file handlers
                if (domain != null)
                {
                    try
                    {
                        // The directory is read before unloading because a domain cannot be
                        // queried after AppDomain.Unload. Unloading first releases file handles
                        // held by the domain, so the recursive delete can succeed.
                        String dir = domain.BaseDirectory;
                        AppDomain.Unload(domain);
                        if (!KeepFiles)
                        {
                            Directory.Delete(dir, true);
                        }
                    }
                    catch (CannotUnloadAppDomainException cnlue)
                    {
                        logger.Error("ExecutionService: Error unloading app-domain:", cnlue);
                    }
                    catch (Exception ex)
                    {
                        // Cleanup failures are only logged; the status message below is still
                        // sent.
                        logger.Warn("ExecutionService: Can't clean the files." + ex.Message);
                    }
                }


                // notify the scheduler that the thread has finished (ok or not)
                string destNode = nodeUri;
                string localNode = Container.NodeInfo.Uri;

                // The AllocationService is updated only while the service is Running, so units
                // stopped during shutdown are not marked Executed there.
                if (this.status == ServiceStatus.Running)
                {
                    // update the slot created to end in the current moment.
                    TimeSlot slot = null;
                    if (submitInfo == null)
                    {
                        object[] parameterObject = (object[])obj;
                        submitInfo = (WorkUnitSubmissionInfo)parameterObject[1];
                    }

                    this.Mark(submitInfo, WorkUnitState.Executed, out slot);
                }

                // The status goes to the node that submitted the unit, addressed from the
                // handler's executor service to its scheduler service.
                if (destNode != null)
                {
                    message = new WorkUnitStatusMessage(this.ExecutionHandler.ExecutorServiceName,
                        this.ExecutionHandler.SchedulerServiceName, wus);
                    ((WorkUnitStatusMessage)message).InternalMessage = true;

                    logger.Info("Before send message status:" + ((WorkUnitStatusMessage)message).Status);
                    // Sent with a response callback; the direct reply is only checked for
                    // ErrorMessage, which is logged as the scheduler being unreachable.
                    Message reply = MessageDispatcher.SendMessage(localNode, destNode, message, true, new ResponseCallback(MessageResponseCallback));

                    // report if the scheduler is not reachable by any means
                    if (reply is ErrorMessage)
                    {
                        logger.Error("ExecutionService: Could not send thread status to scheduler**", (reply as ErrorMessage).Cause);
                    }
                }
            }
        }

        /// <summary>
        /// Response callback for the status message sent from Execute; responses are not processed.
        /// </summary>
        private void MessageResponseCallback(Message response) {
        }

        /// <summary>
        /// Mark the entities when the WorkUnit has been executed.
        /// </summary>
        /// <param name="info">info</param>
        /// <returns>a boolean value to express the success of the operation</returns>
        private bool Mark(WorkUnitSubmissionInfo info, WorkUnitState workUnitState, out TimeSlot slot) {

            // Without an AllocationService it succeeds with a null slot. With one, it sends an
            // ExecutionUpdateMessage to the local node and succeeds only on a confirmed
            // ExecutionReplyMessage, returning that reply's slot. An unconfirmed reply or an
            // ErrorMessage is logged and gives false; any other reply type gives false silently.
            bool result = false;
            slot = null;
            if (bAllocationService) {
                ExecutionUpdateMessage message = new ExecutionUpdateMessage(executionHandler.ExecutorServiceName,
                    "AllocationService", info.ReservationId, info.SubmitWorkUnit.ApplicationId, info.WorkUnitId, 
                    this.executionHandler.Model, workUnitState, DateTime.Now);

                Message reply = MessageDispatcher.SendMessage(Container.NodeInfo.Uri, Container.NodeInfo.Uri, message);
                if (reply is ExecutionReplyMessage) {
                    ExecutionReplyMessage replyMsg = (ExecutionReplyMessage)reply;
                    if (replyMsg.IsConfirmed == false) {
                        logger.Error(
                            String.Format("ExecutionService: Cannot update the AllocationService for [rid:{0}, wkid:{1}].",
                            info.ReservationId, info.WorkUnitId), null);
                    } else {
                        slot = replyMsg.Slot;
                        result = true;
                    }
                } else if (reply is ErrorMessage) {
                    ErrorMessage error = (ErrorMessage)reply;
                    logger.Error(
                        String.Format("ExecutionService: Could not contact the AllocationService for [rid:{0}, wkid:{1}].", 
                            info.ReservationId, info.WorkUnitId), 
                        error.Cause);
                }
            } else {
                result = true;
                slot = null;
            }

            return result;
        }
        #endregion

        #region Management methods

        /// <summary>
        /// method executed by a custom thread that runs the actual code
        /// </summary>
        /// <param name="parameterObject"></param>
        private void DoExecuteWorkUnit(object parameterObject) {

            // Thread entry point; parameterObject is the array from StartWorkUnits, passed
            // unchanged to Execute.
            WorkUnitSubmissionInfo submitInfo = null;

            try {

                object[] parameters = (object[])parameterObject;

                String remoteNode = (String)parameters[0];
                submitInfo = (WorkUnitSubmissionInfo)parameters[1];

                logger.Debug("ExecutionService: DoExecuteWorkUnit {0} from node {1}", submitInfo.WorkUnitId, remoteNode);

                // create the application directory if it doesn't exist                
                string appdir = Path.Combine(BaseDirectory, submitInfo.SubmitWorkUnit.ApplicationId);
                // Creates BaseDirectory/applicationId ahead of the sandbox and the Shared folder
                // that Execute places under it.
                IOUtil.CreateDirectory(appdir);

                this.Execute(parameterObject);
            } catch (ThreadAbortException ex) {
                // An abort that reaches here, outside Execute's own catch block, is logged as a
                // warning and not propagated.
                logger.Warn(ex.Message);
            } finally {
                lock (syncLock) {
                    try {
                        // The thread removes its own entry, so runningThreads lists only units
                        // still running; removing a key that StopWorkUnit already removed just
                        // returns false.
                        runningThreads.Remove(submitInfo.WorkUnitId);

                    } catch (Exception) {
                    }
                }

                // Done is reported for every thread end, whether the unit succeeded, failed or was
                // aborted.
                this.MonitorExecutionState(submitInfo.SubmitWorkUnit.ApplicationId, 
                    submitInfo.WorkUnitId, WorkUnitState.Done);
            }
        }

        /// <summary>
        /// With an AllocationService, a slot is granted only when the query for the reservation at
        /// the current time is confirmed and the following Mark with Started succeeds; Mark's slot
        /// becomes the result, so a failed Mark yields null. Without the service, every unit gets a
        /// slot starting now and lasting expireTime. A null result makes StartWorkUnits reject the
        /// unit.
        /// </summary>
        private TimeSlot GetExecutionSlot(WorkUnitSubmissionInfo submitInfo) {
            TimeSlot slot = null;
            if (bAllocationService) {
                ExecutionQueryMessage executionQueryMessage = new ExecutionQueryMessage(executionHandler.ExecutorServiceName,
                    "AllocationService", submitInfo.WorkUnitId, submitInfo.ReservationId, this.executionHandler.Model, 
                    new TimeSlot(DateTime.Now, TimeSpan.Zero));

                Message reply = MessageDispatcher.SendMessage(Container.NodeInfo.Uri, Container.NodeInfo.Uri, executionQueryMessage);
                if (reply is ExecutionReplyMessage) {
                    ExecutionReplyMessage replyMsg = (ExecutionReplyMessage)reply;
                    if (replyMsg.IsConfirmed == false) {
                        return null;
                    }

                    // mark the entities with the WorkUnit.Start command. This function is blocking
                    bool result = this.Mark(submitInfo, WorkUnitState.Started, out slot);
                } else if (reply is ErrorMessage) {
                    return null; 
                }
            } else {
                slot = new TimeSlot(DateTime.Now, this.expireTime);
            }

            return slot;
        }

        private HostData GetHostData( WorkUnitSubmissionInfo submitMsg, byte[] userCredentials)
        {
            // A storage ticket is requested only when the unit needs shared files or has any input
            // or output file. Otherwise null is returned and no storage server is contacted.
            if ( (submitMsg.RequireShareFiles == true || submitMsg.SubmitWorkUnit.InputFiles.Count > 0)
                || (submitMsg.SubmitWorkUnit.OutputFiles.Count > 0))
            {
                // Getting the network StorageDataManager
                Message tiket = new RestoreApplicationTicketMessage( executionHandler.ExecutorServiceName, 
                    submitMsg.SubmitWorkUnit.ApplicationId, FileTransferSource.Source, userCredentials );

                try
                {
                    // The ticket is requested from the unit's storage server with the submitter's
                    // credentials. Only an ApplicationTicketMessage reply produces HostData; any
                    // other reply, or a logged exception, gives null.
                    Message ret = MessageDispatcher.SendMessage(
                        Container.NodeInfo.Uri, submitMsg.StorageServerUri, tiket);

                    if( ret is ApplicationTicketMessage ) {
                        HostData stordata = new HostData(submitMsg.StorageServerUri,
                            ((ApplicationTicketMessage)ret).FactoryType, 
                            ((ApplicationTicketMessage)ret).TicketInstance, 
                            ((ApplicationTicketMessage)ret).FactoryDependencies);
                        return stordata;
                    }
                }
                catch (Exception e)
                {
                    logger.Error(e.Message, e);
                }
            }

            return null;
        }

        /// <summary>
        /// Logs the presence and readability of expected files through CheckFile and neither throws
        /// nor returns a result. type is a flag set choosing which groups to check: Input |
        /// SharedInput after the downloads, Output before the upload.
        /// </summary>
        private void RuntimeCheckFiles(string appDir, string workingDirectory, WorkUnitSubmissionInfo submitInfo, FileDataType type)
        {
            // Shared Files
            if ((type & FileDataType.SharedInput) > 0)
            {
                if (submitInfo.RequireShareFiles)
                {
                    logger.Info("ExecutionService: checking Shared files...");
                    // Each file in the application's Shared folder is expected to also exist under
                    // the same name directly in the working directory, and is checked as
                    // mandatory.
                    String[] localSharedFiles = Directory.GetFiles(appDir);
                    foreach (string f in localSharedFiles)
                    {
                        string p = Path.Combine(workingDirectory, Path.GetFileName(f));
                        CheckFile(p, false);
                    }
                }
            }

            // Input Files
            if ((type & FileDataType.Input) > 0)
            {
                if (submitInfo.SubmitWorkUnit.InputFiles.Count > 0)
                {
                    logger.Info("ExecutionService: checking INPUT files...");
                    foreach (FileData fd in submitInfo.SubmitWorkUnit.InputFiles)
                    {
                        string aname = fd.FileName;
                        // A non-empty VirtualPath replaces the file name as the location relative
                        // to the working directory. For example, VirtualPath "in/data.txt" is
                        // checked at <working dir>/in/data.txt.
                        if (!String.IsNullOrEmpty(fd.VirtualPath))
                        {
                            aname = fd.VirtualPath;
                        }
                        string p = Path.Combine(workingDirectory, aname);
                        CheckFile(p, fd.HasAttributes(FileDataAttributes.Optional));
                    }
                }
            }

            // Output Files
            if ((type & FileDataType.Output) > 0)
            {
                if (submitInfo.SubmitWorkUnit.OutputFiles.Count > 0)
                {
                    logger.Info("ExecitionService: checking Output files...");
                    foreach (FileData fd in submitInfo.SubmitWorkUnit.OutputFiles)
                    {
                        // Same rule as for inputs: VirtualPath wins over FileName when set.
                        string aname = fd.FileName;
                        if (!String.IsNullOrEmpty(fd.VirtualPath))
                        {
                            aname = fd.VirtualPath;
                        }
                        string p = Path.Combine(workingDirectory, aname);
                        CheckFile(p, fd.HasAttributes(FileDataAttributes.Optional));
                    }
                }
            }
        }

        /// <summary>
        /// Only logs. Opening and closing the file serves as a readability test, and any failure
        /// there is recorded as a read error instead of being thrown. The format puts {3} before
        /// {1}, giving e.g. "checking /w/a.txt : MANDATORY OK [READ OK [Size: 12 bytes]]", or "NOT
        /// FOUND [READ Error]" for a missing file.
        /// </summary>
        protected void CheckFile(string fullPath, bool bOptional)
        {
            bool bExists = File.Exists(fullPath);
            bool bCanRead = false;
            long fileSize = 0;

            if (bExists)
            {
                try
                {
                    FileStream fs = File.OpenRead(fullPath);
                    fs.Close();
                    bCanRead = true;

                    FileInfo fi = new FileInfo(fullPath);
                    fileSize = fi.Length;
                }
                catch (Exception)
                {
                    bCanRead = false;
                }
            }

            logger.Info(string.Format("ExecutionService: checking {0} : {3} {1} [{2}]",
                fullPath,
                bExists ? "OK" : "NOT FOUND",
                bCanRead ? "READ OK [Size: " + fileSize + " bytes]" : "READ Error",
                bOptional ? "OPTIONAL" : "MANDATORY"
                ));
        }

        /// <summary>
        /// Internal function to remove a directory where the thread run.
        /// </summary>
        private void Clean(string appId, string workUnitId)
        {
            // Deletes BaseDirectory/appId/workUnitId recursively, and only when that path lies
            // strictly below BaseDirectory. A missing folder or any other error is swallowed.
            try
            {
                String appdir = Path.Combine(BaseDirectory, appId);
                String workUnitDir = Path.Combine(appdir, workUnitId);
                if (this.IsUnderBaseDirectory(workUnitDir))
                {
                    Directory.Delete(workUnitDir, true);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stop a thread
        /// </summary>
        /// <param name="workUnitId">WorkUnitID to stop</param>
        private bool StopWorkUnit(string workUnitId)
        {
            Thread instance = null;
            lock (syncLock)
            {
                try
                {
                    // The indexer throws for an unknown id; that is logged, instance stays null
                    // and the method returns false.
                    instance = runningThreads[workUnitId];
                }
                catch (Exception)
                {
                    logger.Error(String.Format("ExecutionService: cannot find WorkUnit [{0}] to abort.", workUnitId), null);
                }
            }

            if (instance != null)
            {
                // Abort does not wait, so the loop below polls every 100 ms until the thread state
                // is Stopped or Aborted. Callers such as AbortWorkUnit therefore continue only
                // after the worker's finally blocks have run.
                if (instance.IsAlive)
                {
                    // Aborting the thread
                    instance.Abort();

                    // Waiting the thread to be aborted
                    while (instance.ThreadState != ThreadState.Stopped && instance.ThreadState != ThreadState.Aborted)
                    {
                        Thread.Sleep(100);
                    }
                }

                lock (syncLock)
                {
                    runningThreads.Remove(workUnitId);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Function to Start WorkUnits
        /// </summary>
        /// <param name="submitMsg">Contains the list which has all the workunits</param>
        /// <returns></returns>
        protected virtual Message StartWorkUnits(WorkUnitSubmitMessage submitMsg)
        {
            // Each submission is reported as Queued, then given a slot and a thread while syncLock
            // is held, so slot requests and runningThreads updates happen one unit at a time. The
            // reply is overwritten per unit, so the caller sees only the last unit's outcome; an
            // empty list returns null.
            Message reply = null;
            foreach (WorkUnitSubmissionInfo info in submitMsg.SubmissionInfos)
            {
                this.MonitorExecutionState(info.SubmitWorkUnit.ApplicationId, 
                    info.WorkUnitId, WorkUnitState.Queued);

                lock (syncLock)
                {
                    // get the slot to be used for execution
                    TimeSlot slot = this.GetExecutionSlot(info);
                    if (slot != null)
                    {
                        // Instance of the thread
                        Thread instance = new Thread(new ParameterizedThreadStart(this.DoExecuteWorkUnit));
                        // Registered before Start. The thread's own removal in DoExecuteWorkUnit
                        // needs syncLock, which is held here, so that removal cannot run before
                        // this entry exists.
                        runningThreads[info.WorkUnitId] = instance;

                        // Get the principal
                        object[] param = new object[] { submitMsg.SourceNode, info, submitMsg.SecurityToken };

                        // The array order is source node, submission info, security token, which
                        // is the order Execute reads by index.
                        instance.Start(param);
                        reply = new EmptyMessage();
                    }
                    else
                    {
                        // A null slot, from an unconfirmed or failed reservation query or a failed
                        // Mark, rejects only this unit; later units in the message are still
                        // tried.
                        reply = new JobRejectMessage(ErrorMessage.CreateErrorMessage(
                            "Cannot execute WorkUnit: {0}. There are no reserved slots mapped to reservationId: {1}", info.WorkUnitId, info.ReservationId));
                    }
                }
            }

            return reply;
        }

        /// <summary>
        /// Function to Abort a WorkUnit
        /// </summary>
        /// <param name="abortMsg">
        /// Message that specifies the WorkUnit to stop and its application
        /// </param>
        /// <returns></returns>
        protected virtual Message AbortWorkUnit(WorkUnitAbortMessage abortMsg)
        {

            Message reply = null;

            // A null or blank id skips the stop and cleanup and leaves reply null, though Aborted
            // is still reported to monitoring.
            if( abortMsg.WorkUnitId != null && abortMsg.WorkUnitId.Trim().Length != 0 ) {
                StopWorkUnit( abortMsg.WorkUnitId );

                // StopWorkUnit waits for the thread to end before this delete runs; with KeepFiles
                // set, the folder is left in place.
                if( !bKeepFiles ) {
                    Clean( abortMsg.ApplicationId, abortMsg.WorkUnitId );
                }

                reply = new EmptyMessage();
            }

            this.MonitorExecutionState(abortMsg.ApplicationId, abortMsg.WorkUnitId, 
                WorkUnitState.Aborted);

            return reply;
        }

        /// <summary>
        /// Function to Clean an application
        /// will remove its workunits and the application directory in its execution node
        /// </summary>
        /// <param name="cleanupMessage"></param>
        /// <returns></returns>
        protected virtual Message CleanApplication(ApplicationCleanUpMessage cleanupMessage)
        {
            Message result = null;

            try
            {
                // remove the whole application directory - only when KeepFiles == false
                if (!bKeepFiles)
                {
                    String appdir = Path.Combine(BaseDirectory, cleanupMessage.ApplicationId);

                    // Refuses ids that resolve outside the base. An empty ApplicationId combines
                    // to BaseDirectory itself, which is not strictly below it, so it is refused
                    // too; the ArgumentException becomes an ErrorMessage reply.
                    if (!this.IsUnderBaseDirectory(appdir))
                    {
                        throw new ArgumentException(String.Format("ExecutionService: invalid application directory for application [{0}].", cleanupMessage.ApplicationId));
                    }

                    if (Directory.Exists(appdir))
                    {
                        Directory.Delete(appdir, true);
                    }
                }

                result = new EmptyMessage();
            }
            catch (Exception e)
            {
                result = new ErrorMessage(e);
            }

            return (result);
        }

        /// <summary>
        /// Capture events to assembly resolution and reflect in runtime-resolvable assemblies dynamically.
        /// </summary>
        /// <param name="sender">AppDomain.CurrentDomain object</param>
        /// <param name="args">DomainEvent</param>
        /// <returns>Dynamic assemblies</returns>
        private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args) {
            // Passes the requested assembly name to ReflectionUtil.ReMapAssembly and returns its
            // result to the runtime.
            return ReflectionUtil.ReMapAssembly(args.Name);
        }

        private void OnExecutionThreadTerminated(object sender, ThreadEventArgs e) {
        }

        /// <summary>
        /// Tells whether the given path resolves to a location strictly below the base directory.
        /// </summary>
        private bool IsUnderBaseDirectory(string path) {
            string root = Path.GetFullPath(this.BaseDirectory);
            // Appending the separator stops a sibling such as /srv/exec2 from matching a base of
            // /srv/exec.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                root += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            StringComparison comparison = (System.Environment.OSVersion.Platform == PlatformID.Unix)
                ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            // Requiring a strictly longer path refuses the base itself. With base /srv/exec, root
            // is /srv/exec/: /srv/exec/app/wu is accepted, while /srv/exec/app/../../etc (full
            // /srv/etc) is not. Matching is case-sensitive on Unix and case-insensitive elsewhere.
            return fullPath.Length > root.Length && fullPath.StartsWith(root, comparison);
        }
        #endregion
    }
}
