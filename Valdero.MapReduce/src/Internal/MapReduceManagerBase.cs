/*
 * Drives a MapReduce job from the submitting side. Initialize must run first, because it prepares
 * the shared MapReduce settings group and the storage client that uploads and downloads rely on.
 * UploadInputFiles sends workspace files to storage and records each one as shared file data.
 * CreateJobInfo then lists those files as the job's initial files, next to the mapper, reducer and
 * combiner types and the settings. When the job ends, OnJobFailed or OnJobCompleted marks the
 * manager stopped, can download the reduce outputs through DownloadOutputFiles, and raises the
 * finishing events with the elapsed time and any errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Valdero.Data.Entity;
using Valdero.Entity;

namespace Valdero.MapReduce.Internal
{
    using Valdero.MapReduce.Protocol;

    /// <summary>
    /// Provides the base implemenation to control the MapReduce execution
    /// from the submitter side. It controls the mapper, reducer and combiner
    /// implementations.
    /// </summary>
    /// <typeparam name="M">The mapper type.</typeparam>
    /// <typeparam name="R">The reducer type.</typeparam>
    /// <typeparam name="C">The combiner type.</typeparam>
    public abstract class MapReduceManagerBase<M, R, C> :
        ApplicationManagerBase, IAutoApplicationManager
        where M : MapperBase
        where R : ReducerBase
        where C : ReducerBase
    {
        #region Protected Fields
        /// <summary>
        /// Created by the subclass in InitializeStorageClient. Both uploading and downloading call
        /// it, so it must be set before either runs.
        /// </summary>
        protected Protocol.IStorageClient storageClient = null;
        /// <summary>
        /// Set by InitConfiguration to the configuration's MapReduce group. CreateJobInfo,
        /// UploadInputFiles and the job-end handlers read their settings from it.
        /// </summary>
        protected PropertyGroup mapReduceSetup = null;
        #endregion

        #region Protected Methods

        /// <summary>
        /// Initialize the proper storage client for uploading input files and
        /// downloading output files.
        /// </summary>
        protected abstract void InitializeStorageClient();
        #endregion

        public override string SchedulerService
        {
            get
            {
                // Identifies the scheduler service by its id constant.
                return Constants.CloudScheduler;
            }
        }

        #region Overrides of ApplicationManagerBase
        /// <summary>
        /// Set to true by StopApplication and by both job-end handlers; this class only sets it.
        /// </summary>
        protected bool bStop = false;

        /// <summary>
        /// Initialize the manager according to the configuration object.
        /// </summary>
        public override void Initialize()
        {
            // A null configuration throws InvalidOperationException before any step runs.
            // Otherwise the base setup, the MapReduce settings and the storage client are prepared
            // in that order, so settings exist before anything reads them.
            if (null != this.configuration)
            {
                base.Initialize();
                this.InitConfiguration();
                this.InitializeStorageClient();
            }
            else
            {
                throw new InvalidOperationException(
                    "The initialization failed because of the 'null' "
                    + "configuration object");
            }
        }

        public override void StopApplication()
        {
            bStop = true;
        }

        protected override void Shutdown()
        {}
        #endregion

        #region Class Constructor
        /// <summary>
        /// Initialize the execution controller.
        /// </summary>
        public MapReduceManagerBase()
        {}
        #endregion

        #region Protected Callback Methods
        /// <summary>
        /// Initialize the internal configuration object that is specific to 
        /// MapReduce implementation. This method is a call-back method to
        /// be override by the child class.
        /// </summary>
        protected virtual void InitConfiguration()
        {
            // An existing group is used as it is, with no keys added or checked. Only a missing
            // group gets the defaults below.
            this.mapReduceSetup =
                this.configuration["MapReduce"];
            if(null == this.mapReduceSetup)
            {
                // The new group is stored first and then read back, so the field refers to what
                // the configuration holds. These defaults differ from MapReduceApplicationBase:
                // one partition, no combiner and "Execution.log" as the log file.
                this.configuration["MapReduce"] = 
                    new PropertyGroup("MapReduce");
                this.mapReduceSetup = this.configuration["MapReduce"];
                this.mapReduceSetup.Add(
                    new Property("LogFile", "Execution.log"));
                this.mapReduceSetup.Add(
                    new Property("SynchReduce", true));
                this.mapReduceSetup.Add(
                    new Property("UseCombiner", false));
                // The job-end handlers read this key, which MapReduceApplicationBase also writes.
                this.mapReduceSetup.Add(
                    new Property("FetchResults", true));
                this.mapReduceSetup.Add(
                    new Property("IsInputReady", false));
                this.mapReduceSetup.Add(
                    new Property("Partitions", 1));
                this.mapReduceSetup.Add(
                    new Property("Attempts", 3));
            }
            else
            {}
        }

        /// <summary>
        /// Rrepare the sub task information that can be submited to the remote.
        /// </summary>
        /// <returns>The job configuration.</returns>
        protected virtual JobInfo CreateJobInfo()
        {
            // M and R are created only to ask for their key and value types.
            // Activator.CreateInstance needs a public parameterless constructor on each type and
            // throws without one.
            M mapper = Activator.CreateInstance<M>();
            R reducer = Activator.CreateInstance<R>();

            JobInfo jobInfo = new JobInfo();
            jobInfo.JobName = this.applicationData.DisplayName;
            jobInfo.MapperName = typeof(M).FullName;
            // Only the assembly's file name is kept, without its directory.
            jobInfo.MapperAssembly =
                Path.GetFileName(typeof(M).Assembly.Location);
            jobInfo.MapKeyType = mapper.GetKeyType();
            jobInfo.MapValueType = mapper.GetValueType();
            jobInfo.ReducerName = typeof(R).FullName;
            jobInfo.ReducerAssembly =
                Path.GetFileName(typeof(R).Assembly.Location);
            jobInfo.ReduceKeyType = reducer.GetKeyType();
            jobInfo.ReduceValueType = reducer.GetValueType();
            // The combiner's name and assembly are filled in below even when UseCombiner is false.
            jobInfo.UseCombiner = this.mapReduceSetup.GetBoolean("UseCombiner");
            jobInfo.CombinerName = typeof(C).FullName;
            jobInfo.CombinerAssembly =
                Path.GetFileName(typeof(C).Assembly.Location);
            jobInfo.Attempts = this.mapReduceSetup.GetInt32("Attempts");
            jobInfo.NumPartition = this.mapReduceSetup.GetInt32("Partitions");
            jobInfo.SynchReduce =
                this.mapReduceSetup.GetBoolean("SynchReduce");

            // Lists every shared file recorded so far, including inputs added by UploadInputFiles.
            // Inputs are listed only if the upload ran before this call.
            foreach(FileData data in this.applicationData.SharedFiles)
            {
                jobInfo.InitialFiles.Add(data.Path);
            }

            Type[] types = null;

            // The combiner is added only when it is a different type from the reducer. With R and
            // C the same, types is {M, R}; otherwise it is {M, R, C}.
            if (typeof(R) == typeof(C))
            {
                types = new Type[2];
            }
            else
            {
                types = new Type[3];
                types[2] = typeof(C);
            }
            types[0] = typeof(M);
            types[1] = typeof(R);

            IList<Assembly> deps = ReflectionUtil.DetectDependencies(types);
            // DepModules stays unset when dependency detection returns null or an empty list.
            if ((null != deps) && (deps.Count > 0))
            {
                jobInfo.DepModules = ReflectionUtil.WrapDependencies(deps);
            }

            jobInfo.UserCredentials = this.applicationData.UserCredential;
            // UserParameters carries the whole MapReduce group as the configuration holds it at
            // this moment.
            PropertyGroup mapReduceSetup =
                this.configuration["MapReduce"];
            jobInfo.UserParameters = mapReduceSetup;

            return jobInfo;
        }

        /// <summary>
        /// Upload the files under the workspace directory of the configuration
        /// to remote asynchronously.
        /// </summary>
        /// <param name="target">The target name.</param>
        protected virtual void UploadInputFiles(string target)
        {           
            // Only files directly in the workspace directory are considered, not those in
            // subfolders. An Input group with a non-empty Filter narrows them by that search
            // pattern, for example "*.txt".
            DirectoryInfo workspace =
                new DirectoryInfo(this.configuration.Workspace);
            // Filter out only the input files
            PropertyGroup inputFilter =
                this.mapReduceSetup.GetGroup("Input");
            FileInfo[] infos = null;
            if(null != inputFilter)
            {
                string filter = inputFilter["Filter"];
                if(!String.IsNullOrEmpty(filter))
                {
                    infos = workspace.GetFiles(filter);
                }
                else
                {
                    infos = workspace.GetFiles();
                }
            }
            else
            {
                infos = workspace.GetFiles();
            }

            // If no file matches, this throws before anything is uploaded.
            if (infos.Length == 0)
            {
                throw new InvalidDataException(
                    "Cannot find any source files to upload!");
            }
            foreach (FileInfo info in infos)
            {
                // A fresh Guid names each upload, so the same local file uploaded twice gets two
                // distinct ids. The mount string returned by the storage client is what gets
                // recorded.
                string fileid = Guid.NewGuid().ToString();
                string mount = storageClient.UploadFile(
                    info.FullName, fileid, target);

                FileData data = new FileData(
                    this.applicationData.Id, mount,
                    FileDataType.FileInput);
                // Each upload is recorded as shared input data under the application's id, which
                // CreateJobInfo later reads.
                this.applicationData.SharedFiles.Add(data);
            }
        }

        /// <summary>
        /// Download the output files from the remote locations.
        /// </summary>
        /// <param name="results">The task results.</param>
        /// <returns>The array of local output files.</returns>
        protected virtual IList<string> DownloadOutputFiles(
            ReduceTaskResult[] results, out Exception exception)
        {
            // Collects every download problem into one composite. It is returned through exception
            // only when it holds at least one entry; otherwise exception is null.
            CompositeException error = new CompositeException(
                "Some error occurred downloading output files.");

            List<string> outfiles = new List<string>();
            // Outputs go to an "output" folder under the workspace, which is created when absent.
            // Each file is saved under its FileID.
            string local = Path.Combine(
                this.configuration.Workspace, "output");
            if(!Directory.Exists(local))
            {
                Directory.CreateDirectory(local);
            }
            DirectoryInfo localDir = new DirectoryInfo(local);

            for (int i = 0; i < results.Length; i++)
            {
                // -1 means nothing was downloaded. A negative size returned by DownloadFile counts
                // as a failure; zero or more counts as success and adds the path.
                long size = -1;
                ReduceTaskResult result = results[i];
                if (null != result)
                {
                    // A result with a null FileID or Location is passed over, with no file, log
                    // line or error entry.
                    if((null != result.FileID) && (null != result.Location))
                    {
                        string file = Path.Combine(
                            localDir.FullName, result.FileID);
                        try
                        {
                            size = storageClient.DownloadFile(
                            result.FileID, file, result.Location);
                            if (size >= 0)
                            {
                                outfiles.Add(file);
                            }

                            if (size < 0)
                            {
                                string pattern = "Cannot download ouput file [Partition:{3}, " +
                                    "FileID:{0}, Location:{1}, " +
                                    "TaskStatus:{2}].";
                                string msg = string.Format(pattern,
                                    (result.FileID == null) ? "<NULL>" : result.FileID,
                                    (result.Location == null) ? "<NULL>" : result.Location,
                                    result.Status,
                                    result.Partition);

                                logger.Warn(String.Format("MapReduceManager: {0}. Size negative.", msg), null);
                                error.Exceptions.Add(new Exception(msg));
                            }
                            else
                            {
                                string pattern = "MapReduceManager: Download successful! [Partition:{3}, "
                                    + "FileID:{0}, Location:{1}, TaskStatus:{2}].";
                                logger.Info(pattern,
                                    (result.FileID == null) ? "<NULL>" : result.FileID,
                                    (result.Location == null) ? "<NULL>" : result.Location,
                                    result.Status,
                                    result.Partition);
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception from DownloadFile is logged and recorded together with
                            // the partition, and the loop goes on with the next result.
                            String msgPattern = "Cannot download ouput file [Partition:{3}, " +
                                "FileID:{0}, Location:{1}, TaskStatus:{2}].";
                            String msg = String.Format(msgPattern,
                                (result.FileID == null) ? "<NULL>" : result.FileID,
                                (result.Location == null) ? "<NULL>" : result.Location,
                                result.Status,
                                result.Partition);

                            logger.Error(
                                String.Format(
                                "MapReduceManager: {0}  [Msg:{1}, Type:{2}].", msg, ex.Message, ex.GetType().FullName), ex);

                            error.Exceptions.Add(new Exception(msg, ex));
                        }
                    }
                }
                else
                {
                    // A null result is recorded under its array index i, because there is no
                    // result to supply a partition number.
                    String msg = String.Format("MapReduceManager: No information! [Partition: {0}] File information is <NULL>.", i);
                    logger.Error(msg, null);
                    error.Exceptions.Add(new Exception(msg));
                }
            }

            // Example: with three results where one is null and two download, outfiles holds two
            // paths, the log reads "Downloaded [2/3]", and exception is the composite with one
            // entry.
            exception = (error.Exceptions.Count > 0) ? error : null;

            logger.Info(
                "MapReduceManager: Downloaded [{0}/{1}] Files.",
                outfiles.Count, results.Length);

            return outfiles;
        }

        /// <summary>
        /// Handles the MapReduce job failure. Application manager will call
        /// this method to notify the job failure in case there is any.
        /// </summary>
        /// <param name="result">The result of the failed job.</param>
        protected void OnJobFailed(JobResult result)
        {
            logger.Info("MapReduceManager: MapReduce Job Failed! " +
                    "[JobID:{0}, Status: {1}]", result.JobID, result.Status);
            
            this.bStop = true;

            IList<string> outfiles = null;

            // When FetchResults is false, no download is attempted and outfiles stays null in the
            // event arguments.
            bool isfetch =
                this.mapReduceSetup.GetBoolean("FetchResults");

            Exception error = null;
            ApplicationEventArgs args = null;

            if (isfetch)
            {
                outfiles = this.DownloadOutputFiles(
                    result.Results, out error);
            }

            // Elapsed time runs from the application's creation time to the current local time.
            TimeSpan elapsed = DateTime.Now.Subtract(
                this.applicationData.CreatedDateTime);

            // With no download error, the job's own error is passed on as it is. Otherwise the
            // job's error and the download composite are both wrapped in a new composite.
            if(null == error)
            {
                args = new ApplicationEventArgs(
                    elapsed, result.Error, outfiles);
            }
            else
            {
                CompositeException ce = new CompositeException(
                    "Multiple error on Job Failure");
                ce.Exceptions.Add(result.Error);
                ce.Exceptions.Add(error);
                args = new ApplicationEventArgs(
                    elapsed, ce, outfiles);
            }

            // The application ends on this one event; the error travels in the arguments.
            this.FireApplicationFinished(args);
        }

        /// <summary>
        /// Handles the event that the MapReduce job finishes smoothly.
        /// </summary>
        /// <param name="result">The result of the completed job.</param>
        protected void OnJobCompleted(JobResult result)
        {
            logger.Info(
                "MapReduceManager: MapReduce Job Completed! [JobID:{0}]", result.JobID);

            // The settings group read below must have been set by Initialize; with a null group
            // this line throws.
            this.bStop = true;

            IList<string> outfiles = null;
            Exception exception = null;
            bool isfetch =
                this.mapReduceSetup.GetBoolean("FetchResults");
            if (isfetch)
            {
                outfiles = this.DownloadOutputFiles(
                    result.Results, out exception);
            }

            TimeSpan elapsed = DateTime.Now.Subtract(
                this.applicationData.CreatedDateTime);
            // A download error raises ApplicationError first. ApplicationFinished is then raised
            // in every case with a null error, so listeners see both events when downloads fail.
            if (null != exception)
            {
                this.FireApplicationError(
                    new ApplicationEventArgs(elapsed, exception, outfiles));
            }
            ApplicationEventArgs args =
                new ApplicationEventArgs(elapsed, null, outfiles);
            this.FireApplicationFinished(args);
        }
        #endregion
    }
}
