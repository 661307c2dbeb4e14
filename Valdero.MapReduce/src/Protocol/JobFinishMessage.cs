using System;
using System.Runtime.Serialization;

namespace Valdero.MapReduce.Protocol
{
    /// <summary>
    /// The message is sent to the MapReduceExecutor when the job specified by job id is finished.
    /// </summary>
    [Serializable]
    public class JobFinishMessage : JobMessage
    {        
        /// <summary>
        /// Targets "MapReduceExecutor" with a source of "AnonymousSource".
        /// </summary>
        public JobFinishMessage(string jobID)
            :base(jobID, "MapReduceExecutor")
        {
        }

        public JobFinishMessage(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
