/*
 * Extends a job status with the job's input file names, final result, statistics and four counters
 * for results and work. MapReduceManager casts the scheduler's status replies to this type to
 * reach Result and Stats once a job has ended. Each added field is written and read under its own
 * key after the status data, so a new field needs a line in both GetObjectData and the
 * serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Valdero.MapReduce.Protocol
{
    [Serializable]
    public class JobDetailsMessage : JobStatusMessage
    {
        private string[] inputFiles;
        private JobResult result;
        private JobStats stats;
        private int numAllResults; // number of received results from tasks/slow tasks
        private int numResultsFromSlow; // number of received results from slow tasks
        /// <summary>
        /// worksAll and worksSlow are 64-bit, written as long and read back with GetInt64; changing
        /// their type means changing both serialization sides.
        /// </summary>
        private long worksAll;
        private long worksSlow;

        public string[] Inputs
        {
            get { return inputFiles; }
            set { inputFiles = value; }
        }

        public JobResult Result
        {
            get { return this.result; }
            set { this.result = value; }
        }

        public JobStats Stats
        {
            get { return stats; }
            set { stats = value; }
        }

        public int NumberAllResults
        {
            set { this.numAllResults = value; }
            get { return this.numAllResults; }
        }

        public int NumberResultsFromSlow
        {
            set { this.numResultsFromSlow = value; }
            get { return this.numResultsFromSlow; }
        }

        public long AllWorks
        {
            set { this.worksAll = value; }
            get { return this.worksAll; }
        }

        public long SlowWorks
        {
            set { this.worksSlow = value; }
            get { return this.worksSlow; }
        }

        /// <summary>
        /// Only the job identifier is set; status, info and every detail field keep their default
        /// values until assigned.
        /// </summary>
        public JobDetailsMessage(string jobID)
            : base(jobID)
        {
        }

        public JobDetailsMessage(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.worksAll = info.GetInt64("worksAll");
            this.worksSlow = info.GetInt64("worksSlow");
            this.numAllResults = info.GetInt32("numAllResults");
            this.numResultsFromSlow = info.GetInt32("numResultsFromSlow");
            // Reference fields are read with GetValue and an as cast, so a null that was stored
            // comes back as null.
            this.inputFiles = info.GetValue("inputFiles", typeof(string[])) as string[];
            this.result = info.GetValue("result", typeof(JobResult)) as JobResult;
            this.stats = info.GetValue("stats", typeof(JobStats)) as JobStats;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("worksAll", this.worksAll);
            info.AddValue("worksSlow", this.worksSlow);
            info.AddValue("numAllResults", this.numAllResults);
            info.AddValue("numResultsFromSlow", this.numResultsFromSlow);
            info.AddValue("inputFiles", this.inputFiles, typeof(string[]));
            info.AddValue("result", this.result, typeof(JobResult));
            info.AddValue("stats", this.stats, typeof(JobStats));
        }
    }
}
