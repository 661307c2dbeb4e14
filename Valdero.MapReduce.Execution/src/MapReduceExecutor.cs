/*
 * Runs one map or reduce task on a thread of its own. Initialize stores the task description,
 * storage settings and context, builds the storage client, and creates a progress reporter whose
 * events are raised again as TaskProgress. Start launches Run, which works in three stages: it
 * fetches the inputs into local files, writes the dependency assemblies to disk, then loads the
 * user's mapper, combiner or reducer by reflection and executes it. Each outcome is reported
 * through TaskFinished as a map or reduce finish record, either completed with stored result IDs
 * and statistics or failed with a reason. Because the class is a MarshalByRefObject, calls from
 * another application domain reach it by reference.
 */
namespace Valdero.MapReduce.Execution {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    using Valdero.MapReduce;
    using Valdero.MapReduce.Common;
    using Valdero.MapReduce.Internal;
    using Valdero.MapReduce.Protocol;
    using System.Reflection;

    using Valdero.MapReduce.SimFTP;
    using Valdero.MapReduce.IO;
    using Valdero.MapReduce.Utility;

	/// <summary>
	/// Conducts the entire task execution.
	/// </summary>
    public class MapReduceExecutor : MarshalByRefObject {

        #region Fields

        private Logger logger = new Logger();
        /// <summary>
        /// Holds either a MapTaskInfo or a ReduceTaskInfo, and every stage branches on its runtime
        /// type.
        /// </summary>
        private TaskInfo taskInfo = null;
        private StorageClientCfg storageCfg;
        /// <summary>
        /// Built in Initialize. It resolves local names, downloads inputs and moves result files
        /// into storage under global IDs.
        /// </summary>
        private IStorageClient storageClient;
        /// <summary>
        /// Created in Initialize and handed to the exec task, which starts and stops it. Its events
        /// reach subscribers through OnTaskProgress.
        /// </summary>
        private ProgressReporter reporter = null;
        private int storePort;  // used for output file store.
        /// <summary>
        /// Filled in stages: NumInputBytes and TimeNet while fetching inputs, then TimeCPU and
        /// Completed after a successful execution. It is attached to the finish record only on
        /// success.
        /// </summary>
        private TaskStats stats;
        /// <summary>
        /// The thread that runs Run. AbortTask polls it and may abort it.
        /// </summary>
        private Thread executionThread;

        /// <summary>
        /// Stays null until ExecuteTask creates the MapTask or ReduceTask. StopTask and AbortTask
        /// therefore do nothing while inputs are still being fetched.
        /// </summary>
        private ExecTask execTask = null;
        /// <summary>
        /// Passed to the exec task before it runs. ReduceTask reads its "Output" group to choose
        /// the result file format.
        /// </summary>
        protected PropertyGroup context;

        #endregion

        #region Properties

        public StorageClientCfg StorageCfg {
            get {
                return storageCfg;
            }
        }

        public PropertyGroup Context {
            get {
                return context;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised synchronously on the execution thread, so handlers run there, before Run returns.
        /// </summary>
        public event EventHandler<TaskFinishEventArgs> TaskFinished;
        /// <summary>
        /// Raised from the reporter's own polling thread, not from the execution thread.
        /// </summary>
        public event EventHandler<TaskProgressEventArgs> TaskProgress;

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new <see cref="MapReduceExecutor"/>.
        /// </summary>
        public MapReduceExecutor() { }
        #endregion

        #region Public functions

        /// <summary>
        /// Must be called before Start, because Run and Start read taskInfo, storageClient and
        /// reporter. Calling it again replaces them and starts a fresh TaskStats.
        /// </summary>
        public void Initialize(TaskInfo info, StorageClientCfg cfg, PropertyGroup context) {
            this.logger.Info("MapReduceExecutor initialized for {0}", info.ExecutionID);

            this.taskInfo = info;
            this.storageCfg = cfg;
            this.storageClient = new GeneralFTPClient(
                cfg.OwnerUri, cfg.OwnerService, cfg.TargetService);
            
            this.context = context;
            this.stats = new TaskStats();
            this.stats.ExecID = info.ExecutionID;

            // The reporter is keyed by ExecutionID, which becomes the TaskID carried in every
            // progress event.
            this.reporter = new ProgressReporter(this.taskInfo.ExecutionID);
            this.reporter.TaskProgress += new EventHandler<TaskProgressEventArgs>(OnTaskProgress);
        }

        /// <summary>
        /// Executes the task.
        /// </summary>
        public void Start() {
            // Returns immediately; results arrive only through the events. Each call starts a new
            // thread, and the field keeps only the latest one.
            executionThread = new Thread( new ThreadStart(this.Run) );
            executionThread.Name = string.Format("MapReduceExecutor :: Execution Thread - {0}", this.taskInfo.ExecutionID);
            executionThread.Start();
        }

        /// <summary>
        /// Cooperative stop. The tasks check their stop flag between map records or reduce keys,
        /// and a task that leaves its loop this way returns normally from Execute. It is then
        /// reported through TaskCompleted with the positions it reached.
        /// </summary>
        public void StopTask() {
            if( execTask != null ) {
                execTask.SetStop(true);
            }
        }

        /// <summary>
        /// Requests a stop, then polls up to 3 times at 100 ms (about 300 ms in total). Only if the
        /// thread is still alive after that is it aborted.
        /// </summary>
        public void AbortTask() {
            if( execTask != null ) {
                if( executionThread != null ) {
                    execTask.SetStop(true);
                    if( executionThread.IsAlive ) { // if the thread is still running after stopping
                        int abortTime = 3;
                        while( executionThread.IsAlive && abortTime > 0 ) {
                            Thread.Sleep(100);
                            abortTime--;
                        }
                        if( executionThread.IsAlive ) {
                            try {
                                // Any exception from Abort, for example on a runtime that does not
                                // support thread abort, is logged here rather than thrown to the
                                // caller.
                                executionThread.Abort();
                            }
                            catch(Exception ex) {
                                logger.Error(String.Format("MapReduceExecutor: Error while aborting thread [ExecID :{0}] [Msg:{1}, Type:{2}]", 
                                    taskInfo.ExecutionID, ex.Message, ex.GetType().FullName), ex);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Replaces the reporter with this executor as the event sender. This runs on the
        /// reporter's thread.
        /// </summary>
        private void OnTaskProgress(System.Object sender, TaskProgressEventArgs args) {
            if( TaskProgress != null ) {
                TaskProgress(this, args);
            }
        }

        /// <summary>
        /// The stages run in a fixed order: inputs, dependency libraries, execution. Each failing
        /// stage sends its own finish event and returns so that later stages never start.
        /// </summary>
        private void Run() {
            string downloadInputFuilureReasons = null;
            bool inputReady;
            try {
                // Download failures come back as false with a reason, while exceptions raised
                // elsewhere in PrepareInputs land in the catch below. Examples are a malformed URL
                // or a missing file when its length is read.
                inputReady = PrepareInputs(out downloadInputFuilureReasons);
            }
            catch(Exception ex) {
                // Such as a reduce task without inputs: reported as failed, not thrown on this thread.
                this.TaskFailed(ex);
                return;
            }
            if(!inputReady) {
                // inputs could not be fetched.
                this.InputsUnavailable(downloadInputFuilureReasons);
                return;
            }

            // ready to call ExecuteTask()
            try {
                // Prepare the dependency libraries.
                IList<ModuleDependency> depModules = taskInfo.DepModules;
                // Each dependency is written to disk under its FileName before ExecuteTask loads
                // any user assembly. A null DepModules list throws inside this try and is reported
                // as a failure.
                foreach(ModuleDependency dep in depModules) {
                    IOUtil.WriteToDisk(dep.FileName, dep.GetAssemblyContent());
                }
            }
            catch(Exception ex) {
                this.TaskFailed(ex);
                return;
            }

            // execute the task.
            this.StartTask();
        }

        /// <summary>
        /// Fetches input files from store data nodes. The Map task input file is in local file system, 
        /// while the Reduce task input files are in data nodes - They should be fetched from the storage. 
        /// Input file of each type of task are set in local file system finally.
        /// </summary>
        private bool PrepareInputs(out string failureReason) {
            // Map inputs add one message per tried location to this reason, while a reduce input
            // failure replaces it with the single exception.
            failureReason = "";
            if(taskInfo is MapTaskInfo) {
                MapTaskInfo mapInfo = (MapTaskInfo)taskInfo;
                string inputFile = null;       // input file name

                try {
                    // If the input file is in shared disk.
                    inputFile = this.storageClient.GetLocalName( mapInfo.InputFile );
                }
                catch(Exception ex) {
                    failureReason = ex.ToString();
                    return false;
                }
                if( inputFile == null ) {
                    long begin, end, fre;
                    // Timings are counter ticks divided by the frequency, giving seconds. For
                    // example, 3,000,000 ticks at 10,000,000 per second is 0.3 s.
                    fre = Win32Time.QueryPerformanceFrequency();
                    begin = Win32Time.QueryPerformanceCounter();

                    // The download target is named after the input, so input "part7" becomes local
                    // file "Map-part7".
                    inputFile = String.Format("Map-{0}", mapInfo.InputFile);
                    
                    bool foundFile = false;
                    // Locations are tried in order and the first successful download wins. With
                    // null or empty Locations nothing is tried, and the method returns false with
                    // an empty reason.
                    if( mapInfo.Locations != null && mapInfo.Locations.Length != 0 ) {
                        for( int i = 0; i < mapInfo.Locations.Length; i++ ) {
                            // Messages are joined with no separator, giving one "Download source
                            // from" entry per attempted location.
                            failureReason = failureReason + "Download source from "+ mapInfo.Locations[i];
                            try {
                                // Try download from intermediate file
                                this.stats.NumInputBytes = storageClient.DownloadFile(mapInfo.InputFile, 
                                    inputFile, mapInfo.Locations[i]);
                                foundFile = true;
                            } 
                            catch(Exception ex ) {
                                failureReason = failureReason + ex.ToString();
                                foundFile = false;
                            }
                            if(foundFile) {
                                break;
                            }
                        }
                    }
                    if(!foundFile) {
                        return false;
                    }

                    end = Win32Time.QueryPerformanceCounter();
                    // Network time is recorded only when the input actually had to be downloaded.
                    this.stats.TimeNet = (double)(end-begin)/fre;
                }

                // FileInfo.Length throws if the file does not exist. That exception goes to Run's
                // catch and becomes TaskFailed instead of a false return.
                FileInfo fileTmp = new FileInfo(inputFile);
                // MapTask opens LocalFile, and its InputIsValid checks it.
                mapInfo.LocalFile = inputFile;
                mapInfo.InputLength = fileTmp.Length;
                fileTmp = null;

                logger.Info("\nFetchStreams for MapTask {0}", inputFile);
            }
            else if(taskInfo is ReduceTaskInfo) {
                ReduceTaskInfo reduceInfo = (ReduceTaskInfo)taskInfo;

                int parID = reduceInfo.ParID;           // partition number
                IDictionary<string,string> inputFiles = reduceInfo.InputFiles;  // <fileID, location>

                // The cast works when InputFiles is a Dictionary, whose enumerator also implements
                // IDictionaryEnumerator. Otherwise the InvalidCastException reaches Run and is
                // reported as a failure.
                IDictionaryEnumerator inputEnumerator = (IDictionaryEnumerator)inputFiles.GetEnumerator();
                long begin, end, fre;
                fre = Win32Time.QueryPerformanceFrequency();
                begin = Win32Time.QueryPerformanceCounter();
                this.logger.Info("MapReduceExecutor: FetchStreams for ReduceTask [Id:{0}, Files:{1}]", 
                                        reduceInfo.TaskID, inputFiles.Count);
                while( inputEnumerator.MoveNext() ) {
                    string fileId = (string)inputEnumerator.Key;
                    string url = (string)inputEnumerator.Value;
                    // UriBuilder throws on a malformed URL. This happens outside the try below, so
                    // the task is reported through TaskFailed rather than as unavailable inputs.
                    UriBuilder uribuilder = new UriBuilder(url);
                    this.logger.Info("MapReduceExecutor: Fetching stream [Id:{0}, FileId:{1}, Url:{2}]",
                                        reduceInfo.TaskID, fileId, url);
                    long b,e;
                    b = Win32Time.QueryPerformanceCounter();

                    // Each input gets its own local name, so file ID "abc" is stored as
                    // "Reduce-abc".
                    string localFile = String.Format("Reduce-{0}", fileId);
                    long byteCount = 0;      
                    try {
                        // Bytes add up across all input files. For example, downloads of 100 and
                        // 250 bytes give 350.
                        byteCount = storageClient.DownloadFile(fileId, localFile, url);
                        this.stats.NumInputBytes += byteCount;
                    }
                    catch(Exception ex) {
                        // The method stops at the first file that cannot be fetched. Files fetched
                        // before it stay on disk and stay registered.
                        failureReason = ex.ToString();
                        this.logger.Error(String.Format("MapReduceExecutor: Error fetching stream [Id:{0}, FileId:{1}, Url:{2}] [Msg:{3}, Type:{4}].",
                                        reduceInfo.TaskID, fileId, url, ex.Message, ex.GetType().FullName), ex);
                        return false;
                    }
                    // stores the file in task info.
                    reduceInfo.AddLocalFile(localFile, fileId);

                    e = Win32Time.QueryPerformanceCounter();
                    double fetch_time = (double)(e-b)/fre;

                    this.logger.Info("MapReduceExecutor: Fetched stream [Id:{0}, FileId:{1}, Url:{2}, Local:{3}, Bytes:{4}, Cost:{5}]", 
                                        reduceInfo.TaskID, fileId, url, localFile, byteCount, fetch_time);
                }
                end = Win32Time.QueryPerformanceCounter();
                // Set only once every input has been fetched. ReduceTask writes its output here,
                // and TaskCompleted moves this file into storage.
                reduceInfo.LocalResult = MapReduceOutputFile.GetFinalFile(reduceInfo.ExecutionID);
                this.stats.TimeNet = (double)(end - begin)/fre;
            }
            
            // Any other TaskInfo type passes through with no preparation.
            return true;
        }

        /// <summary>
        /// If the inputs are not downloaded, the task will be finished on failures.
        /// </summary>
        private void InputsUnavailable(string failure) {
            // The failure record mirrors TaskFailed's: partition count 0 for a map task and a null
            // result for a reduce task, both with status FAILED.
            TaskFinish finish = null;
            logger.Info("Inputs unavailable! {0}", failure);
            if(this.taskInfo is MapTaskInfo) {
                finish = (new MapTaskFinish(taskInfo.JobID, taskInfo.ExecutionID,
                    0, TaskStatus.FAILED));
            }
            else if(this.taskInfo is ReduceTaskInfo) {
                finish = (new ReduceTaskFinish(taskInfo.JobID, taskInfo.ExecutionID, 
                    null, TaskStatus.FAILED));
            }

            finish.Failure = failure;
            this.FireTaskFinshedEvent(finish);
        }

        /// <summary>
        /// The measured time covers all of ExecuteTask, including assembly loading, input
        /// validation and Execute.
        /// </summary>
        private void StartTask() {
            long begin = 0, end = 0;

            bool sucess = true;
            Exception exception = null;

            try {
                begin = Win32Time.QueryPerformanceCounter();

                this.ExecuteTask();
            }
            catch(Exception ex) {
                sucess = false;
                exception = ex;
            }

            if(sucess) {
                end = Win32Time.QueryPerformanceCounter();
                long fre = Win32Time.QueryPerformanceFrequency();
                // The counter measures elapsed time, so TimeCPU holds seconds of elapsed time
                // spent in ExecuteTask.
                this.stats.TimeCPU = (double)(end - begin)/fre;
                // Completed is set before TaskCompleted so that the statistics attached to the
                // finish record already show it.
                this.stats.Completed = true;
                
                TaskCompleted();
            }
            else {
                TaskFailed(exception);
            }
            
        }

        /// <summary>
        /// Each user type is loaded from an assembly path, looked up by name and built with
        /// Activator. An unknown type name gives a null Type and CreateInstance throws, while a
        /// type of the wrong base class fails the cast; StartTask reports both through TaskFailed.
        /// </summary>
        private void ExecuteTask() {
            // Create the execution task instance.
            if(taskInfo is MapTaskInfo) 
            {
                MapTaskInfo mapInfo = (MapTaskInfo)taskInfo;
                Assembly assemb = Assembly.LoadFrom( mapInfo.MapAssembly );
                Type mapType = assemb.GetType( mapInfo.MapName );
                MapperBase mapper = (MapperBase)Activator.CreateInstance(mapType);

                MapTask mapTask = new MapTask( mapInfo );
                mapTask.SetMapper(mapper);
                // The combiner is optional and must also derive from ReducerBase.
                if(mapInfo.HasCombiner) {
                    Assembly combAssemb = Assembly.LoadFrom( mapInfo.CombinerAssembly );
                    Type comibnerType = combAssemb.GetType(mapInfo.CombinerName);
                    ReducerBase combiner = (ReducerBase)Activator.CreateInstance(comibnerType);
                    mapTask.SetCombiner(combiner);
                }

                // Assigned only after construction has succeeded, so a stop request made before
                // this point has nothing to act on.
                this.execTask = mapTask;
            } 
            else if(taskInfo is ReduceTaskInfo) {
                ReduceTaskInfo reduceInfo = (ReduceTaskInfo)taskInfo;
                Assembly reduceAssembly = Assembly.LoadFrom( reduceInfo.ReducerAssembly );
                Type reducerType = reduceAssembly.GetType( reduceInfo.ReducerName );
                ReducerBase reducer = (ReducerBase)Activator.CreateInstance(reducerType);

                ReduceTask reduceTask = new ReduceTask( reduceInfo );
                reduceTask.SetReducer( reducer );

                this.execTask = reduceTask;
            }
            // Must be set before Execute, because ReduceTask reads the output format from it.
            this.execTask.Context = context;
            logger.Info("\nBegin to execute task for {0}", taskInfo.ExecutionID);

            // Start execution.
            string inputFailure;
            // Both task types set their status to FAILED on invalid input. Throwing here lets
            // TaskFailed copy that status into the finish record.
            if( !this.execTask.InputIsValid( out inputFailure))  {
                throw new Exception( String.Format("Input is not valid! [Msg:{0}]", inputFailure));
            }
            // The task starts and stops the reporter itself, around its record or key loop.
            execTask.SetReporter(this.reporter);
            // Blocks the execution thread until the task finishes, stops or throws.
            execTask.Execute();
        }

        /// <summary>
        /// If the task is MAP/COMBINE, store the result files into storage system.
        /// For REDUCE task, store the final result file.
        /// </summary>
        private void TaskCompleted() {
            TaskFinish finish = null;
            if(taskInfo is MapTaskInfo) { // MAP or COMBINE
                // Store the map result. 
                logger.Info("MapTask bCompleted {0}!", taskInfo.ExecutionID);
                MapTaskInfo mapInfo = (MapTaskInfo)taskInfo;
                // One intermediate file exists per partition. With PartitionNumber 3, the files
                // for partitions 0, 1 and 2 are each moved into storage.
                int partitionNumber = mapInfo.PartitionNumber;
                MapTaskFinish mapFinish = new MapTaskFinish(mapInfo.JobID,
                    mapInfo.ExecutionID, mapInfo.PartitionNumber, TaskStatus.COMPLETED);
                mapFinish.StartPosition = mapInfo.InputStartPosition;
                mapFinish.StoppedPosition = ((MapTask)execTask).StopPosition;

                IList<string> outputFiles = new List<string>();
                for( int i = 0; i < partitionNumber; i++ ) {
                    string outputFile = MapReduceOutputFile.GetIntermediateFile(
                        mapInfo.ExecutionID, i);
                    // Store the result file in system and get a global ID for reducer to fetch
                    string globalFileId = Guid.NewGuid().ToString();
                    try {
                        globalFileId = storageClient.MoveFile(outputFile, globalFileId);
                    }
                    catch(Exception ex) {
                        // The first partition that cannot be moved sends a failed finish for the
                        // whole task, and the method returns.
                        logger.Error("Cannot move map result " + outputFile, ex);
                        MapTaskFinish failFinish = new MapTaskFinish(mapInfo.JobID,
                            mapInfo.ExecutionID, 0, TaskStatus.FAILED);
                        failFinish.Failure = ex.ToString();
                        this.FireTaskFinshedEvent(failFinish);
                        return;
                    }

                    logger.Info("MapTaskResult result:{0}, global ID: {1}", outputFile, globalFileId);
                    // Each chunk pairs a partition index with its global file ID in the finish
                    // record.
                    mapFinish.AddChunk( i, globalFileId);
                }

                // execTask was built from a MapTaskInfo in ExecuteTask, so it holds a MapTask
                // here.
                MapTask mapTask = null;
                try {
                    mapTask = (MapTask)execTask;
                } 
                catch(Exception ex) {
                    logger.Error("Impossible Errors!", ex);
                }
                if( mapTask != null ) {
                    // When the task collected partial results, the finish is flagged as partial
                    // work, and StoppedPosition shows where input reading ended.
                    if( mapTask.CollectPartialResults ) {
                        mapFinish.IsPartialWork = true;
                        mapFinish.StoppedPosition = mapTask.StopPosition;
                    }
                }

                mapFinish.Statistics = this.stats;
                finish = mapFinish;
            }
            else if(taskInfo is ReduceTaskInfo) {
                logger.Info("ReduceTask bCompleted for {0}!", taskInfo.ExecutionID);
                // store the final result
                ReduceTaskInfo reduceInfo = (ReduceTaskInfo)taskInfo;

                string globalResult = null;
                // The local result is deleted after the move only when this flag is set.
                bool delGlobal = false;
                // store the result.
                try {
                    // Store the reduce result. 
                    globalResult = Guid.NewGuid().ToString();
                    // If the move fails, the error is logged and the task is reported as failed.
                    globalResult = storageClient.MoveFile(reduceInfo.LocalResult, globalResult);
                }
                catch(Exception ex) {
                    logger.Error("\nCannot move chunk for " + reduceInfo.LocalResult, ex);
                    ReduceTaskFinish failFinish = new ReduceTaskFinish(reduceInfo.JobID,
                        reduceInfo.ExecutionID, null, TaskStatus.FAILED);
                    failFinish.Failure = ex.ToString();
                    this.FireTaskFinshedEvent(failFinish);
                    return;
                }

                if(delGlobal) {
                    try {
                        File.Delete(reduceInfo.LocalResult);
                    }
                    catch(Exception ex) {
                        logger.Error("Cannot remove local result file after reduce. " + 
                            reduceInfo.LocalResult, ex);
                    }
                }

                logger.Info("\nReduceTaskcompletedd, globalResult {0}", globalResult);
                ReduceTaskFinish reduceFinish = new ReduceTaskFinish(reduceInfo.JobID,
                    reduceInfo.ExecutionID, globalResult, TaskStatus.COMPLETED);
                
                // Lists the local input files that were fetched for this reduce.
                reduceFinish.LocalFiles = reduceInfo.GetLocalFiles();
                reduceFinish.Statistics = this.stats;

                ReduceTask reduceTask = null;
                try {
                    reduceTask = (ReduceTask)execTask;
                } 
                catch(Exception ex) {
                    logger.Error("Impossible Errors!", ex);
                }
                if( reduceTask != null ) {
                    if( reduceTask.CollectPartialResults ) {
                        reduceFinish.IsPartialWork = true;
                    }
                    // Every input file ID is reported with start position 0.
                    reduceFinish.StartPositions = new Dictionary<string,long> ();
                    foreach( KeyValuePair<string, string> entry in reduceInfo.InputFiles ) {
                        reduceFinish.StartPositions.Add(entry.Key, 0);
                    }
                    // Keyed by global file ID, as built at the end of ReduceTask.Execute. It is
                    // null if Execute returned early.
                    reduceFinish.StopPositions = reduceTask.StopPositions;
                }

                finish = reduceFinish;
                logger.Info("ReduceTask Completed, global result: {0}", globalResult);
            }

            this.FireTaskFinshedEvent(finish);
        }

        /// <summary>
        /// Status defaults to FAILED but takes the exec task's own status when one exists. This is
        /// ERROR after a MapTask exception, or FAILED after invalid input.
        /// </summary>
        private void TaskFailed(Exception ex) {
            TaskStatus status = TaskStatus.FAILED;
            TaskFinish finish = null;

            if( this.execTask != null ) {
                status = this.execTask.Status;
            }
            string execID = (taskInfo != null) ? taskInfo.TaskID : "<NULL>";
            // Only the message and type are logged, because null is passed as the exception
            // object.
            this.logger.Error(String.Format("MapReduceExecutor: Task failed! - [Id:{2}] - [Msg:{0}, Type:{1}]",
                                                ex.Message, ex.GetType().FullName, taskInfo.TaskID), null);

            if(this.taskInfo is MapTaskInfo) {
                MapTaskInfo mapInfo = (MapTaskInfo)taskInfo;
                MapTaskFinish mapFinish = new MapTaskFinish(mapInfo.JobID,
                    mapInfo.ExecutionID, 0, status);
                mapFinish.Failure = ex.ToString();

                finish = mapFinish;
            }
            else if(taskInfo is ReduceTaskInfo) {
                ReduceTaskInfo reduceInfo = (ReduceTaskInfo)taskInfo;
                ReduceTaskFinish reduceFinish = new ReduceTaskFinish(reduceInfo.JobID,
                       reduceInfo.ExecutionID, null , status);
                reduceFinish.Failure = ex.ToString();

                finish = reduceFinish;
            }
            this.FireTaskFinshedEvent(finish);
        }

        /// <summary>
        /// With no subscriber the outcome is dropped. Otherwise handlers run synchronously on the
        /// calling thread.
        /// </summary>
        private void FireTaskFinshedEvent(TaskFinish finish) {
            if( TaskFinished != null ) {
                TaskFinishEventArgs args = new TaskFinishEventArgs( finish );
                TaskFinished(this, args);
            }
        }
        #endregion
        
    }//-- End of Executor
}
