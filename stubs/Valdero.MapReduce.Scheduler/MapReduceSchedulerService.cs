// STAND-IN: the MapReduce scheduler, the platform server that MapReduceManager (007) submits its
// jobs to and that commands the workers' MapReduceExecutorService (009), is not part of this
// source. This service does its part from its callers' messages: it keeps the manager's uploads in
// its own SimFTP server, makes one map task per input and one reduce task per partition, sends
// them to the executors the membership catalogue knows, retries failed attempts, pulls the reduce
// outputs into its server for the manager to download, and answers the manager's queries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Valdero.Entity;
using Valdero.MapReduce.Protocol;
using Valdero.MapReduce.SimFTP;
using Valdero.Runtime;

namespace Valdero.MapReduce.Scheduler
{
    /// <summary>
    /// The scheduler of MapReduce jobs, hosted on the master as MapReduceScheduler. Messages are
    /// answered at once; the tasks are dispatched and their reports handled on the service's thread.
    /// </summary>
    public class MapReduceSchedulerService : ServiceBase
    {
        private readonly Dictionary<string, Job> jobs = new Dictionary<string, Job>();
        private readonly Queue<object> work = new Queue<object>();
        private readonly AutoResetEvent workAdded = new AutoResetEvent(false);
        private volatile bool stopping;
        private Server storageServer;
        private GeneralFTPClient storageClient;
        private int nextExecutor;

        /// <summary>
        /// Gets or sets the home folder of the scheduler's SimFTP server (required; wiped at start):
        /// it keeps the uploaded inputs and the jobs' outputs.
        /// </summary>
        public string Directory { get; set; }

        /// <summary>
        /// Answers the manager (submission, query, abort, SimFTP transfers) and takes the executors'
        /// reports.
        /// </summary>
        public override Message HandleMessage(Message input)
        {
            Message reply = base.HandleMessage(input);
            if (reply != null)
            {
                return reply;
            }
            if (input is SimFTPMessage)
            {
                return (Message)storageServer.ProcessCommand((SimFTPMessage)input)
                    ?? new ErrorMessage(Name, input.SourceService, "Unknown SimFTP command.");
            }
            if (input is JobSubmissionMessage)
            {
                Job job = new Job(Guid.NewGuid().ToString("N"), ((JobSubmissionMessage)input).Job);
                lock (jobs)
                {
                    jobs.Add(job.Id, job);
                }
                Enqueue(job);
                return new JobSubmissionReplyMessage(job.Id);
            }
            if (input is ExecManagerReportMessage)
            {
                TaskFinish[] finishes = ((ExecManagerReportMessage)input).CompletedTasks;
                foreach (TaskFinish finish in finishes ?? new TaskFinish[0])
                {
                    Enqueue(finish);
                }
                return new EmptyMessage();
            }
            if (input is JobQueryMessage)
            {
                return Describe(((JobQueryMessage)input).JobID);
            }
            if (input is JobAbortMessage)
            {
                Job job = Find(((JobAbortMessage)input).JobID);
                if (job != null)
                {
                    lock (jobs)
                    {
                        if (!job.IsFinished)
                        {
                            job.Status = JobStatus.Aborted;
                        }
                    }
                    Enqueue(job);
                }
                return Describe(((JobAbortMessage)input).JobID);
            }
            if (input is FilesNotifyMessage)
            {
                return new FilesReplyMessage(true);
            }
            return null;
        }

        protected override bool DoStart()
        {
            storageServer = new Server(Dns.GetHostName(), Directory, null, null, true);
            storageClient = new GeneralFTPClient(Container.NodeInfo.Uri, Name, Protocol.Constants.CloudExecutor);
            stopping = false;
            Thread thread = new Thread(Run);
            thread.Name = Name;
            thread.IsBackground = true;
            thread.Start();
            return true;
        }

        protected override bool DoStop()
        {
            stopping = true;
            workAdded.Set();
            return true;
        }

        protected override bool DoPause()
        {
            return false;
        }

        protected override bool DoContinue()
        {
            return false;
        }

        private void Enqueue(object item)
        {
            lock (work)
            {
                work.Enqueue(item);
            }
            workAdded.Set();
        }

        private Job Find(string jobId)
        {
            lock (jobs)
            {
                Job job;
                return jobId != null && jobs.TryGetValue(jobId, out job) ? job : null;
            }
        }

        /// <summary>
        /// A running or unknown job answers its status; a finished one its result and statistics.
        /// </summary>
        private Message Describe(string jobId)
        {
            Job job = Find(jobId);
            lock (jobs)
            {
                if (job == null || !job.IsFinished)
                {
                    JobStatusMessage status = new JobStatusMessage(jobId);
                    status.Status = job == null ? JobStatus.Unknown : job.Status;
                    return status;
                }
                JobDetailsMessage details = new JobDetailsMessage(jobId);
                details.Status = job.Status;
                details.Info = job.Error == null ? null : job.Error.Message;
                details.Result = new JobResult(jobId, job.Status, job.Results.ToArray(), job.Error);
                details.Stats = job.Stats;
                return details;
            }
        }

        /// <summary>
        /// The service's thread: takes the submitted jobs and the task reports in turn, and sends
        /// the waiting tasks whenever an executor is known.
        /// </summary>
        private void Run()
        {
            while (!stopping)
            {
                object item = null;
                lock (work)
                {
                    if (work.Count > 0)
                    {
                        item = work.Dequeue();
                    }
                }
                try
                {
                    lock (jobs)
                    {
                        if (item is Job)
                        {
                            Begin((Job)item);
                        }
                        else if (item is TaskFinish)
                        {
                            Finish((TaskFinish)item);
                        }
                        DispatchWaiting();
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("MapReduceScheduler: cannot handle " + item, ex);
                }
                if (item == null)
                {
                    workAdded.WaitOne(1000);
                }
            }
        }

        /// <summary>
        /// Makes the tasks of a new job: a map task per input, a reduce task per partition. An
        /// aborted job only releases its executors.
        /// </summary>
        private void Begin(Job job)
        {
            if (job.IsFinished)
            {
                Release(job);
                return;
            }
            JobInfo info = job.Info;
            for (int i = 0; i < info.InitialFiles.Count; i++)
            {
                MapTaskInfo map = info.UseCombiner
                    ? new MapTaskInfo(job.Id, "m" + i, info.InitialFiles[i], info.NumPartition, info.DepModules,
                        info.MapperName, info.MapperAssembly, info.MapKeyType, info.MapValueType, info.ReduceKeyType,
                        info.ReduceValueType, info.CombinerName, info.CombinerAssembly)
                    : new MapTaskInfo(job.Id, "m" + i, info.InitialFiles[i], info.NumPartition, info.DepModules,
                        info.MapperName, info.MapperAssembly, info.MapKeyType, info.MapValueType, info.ReduceKeyType,
                        info.ReduceValueType);
                job.Waiting.Add(new TaskEntry(map));
            }
            job.Reduces = new ReduceTaskInfo[info.NumPartition];
            for (int p = 0; p < info.NumPartition; p++)
            {
                job.Reduces[p] = new ReduceTaskInfo(job.Id, "r" + p, p, info.DepModules, info.ReducerName,
                    info.ReducerAssembly, info.ReduceKeyType, info.ReduceValueType);
            }
            job.MapsLeft = info.InitialFiles.Count;
            if (job.MapsLeft == 0)
            {
                StartReduces(job);
            }
        }

        /// <summary>
        /// Sends the waiting tasks of the jobs to the executors, in turn.
        /// </summary>
        private void DispatchWaiting()
        {
            MembershipCatalogue catalogue = (MembershipCatalogue)Container.GetService(Constants.MembershipCatalogue);
            IList<NodeInfo> executors = catalogue.FindMembers(Protocol.Constants.CloudExecutor);
            if (executors.Count == 0)
            {
                return;
            }
            foreach (Job job in jobs.Values)
            {
                List<TaskEntry> waiting = new List<TaskEntry>(job.Waiting);
                job.Waiting.Clear();
                foreach (TaskEntry entry in waiting)
                {
                    if (!job.IsFinished)
                    {
                        Dispatch(job, entry, executors[nextExecutor++ % executors.Count].Uri);
                    }
                }
            }
        }

        /// <summary>
        /// Sends an attempt of the task to the executor, from this node so that the executor
        /// reports back here. A map's input is first pushed to the executor's SimFTP server, where
        /// the map looks for it.
        /// </summary>
        private void Dispatch(Job job, TaskEntry entry, string executor)
        {
            TaskInfo info = entry.Info;
            entry.Attempts++;
            info.ExecutionID = String.Format("{0}-{1}-{2}", job.Id, info.TaskID, entry.Attempts);
            job.Executors.Add(executor);
            try
            {
                MapTaskInfo map = info as MapTaskInfo;
                if (map != null)
                {
                    if (!job.Pushed.Contains(executor + " " + map.InputFile))
                    {
                        storageClient.UploadFile(storageServer.LocalName(map.InputFile), map.InputFile, executor);
                        job.Pushed.Add(executor + " " + map.InputFile);
                    }
                    map.Locations = new string[] { executor };
                }
                TaskSubmissionMessage message = new TaskSubmissionMessage(info);
                message.Context = job.Info.UserParameters;
                Message reply = MessageDispatcher.SendMessage(Container.NodeInfo.Uri, executor, message);
                if (reply is ErrorMessage)
                {
                    throw new ValderoException(reply.ToString());
                }
                job.Running.Add(info.ExecutionID, entry);
                job.Status = JobStatus.Running;
                logger.Info("MapReduceScheduler: sent {0} to {1}.", info.ExecutionID, executor);
            }
            catch (Exception ex)
            {
                Retry(job, entry, ex.ToString());
            }
        }

        /// <summary>
        /// Takes the report of a finished attempt: a map's chunks become the inputs of the reduces,
        /// a reduce's output is pulled into this node's server.
        /// </summary>
        private void Finish(TaskFinish finish)
        {
            Job job = Find(finish.JobID);
            TaskEntry entry;
            if (job == null || job.IsFinished || !job.Running.TryGetValue(finish.ExecutionID, out entry))
            {
                return;
            }
            job.Running.Remove(finish.ExecutionID);
            if (finish.FinalStatus != TaskStatus.Completed)
            {
                Retry(job, entry, finish.Failure);
                return;
            }
            if (finish is MapTaskFinish)
            {
                foreach (KeyValuePair<int, string> chunk in ((MapTaskFinish)finish).GetChunks())
                {
                    // An empty partition gives no chunk.
                    if (chunk.Value != null)
                    {
                        job.Reduces[chunk.Key].AddInput(chunk.Value, finish.Executor);
                    }
                }
                job.Stats.AddMapStats(finish.ExecutionID, finish.Statistics ?? new TaskStats());
                if (--job.MapsLeft == 0)
                {
                    StartReduces(job);
                }
                return;
            }
            ReduceTaskInfo reduce = (ReduceTaskInfo)entry.Info;
            string result = ((ReduceTaskFinish)finish).Result;
            job.Stats.AddReduceStats(finish.ExecutionID, finish.Statistics ?? new TaskStats());
            if (result != null)
            {
                try
                {
                    string local = Path.GetFullPath(result);
                    string name;
                    storageClient.DownloadFile(result, local, finish.Executor);
                    if (!storageServer.MoveFile(result, local, out name))
                    {
                        throw new IOException("Cannot keep the output " + result);
                    }
                }
                catch (Exception ex)
                {
                    Fail(job, ex);
                    return;
                }
                job.Results.Add(new ReduceTaskResult(reduce.ParID, finish.FinalStatus, reduce.TaskID, result, Container.NodeInfo.Uri));
            }
            if (--job.ReducesLeft == 0)
            {
                Complete(job);
            }
        }

        /// <summary>
        /// After the last map: queues the reduces that have inputs (an empty partition has none).
        /// </summary>
        private void StartReduces(Job job)
        {
            job.Stats.MapTime = (DateTime.Now - job.Started).TotalSeconds;
            foreach (ReduceTaskInfo reduce in job.Reduces)
            {
                if (reduce.InputFiles != null)
                {
                    job.Waiting.Add(new TaskEntry(reduce));
                    job.ReducesLeft++;
                }
            }
            if (job.ReducesLeft == 0)
            {
                Complete(job);
            }
        }

        /// <summary>
        /// Sends the task again, up to the job's attempts; then the job fails.
        /// </summary>
        private void Retry(Job job, TaskEntry entry, string failure)
        {
            logger.Warn(String.Format("MapReduceScheduler: {0} failed (attempt {1} of {2}): {3}",
                entry.Info.ExecutionID, entry.Attempts, job.Info.Attempts, failure));
            if (entry.Attempts < job.Info.Attempts)
            {
                job.Waiting.Add(entry);
            }
            else
            {
                Fail(job, new ValderoException(String.Format("Task {0} failed {1} time(s): {2}", entry.Info.TaskID, entry.Attempts, failure)));
            }
        }

        /// <summary>
        /// After the last reduce, its output kept here: the executors are released, then the job
        /// answers its result.
        /// </summary>
        private void Complete(Job job)
        {
            job.Stats.TimeElapsed = (DateTime.Now - job.Started).TotalSeconds;
            job.Stats.ReduceTime = job.Stats.TimeElapsed - job.Stats.MapTime;
            Release(job);
            job.Status = JobStatus.Completed;
            logger.Info("MapReduceScheduler: job {0} completed with {1} output(s).", job.Id, job.Results.Count);
        }

        /// <summary>
        /// Ends the job with the error; the outputs pulled so far stay in its result.
        /// </summary>
        private void Fail(Job job, Exception error)
        {
            job.Error = error;
            Release(job);
            job.Status = JobStatus.Failed;
            logger.Error("MapReduceScheduler: job " + job.Id + " failed.", error);
        }

        /// <summary>
        /// Tells the executors the job used that it is over (they drop its tasks and files).
        /// </summary>
        private void Release(Job job)
        {
            foreach (string executor in job.Executors)
            {
                MessageDispatcher.SendMessage(Container.NodeInfo.Uri, executor, new JobFinishMessage(job.Id));
            }
            job.Executors.Clear();
        }

        /// <summary>
        /// A submitted job and the state of its tasks.
        /// </summary>
        private class Job
        {
            public readonly string Id;
            public readonly JobInfo Info;
            public readonly DateTime Started = DateTime.Now;
            public readonly JobStats Stats;
            public JobStatus Status = JobStatus.Queued;
            public Exception Error;
            public ReduceTaskInfo[] Reduces;
            public int MapsLeft, ReducesLeft;
            public readonly List<TaskEntry> Waiting = new List<TaskEntry>();
            public readonly Dictionary<string, TaskEntry> Running = new Dictionary<string, TaskEntry>();
            public readonly HashSet<string> Executors = new HashSet<string>();
            public readonly HashSet<string> Pushed = new HashSet<string>();
            public readonly List<ReduceTaskResult> Results = new List<ReduceTaskResult>();

            public Job(string id, JobInfo info)
            {
                Id = id;
                Info = info;
                Stats = new JobStats(id);
            }

            public bool IsFinished
            {
                get { return Status == JobStatus.Completed || Status == JobStatus.Failed || Status == JobStatus.Aborted; }
            }
        }

        /// <summary>
        /// A task and the number of attempts sent.
        /// </summary>
        private class TaskEntry
        {
            public readonly TaskInfo Info;
            public int Attempts;

            public TaskEntry(TaskInfo info)
            {
                Info = info;
            }
        }
    }
}
