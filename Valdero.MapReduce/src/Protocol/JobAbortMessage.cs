/*
 * Asks the scheduler service to abort the job with the given identifier; it adds no data beyond
 * the job identifier kept by JobMessage.
 */
using System;
using System.Runtime.Serialization;

namespace Valdero.MapReduce.Protocol
{
    [Serializable]
    public class JobAbortMessage : JobMessage
    {
        public JobAbortMessage(string jobID)
            : base(jobID, "MapReduceScheduler")
        {
        }

        public JobAbortMessage(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
