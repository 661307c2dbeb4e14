/*
 * Holds one local MapReduce job: its ID and JobInfo, the map tasks keyed by task ID, the reduce
 * tasks keyed by partition number, and the names of stored reduce outputs. The constructor creates
 * these collections empty; they are exposed by reference and filled by the manager.
 */
using System;
using System.Collections.Generic;
using Valdero.MapReduce.Protocol;

namespace Valdero.MapReduce.Local
{
    public class LocalJob
    {
        protected String jobID;
        protected JobInfo jobInfo;
        protected IDictionary<String, MapTaskInfo> mappers;
        protected IDictionary<int, ReduceTaskInfo> reducers;
        protected IList<String> outputs;

        public String JobID
        {
            get { return jobID; }
        }

        public JobInfo Info 
        {
            get { return jobInfo; }
        }

        public IDictionary<String, MapTaskInfo> MapTasks
        {
            get { return mappers; }
        }

        public IDictionary<int, ReduceTaskInfo> ReduceTasks
        {
            get { return reducers; }
        }

        public IList<String> Outputs
        {
            get { return outputs; }
        }

        public LocalJob(String jobID, JobInfo info)
        {
            this.jobID = jobID;
            jobInfo = info;
            mappers = new Dictionary<string, MapTaskInfo>();
            reducers = new Dictionary<int, ReduceTaskInfo>();
            outputs = new List<string>();
        }
    }
}
