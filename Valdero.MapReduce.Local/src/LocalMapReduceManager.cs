/*
 * Runs a whole MapReduce job inside the current process, using a directory-backed storage client
 * and a scratch folder per task. SubmitApplication optionally uploads inputs, builds one map task
 * per input file and one reduce task per partition, runs every map task and then every reduce task
 * in sequence, and reports the job result. Map outputs reach reduce tasks through storage: each
 * intermediate file is uploaded under a fresh ID and recorded on the reduce task for its
 * partition. The execution root set by InitExecution is shared by GetTaskRoot and CleanExecution,
 * and each task temporarily changes the process-wide current directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Valdero.Entity;
using Valdero.MapReduce.Common;
using Valdero.MapReduce.Execution;
using Valdero.MapReduce.Internal;
using Valdero.MapReduce.Protocol;

namespace Valdero.MapReduce.Local
{
    public class LocalMapReduceManager<M, R, C> : MapReduceManagerBase<M, R, C>
        where M : MapperBase
        where R : ReducerBase
        where C : ReducerBase
    {
        /// <summary>
        /// Scratch folder holding the task directories; set by InitExecution and deleted as a whole
        /// by CleanExecution.
        /// </summary>
        private String executionRoot;

        protected override void InitializeStorageClient()
        {
            PropertyGroup grp = ((ConfigurationBase) base.configuration)["MapReduce"];
            String StorageRoot = grp["StorageRoot"];
            // A missing or empty StorageRoot falls back to the workspace: for a workspace W the
            // root becomes W/StorageRoot.
            if (StorageRoot != null)
            {
                if (StorageRoot == String.Empty)
                {
                    StorageRoot = Path.Combine(configuration.Workspace, "StorageRoot");
                }
            }
            else
            {
                StorageRoot = Path.Combine(configuration.Workspace, "StorageRoot");
            }
            storageClient = new LocalClient(StorageRoot);
        }

        /// <summary>
        /// Runs the whole job synchronously; a task error is logged and then fails the job, so no
        /// partial result is reported as complete.
        /// </summary>
        public override void SubmitApplication()
        {
            LocalJob job = null;
            try
            {
                // The upload happens before CreateJobInfo so that the job info is built from the
                // uploaded input list.
                bool inputReady = mapReduceSetup.GetBoolean("IsInputReady");
                if (!inputReady)
                {
                    // Upload input files to storage and updata jobInfo initial input files
                    UploadInputFiles(null);
                }
                JobInfo info = CreateJobInfo();
                PropertyGroup userParams = info.UserParameters;
                // Initialize MapReduce job.
                job = CreateJob(info);
                Valdero.Entity.ApplicationManagerBase.logger.Info("MapReduce job initialized: [Id: {2}, M:{0}, R:{1}].",
                    job.MapTasks.Count, job.ReduceTasks.Count, job.JobID);
                Valdero.Entity.ApplicationManagerBase.logger.Info("Initializing execution environment.");
                // InitExecution must precede both phases, because GetTaskRoot builds every task
                // folder under the execution root it sets.
                InitExecution();
                // Execution Map
                Valdero.Entity.ApplicationManagerBase.logger.Info("Starting Map Phase...");
                ExecuteMapPhase(job);
                //Execution Reduce
                Valdero.Entity.ApplicationManagerBase.logger.Info("Starting Reduce Phase...");
                ExecuteReducePhase(job);
                //Store the resulting outputs 
                string[] outputs = new string[job.Outputs.Count];
                // Outputs hold storage names rather than scratch paths, so they stay valid after
                // the execution root is deleted.
                job.Outputs.CopyTo(outputs, 0);
                // cleaning execution envirnment
                CleanExecution();
                //description of result of reduce tasks
                ReduceTaskResult[] results = new ReduceTaskResult[job.ReduceTasks.Count];
                // Relies on the reduce dictionary keys being exactly 0..NumPartition-1, as
                // CreateJob builds them; a task whose output was not stored is reported as Failed.
                for (int i = 0; i < results.Length; i++)
                {
                    ReduceTaskInfo reduceTask = job.ReduceTasks[i];
                    // Results are placed by partition number, so results[p] describes the reduce
                    // task of partition p.
                    results[reduceTask.ParID] = new ReduceTaskResult(reduceTask.ParID,
                        reduceTask.Completed ? TaskStatus.Completed : TaskStatus.Failed,
                        reduceTask.TaskID, reduceTask.Result, reduceTask.Executor);
                }
                //description of the job result
                JobResult result = new JobResult(job.JobID, JobStatus.Completed, results, null);
                //send information back to the application that the job has completed.
                OnJobCompleted(result);
            }
            catch (Exception e)
            {
                // On any failure no per-task results are reported, and the job ID is null when the
                // error came before CreateJob returned.
                ReduceTaskResult[] results = new ReduceTaskResult[0];
                JobResult result = new JobResult((job == null ? null : job.JobID), JobStatus.Failed, results, e);
                base.OnJobFailed(result);
            }
        }

        /// <summary>
        /// Creates a new <see cref="LocalJob"/> from the received <see cref="JobInfo"/>
        /// </summary>
        /// <param name="info">MapReduce job information</param>
        /// <returns>Create mapreduce job</returns>
        private LocalJob CreateJob(JobInfo info)
        {
            // Job and task IDs are fresh GUIDs; a map task ID keys MapTasks and also names that
            // task's scratch folder.
            String jobID = Guid.NewGuid().ToString();
            LocalJob job = new LocalJob(jobID, info);
            //Generate Map tasks by provided input files
            foreach (String file in info.InitialFiles)
            {
                String taskId = Guid.NewGuid().ToString();
                MapTaskInfo task = new MapTaskInfo(jobID, taskId, file, info.NumPartition, info.DepModules,
                    info.MapperName, info.MapperAssembly, info.MapKeyType, info.MapValueType,
                    info.ReduceKeyType, info.ReduceValueType, info.CombinerName, info.CombinerAssembly);
                job.MapTasks.Add(taskId, task);
            }
            //Genenrate Reduce tasks
            for (int i = 0; i < info.NumPartition; i++)
            {
                // Reduce tasks are keyed by the partition numbers map outputs are routed by; with
                // NumPartition 3, keys 0, 1 and 2 each get one task.
                String taskId = Guid.NewGuid().ToString();
                ReduceTaskInfo task = new ReduceTaskInfo(jobID, taskId, i, info.DepModules,
                    info.ReducerName, info.ReducerAssembly, info.ReduceKeyType, info.ReduceValueType);
                job.ReduceTasks.Add(i, task);
            }
            return job;
        }

        /// <summary>
        /// Execute all map tasks of the job and stores the results at the reduce tasks.  
        /// </summary>
        /// <param name="job">The job which wants to be executed.</param>
        protected void ExecuteMapPhase(LocalJob job)
        {
            string outputServer = null;
            String cwd = Environment.CurrentDirectory;
            foreach (MapTaskInfo task in job.MapTasks.Values)
            {
                try
                {
                    // Each map task works in its own folder under the execution root, and its
                    // input is downloaded there under its file ID.
                    String localDir = GetTaskRoot(task.TaskID);
                    String localInput = Path.Combine(localDir, task.InputFile);
                    String inputServer = GetInputServer(task.TaskID);
                    long length = storageClient.DownloadFile(task.InputFile, localInput, inputServer);
                    // An empty download is only logged; the task still runs on the empty file.
                    if (length == 0)
                    {
                        Valdero.Entity.ApplicationManagerBase.logger.Warn(
                            string.Format("Error: [Map:{0}, {1}] <== Storage.", task.TaskID, localInput));
                    }
                    // The engine writes and finds its outputs in the current directory, so the task
                    // runs with localDir as the current directory, where they are uploaded from.
                    Environment.CurrentDirectory = localDir;
                    // Runs the mapper type M with combiner type C; the returned names are relative
                    // to localDir.
                    IList<String> outputs = LocalEngine.ExecuteMapTask(task.TaskID, localInput, job.Info.NumPartition,
                        typeof(M), typeof(C), mapReduceSetup);
                    // Restored right after the call so the uploads and later tasks run from the
                    // original directory.
                    Environment.CurrentDirectory = cwd;
                    // Upload map outputs
                    foreach (String output in outputs)
                    {
                        string localOutput = Path.Combine(localDir, output);
                        // Each intermediate file gets a new storage ID, so outputs of different
                        // map tasks for one partition never share a name.
                        string fileID = Guid.NewGuid().ToString();
                        // The partition is recovered from the output file name, which ties each
                        // map output to the reduce task keyed by that number.
                        int part = MapReduceOutputFile.GetPartition(output);
                        outputServer = GetOutputServer(task.TaskID, part);
                        fileID = storageClient.UploadFile(localOutput, fileID, outputServer);
                        // A failed upload is logged and skipped, so that partition's reducer runs
                        // without this task's data.
                        if (fileID == null)
                        {
                            Valdero.Entity.ApplicationManagerBase.logger.Warn(
                                string.Format("Error: [Map:{0}, {1}] ==> Storage.", task.TaskID, output));
                        }
                        else
                        {
                            ReduceTaskInfo reducer = job.ReduceTasks[part];
                            reducer.AddInput(fileID, outputServer);
                        }
                    }
                    // The task folder is deleted only on success; after an error it stays behind.
                    Directory.Delete(localDir, true);
                }
                catch (Exception e)
                {
                    // Restores the directory, logs and rethrows, so one failed map task fails the
                    // whole job in SubmitApplication.
                    Environment.CurrentDirectory = cwd;
                    Valdero.Entity.ApplicationManagerBase.logger.Error(
                        string.Format("Error: [Map:{0}, Msg:{1}, Type:{2}]", task.TaskID, e.Message, e.GetType().FullName), e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Executes all the reduce tasks and produces the final outputs.
        /// </summary>
        /// <param name="job">MapReduce job</param>
        protected void ExecuteReducePhase(LocalJob job)
        {
            String outputServer = "localhost";
            String cwd = Environment.CurrentDirectory;
            // Reduce tasks run one at a time, and only after every map task has stored its
            // outputs.
            foreach (ReduceTaskInfo task in job.ReduceTasks.Values)
            {
                try
                {
                    List<String> localInputs = new List<string>();
                    String localDir = GetTaskRoot(task.TaskID);
                    //Download inputs; a partition no map task wrote to has none and gives an empty output
                    foreach (KeyValuePair<String, String> input in task.InputFiles ?? new Dictionary<String, String>())
                    {
                        // Inputs are keyed by storage file ID with the server as value, and each
                        // is downloaded into the task folder under that ID.
                        String localInput = Path.Combine(localDir, input.Key);
                        long length = storageClient.DownloadFile(input.Key, localInput, input.Value);
                        // Unlike in the map phase, an empty download is both logged and left out
                        // of the merge.
                        if (length == 0)
                        {
                            Valdero.Entity.ApplicationManagerBase.logger.Warn(
                                String.Format("Error: [Reduce:{0}, {1}] <== Storage.", task.TaskID, input.Key));
                        }
                        else
                        {
                            localInputs.Add(localInput);
                        }
                    }
                    Environment.CurrentDirectory = localDir;
                    // The returned name is the task ID, which serves as the local output file name
                    // and as its storage ID on upload.
                    String localOutput = LocalEngine.ExecuteReduceTask(task.TaskID, localInputs, typeof(R),mapReduceSetup);
                    Environment.CurrentDirectory = cwd;
                    //Store the output file in storage.
                    outputServer = GetOutputServer(task.TaskID);
                    String localOutputFile = Path.Combine(localDir, localOutput);
                    string outputFile = storageClient.UploadFile(localOutputFile, localOutput, outputServer);
                    if (outputFile == null)
                    {
                        Valdero.Entity.ApplicationManagerBase.logger.Warn(
                            String.Format("Error: [Reduce:{0}, {1}] ==> Storage.", task.TaskID, localOutput));
                    }
                    else
                    {
                        // Records the stored output on the task and adds its name to the job
                        // outputs that SubmitApplication reports.
                        task.SetFinish(localOutput, outputServer);
                        job.Outputs.Add(localOutput);
                    }
                    // The reduce folder is likewise removed only when no exception occurred.
                    Directory.Delete(localDir, true);
                }
                catch (Exception e)
                {
                    Environment.CurrentDirectory = cwd;
                    Valdero.Entity.ApplicationManagerBase.logger.Error(
                        String.Format("Error: [Reduce:{0}, Msg:{1}, Type:{2}]", task.TaskID, e.Message, e.GetType().FullName), e);
                    throw;
                }
            }
        }

        private void InitExecution()
        {
            executionRoot = mapReduceSetup["ExecutionRoot"];
            // A missing or empty ExecutionRoot setting falls back to W/ExecutionRoot for workspace
            // W.
            if (String.IsNullOrEmpty(executionRoot))
            {
                executionRoot = Path.Combine(configuration.Workspace, "ExecutionRoot");
            }
            if (!Directory.Exists(executionRoot))
            {
                Directory.CreateDirectory(executionRoot);
            }
        }

        private String GetTaskRoot(String taskID)
        {
            // Resolved to a full path while the original current directory is in effect, so the
            // folder stays the same after the task switches into it, even if executionRoot is
            // relative.
            String taskdir = Path.GetFullPath(Path.Combine(executionRoot, taskID));
            if (!Directory.Exists(taskdir))
            {
                Directory.CreateDirectory(taskdir);
            }
            return taskdir;
        }

        private void CleanExecution()
        {
            try
            {
                // Deletes the execution root with everything left under it; a failure here is
                // logged and does not fail the job.
                Directory.Delete(executionRoot, true);
            }
            catch (Exception e)
            {
                 Valdero.Entity.ApplicationManagerBase.logger.Error(
                    String.Format("Cannot delete execution directory: {0} [Msg: {1}, Type: {2}].", executionRoot,
                        e.Message, e.GetType().FullName), e);
            }
        }

        /// <summary>
        /// Always localhost, the only location LocalClient.QueryLocation reports; LocalClient
        /// ignores the server argument in any case.
        /// </summary>
        private String GetInputServer(String taskID)
        {
            return "localhost";
        }

        private String GetOutputServer(String taskID)
        {
            return "localhost";
        }

        /// <summary>
        /// The partition overload likewise ignores its arguments.
        /// </summary>
        private String GetOutputServer(String taskID, int partition)
        {
            return "localhost";
        }
    }
}
