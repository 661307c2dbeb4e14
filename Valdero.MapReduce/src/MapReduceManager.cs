#region Using directives

using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

using Valdero.Entity;
using Valdero.MapReduce.SimFTP;
using Valdero.MapReduce.Common;
using Valdero.MapReduce.Protocol;
using Valdero.MapReduce.Internal;

#endregion

namespace Valdero.MapReduce
{
    /// <summary>
    /// Since we delegate upload/download to a specific file client provider, the provider could be 
    /// GenericFTP provider or simulated ftp provider since we now need to operate based on Input/Output Files and
    /// that is multiple chunks of a file and the meta information of output files are unknown to the managers,
    /// we should be care of the control flow at the managers.
    /// </summary>
    /// <typeparam name="M"></typeparam>
    /// <typeparam name="R"></typeparam>
    /// <typeparam name="C"></typeparam>
    public class MapReduceManager<M, R, C> : MapReduceManagerBase<M, R, C>, IAutoApplicationManager
        where M : MapperBase
        where R : ReducerBase
        where C : ReducerBase
    {
        /// <summary>
        /// sleeping interval
        /// </summary>
        private const int timeSleep = 10000;

        /// <summary>
        /// job identifier
        /// </summary> 
        private string jobID;

        /// <summary>
        /// wait for the job are finished or not
        /// </summary>
        private bool bSynchWait = false;

        /// <summary>
        /// Released only by HandleJobFinish or HandleError, and only when bSynchWait is set, so
        /// WaitFinish is the only caller that should block on it.
        /// </summary>
        private AutoResetEvent waitEvent = new AutoResetEvent(false);

        /// <summary>
        /// main execution thread of application manager
        /// </summary>
        private Thread queryThread = null;

        /// <summary>
        /// Constructor, initializes the internal member
        /// </summary>
        public MapReduceManager() : base()
        {
        }

        /// <summary>
        /// Used by batch mode processing
        /// </summary>
        public void WaitFinish()
        {
            // The flag must be set before blocking, or the finish handlers would not signal the
            // event and WaitOne would never return.
            bSynchWait = true;
            waitEvent.WaitOne();
        }

        /// <summary>
        /// Stop application. Cannot stop application immediately. Just set a abort flag and send
        /// a abort message to scheduler.
        /// </summary>
        public override void StopApplication()
        {            
            // The base call runs first so that bStop is set and QueryJob can leave its loop by
            // itself before the abort below is needed.
            base.StopApplication();
            //try to stop the thread (if it own any?)
            if (queryThread != null)
            {
                // Polls three times at 100 ms, so the query thread gets about 300 ms to end on its
                // own before it is aborted.
                int wait = 3;
                do
                {
                    if (queryThread.IsAlive)
                    {
                        Thread.Sleep(100);
                        wait--;
                    }
                    else
                    {
                        break;
                    }
                } while (wait > 0);
                if (queryThread.IsAlive)
                {
                    try
                    {
                        // The thread can be in Thread.Sleep for up to timeSleep (10 s), so without
                        // the abort it could outlive the stop call.
                        queryThread.Abort();
                    }
                    catch (Exception e)
                    {                        
                        ApplicationManagerBase.logger.Error(
                            String.Format("MapReduceManager::StopApplication - Error while " +
                            "aborting the QueryThread [Msg:{0}, Type:{1}].", e.Message, e.GetType().FullName), e);
                    }
                }
            }

            // The abort is sent even if the job was never submitted, in which case jobID is null.
            JobAbortMessage abortMsg = new JobAbortMessage(jobID);
            Message reply = MessageDispatcher.SendMessage("MapReduceManager",
                this.configuration.SchedulerUri.ToString(),
                abortMsg);

            JobStatusMessage statusMsg = reply as JobStatusMessage;
            Exception failure = null;

            if (statusMsg != null)
            {
                // An Unknown status here means the scheduler has no job with this ID.
                if (statusMsg.Status == JobStatus.Unknown)
                {
                    failure = new ValderoException(
                        String.Format("The application is unknown [ID:{0}].", this.jobID));
                }
                else if (statusMsg.Status == JobStatus.Aborted || statusMsg.Status == JobStatus.Failed)
                {
                    // since we are interested in knowing why the job was aborted/failed
                    // it is more appropriate to cast the message to a detailed one
                    JobDetailsMessage jobDetailsMsg = (JobDetailsMessage) statusMsg;
                    // Listeners get the scheduler's result, and no exception is thrown for an
                    // aborted or failed job.
                    this.OnJobFailed(jobDetailsMsg.Result);
                }
                else
                {
                    // Any other state is only logged, so stopping a job that is running or already
                    // completed does not throw.
                    ApplicationManagerBase.logger.Warn(
                        String.Format("MapReduceManager: Scheduler returned state: {0} on StopApplication [ID:{1}]", statusMsg.Status, jobID));
                }
            }
            else if (reply is ErrorMessage)
            {
                ErrorMessage exceptionMsg = reply as ErrorMessage;

                ApplicationManagerBase.logger.Error(
                    String.Format("MapReduceManager: Error while stopping the application: [ID:{0}] [Msg:{1}, Type:{2}].",
                    this.jobID,
                    exceptionMsg.Cause != null ? exceptionMsg.Cause.Message : "<NULL>",
                    exceptionMsg.Cause != null ? exceptionMsg.Cause.GetType().FullName : "<NULL>"),
                    exceptionMsg.Cause);

                // The failure is built here and thrown only after both branches, so the error is
                // logged once before the caller sees it.
                failure = new ValderoException(
                    String.Format("Error while stopping the application: [ID:{0}]", this.jobID), 
                    exceptionMsg.Cause);
            }

            if (failure != null)
            {
                throw failure;
            }
        }

        /// <summary>
        /// Implement the behavior
        /// </summary>
        public override void SubmitApplication()
        {
            try
            {
                // When the inputs are already on the storage side the upload is skipped and only
                // the job description is sent.
                bool IsInputReady = mapReduceSetup.GetBoolean("IsInputReady");
                if (!IsInputReady)
                {
                    string schedulerUri = this.configuration.SchedulerUri.ToString();
                    this.UploadInputFiles(schedulerUri);
                }

                JobInfo jobInfo = CreateJobInfo();

                JobSubmissionMessage submitMsg = new JobSubmissionMessage(jobInfo);
                // The user credential goes with the submission so that the scheduler can
                // authenticate the job.
                submitMsg.SecurityToken = applicationData.UserCredential;                

                Message reply = MessageDispatcher.SendMessage("MapReduceManager",
                    this.configuration.SchedulerUri.ToString(),
                    submitMsg);

                if (reply is JobSubmissionReplyMessage)
                {
                    JobSubmissionReplyMessage submitReplyMsg = (JobSubmissionReplyMessage)reply;
                    // jobID must be set before the query thread starts, because QueryJob reads it
                    // on every poll.
                    jobID = submitReplyMsg.JobID;

                    // let's start a new thread to query the status progress of the current
                    // job we just submitted
                    this.queryThread = new Thread(new ThreadStart(QueryJob));
                    this.queryThread.Name = "MapReduceManager::QueryThread";
                    this.queryThread.Start();
                }
                else
                {
                    string reason = "Job Submission failed!";

                    // we received an erroneous return message
                    ErrorMessage errorMsg = reply as ErrorMessage;
                    if (errorMsg != null)
                    {
                        if (errorMsg.Cause != null)
                        {
                            reason = errorMsg.Cause.Message;
                        }
                    }

                    // Any reply that is not a submission reply counts as a failure; a missing
                    // error cause is reported as "<NULL>".
                    this.HandleError(
                        string.Format("Failed to submit application: [Msg: {0}, Type:{1}].", 
                        reason, (errorMsg == null || errorMsg.Cause == null) ? "<NULL>" : errorMsg.Cause.GetType().FullName));
                }
            }
            catch (Exception e)
            {
                // Errors from the upload or from messaging are reported through OnJobFailed and
                // never rethrown to the caller.
                this.HandleError(
                    String.Format("Failed to submit application: [Msg:{0}, Type:{1}].", e.Message, e.GetType().FullName));
            }
        }

        /// <summary>
        /// Storage level client with enough parameter
        /// </summary>
        protected override void InitializeStorageClient()
        {            
            // The storage endpoint is always on the local host at TCP port 9090, path "Valdero".
            UriBuilder storageUriBuilder = new UriBuilder("tcp", System.Net.Dns.GetHostName(), 9090, "Valdero");
            StorageClientCfg cfg = new StorageClientCfg(storageUriBuilder.Uri.ToString(), "MapReduceManager", "MapReduceScheduler");
            this.storageClient = new GeneralFTPClient(storageUriBuilder.Uri.ToString(), "MapReduceManager", "MapReduceScheduler");
        }
        
        #region Private methods
        /// <summary>
        /// Runs on the query thread and polls the scheduler every timeSleep ms until bStop is set.
        /// </summary>
        private void QueryJob()
        {
            while (!this.bStop)
            {
                JobQueryMessage querMsg = new JobQueryMessage(this.jobID);
                // Marked internal so the scheduler can tell status polls apart from user requests.
                querMsg.InternalMessage = true;
                Message reply = MessageDispatcher.SendMessage("MapReduceManager",
                    this.configuration.SchedulerUri.ToString(), querMsg);

                if (reply is JobStatusMessage)
                {
                    JobStatusMessage jobStatus = (JobStatusMessage)reply;
                    if (jobStatus.Status == JobStatus.Running)
                    {
                        //Job is still running
                        ApplicationManagerBase.logger.Debug("MapReduceManager: MapReduce Job is still running!");
                    }
                    else if (jobStatus.Status == JobStatus.Queued)
                    {
                        ApplicationManagerBase.logger.Debug("MapReduceManager: MapReduce Job is pending to run!");
                    }
                    else if (jobStatus.Status == JobStatus.Unknown)
                    {
                        ApplicationManagerBase.logger.Debug("MapReduceManager: Job does not exist!");
                    }
                    else if (jobStatus.Status == JobStatus.Failed ||
                        jobStatus.Status == JobStatus.Completed ||
                        jobStatus.Status == JobStatus.Aborted)
                    {
                        //Job terminates with a final status: succeed, failure, aborted
                        ApplicationManagerBase.logger.Debug("MapReduceManager: Job terminated with status: {0}", jobStatus.Status);
                        // The loop only stops when bStop is set, so HandleJobFinish must lead to
                        // bStop becoming true, or the finish would be reported again on each poll.
                        this.HandleJobFinish(jobStatus);
                    }
                }
                else
                {
                    // Any reply other than a status ends polling for good: the job is reported
                    // failed, so the application finishes.
                    ApplicationManagerBase.logger.Debug("MapReduceManager: Scheduler Error: {0}.", reply.ToString());
                    ErrorMessage errorMsg = reply as ErrorMessage;
                    this.HandleError(String.Format("Failed to query the application: {0}.",
                        (errorMsg != null && errorMsg.Cause != null) ? errorMsg.Cause.Message : reply.ToString()));
                    // Break out of the loop
                    return; 
                }

                if (!this.bStop)
                {
                    Thread.Sleep(timeSleep);
                }
            }
        }

        /// <summary>
        /// Handles the termination of the job and notifies the listeners
        /// </summary>
        protected virtual void HandleJobFinish(JobStatusMessage statusMsg)
        {
            // Assumes every final status reply is a JobDetailsMessage; any other kind throws
            // InvalidCastException here.
            JobDetailsMessage jobDetailMsg = (JobDetailsMessage)statusMsg;
            if (statusMsg.Status == JobStatus.Failed || statusMsg.Status == JobStatus.Aborted)
            {
                ApplicationManagerBase.logger.Debug(statusMsg.Info);

                Exception error = new ValderoException(statusMsg.Info);
                this.OnJobFailed(jobDetailMsg.Result);
            }
            else
            {
                JobStats stats = jobDetailMsg.Stats;

                // write statistics information into the log file specified by user
                string logFile = this.mapReduceSetup["LogFile"];
                // Statistics are written only for completed jobs, and only when the user set
                // LogFile.
                if (logFile != null)
                {
                    this.DumpStatistics(logFile, stats);
                }

                // Notify the listeners
                this.OnJobCompleted(jobDetailMsg.Result);
            }

            // Finish only if sync == true
            if (bSynchWait)
            {
                waitEvent.Set();
            }
        }

        /// <summary>
        /// Reports a failure with an empty result set; jobID is still null if submission never got
        /// a reply.
        /// </summary>
        private void HandleError(string reason)
        {
            Exception exception = new ValderoException(reason);
            ReduceTaskResult[] results = new ReduceTaskResult[] {};
            JobResult jobResult = new JobResult(this.jobID, JobStatus.Failed, results, exception);

            this.OnJobFailed(jobResult);

            // A waiting caller is released here only once the application has also been stopped.
            if (this.bStop && bSynchWait)
            {
                waitEvent.Set();
            }
        }
        
        /// <summary>
        /// Appends a text block to the log file, creating the file if it does not exist; map tasks
        /// give one CPU-time line each, reduce tasks give CPU time, network time and input bytes.
        /// </summary>
        private void DumpStatistics(string log, JobStats statistics)
        {
            FileStream TheFile = new FileStream(log, FileMode.Append);
            StreamWriter writer = new StreamWriter(TheFile);
            writer.WriteLine("\nJob {0}completedd at {1}", statistics.JobID, DateTime.Now.ToString());
            writer.WriteLine("Statistics of execution is as following:");
            
            //head
            writer.WriteLine("Total\tMapApplyReducece");
            //statistics of the jobs, total time, apply map, apply reduce            
            writer.WriteLine("\t{0}\t{1}\t{2}", 
                statistics.TimeElapsed, statistics.MapTime, statistics.ReduceTime);
            
            //mappers
            writer.WriteLine("MapPhase");
            IDictionary<string, TaskStats> dict = statistics.MapStats;
            // The enumerator cast relies on the runtime dictionary also implementing
            // IDictionaryEnumerator.
            IDictionaryEnumerator iter = (IDictionaryEnumerator)dict.GetEnumerator();
            while (iter.MoveNext())
            {                
                TaskStats taskStatistics = (TaskStats) iter.Value;
                writer.WriteLine("{0}", taskStatistics.TimeCPU);
            }

            //Reducers
            writer.WriteLine("ReducePhase");
            IDictionary<string, TaskStats> dict2 = statistics.ReduceStats;
            IDictionaryEnumerator iter2 = (IDictionaryEnumerator)dict2.GetEnumerator();
            while (iter2.MoveNext())
            {
                TaskStats taskStatistics = (TaskStats)iter2.Value;
                writer.WriteLine("{0} {1} {2}", taskStatistics.TimeCPU, taskStatistics.TimeNet,
                    taskStatistics.NumInputBytes);
            }

            // These closes run only when no exception occurred, so the file handle leaks if a
            // write throws.
            writer.Close();
            TheFile.Close();
        }
        #endregion
    }
}
