/*
 * Final outcome of a job: its identifier, status, reduce results and the error that ended it, if
 * any. Values are exposed read-only and set only by the constructors. Serialization stores each
 * value under its own key; the error is first passed through IOUtil.GetSerializableException, and
 * whatever that call returns is what gets stored.
 */
using System;
using System.Runtime.Serialization;

namespace Valdero.MapReduce.Protocol
{
    [Serializable]
    public class JobResult : ISerializable
    {
        #region Private variables

        protected string jobID;
        protected JobStatus status;

        // output
        protected ReduceTaskResult[] results;

        // the error that caused the job to terminate in a FAIL/ABORT mode
        protected Exception error;

        #endregion
        #region Accessors & Mutators

        public string JobID
        {
            get { return jobID; }
        }

        public JobStatus Status
        {
            get { return status; }
        }

        public ReduceTaskResult[] Results
        {
            get { return results; }
        }

        public Exception Error
        {
            get { return this.error; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Nothing is checked here; MapReduceManager's HandleError passes an empty results array
        /// and a ValderoException, so a failed result built there has no outputs but does carry an
        /// error.
        /// </summary>
        public JobResult(string jobID, JobStatus status, ReduceTaskResult[] results, Exception ex)
        {
            this.jobID = jobID;            
            this.status = status;
            this.results = results;
            this.error = ex;
        }

        public JobResult(SerializationInfo info, StreamingContext context)
        {
            this.jobID = info.GetString("jobID");
            this.results = info.GetValue("results", typeof(ReduceTaskResult[])) as ReduceTaskResult[];
            this.status = (JobStatus) info.GetValue("status", typeof(JobStatus));
            this.error = info.GetValue("error", typeof(Exception)) as Exception;
        }

        #endregion

        #region ISerializable Implementation

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {       
            info.AddValue("jobID", this.jobID);
            info.AddValue("results", this.results, typeof(ReduceTaskResult[]));
            info.AddValue("status", this.status, typeof(JobStatus));

            // A null error stays null and skips the conversion call.
            Exception serializableException = (this.error != null) ?
                IOUtil.GetSerializableException(this.error) : 
                null;
            info.AddValue("error", serializableException, typeof(Exception));
        }

        #endregion
    }
}
