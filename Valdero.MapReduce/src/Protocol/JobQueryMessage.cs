/*
 * Asks the scheduler service for a job's status; MapReduceManager's polling loop sends one on each
 * pass. A RetrieveInputs flag, serialized under bRetrieveInputs, travels with the job identifier.
 */
using System;
using System.Runtime.Serialization;

namespace Valdero.MapReduce.Protocol
{
    /// <summary>
    /// Query if the MapReduceScheduler has finished the job. The job is identified by
    /// job identifier
    /// </summary>
    [Serializable]
    public class JobQueryMessage : JobMessage
    {
        bool bRetrieveInputs = false;

        public bool RetrieveInputs
        {
            get { return this.bRetrieveInputs; }
            set { this.bRetrieveInputs = value; }
        }

        public JobQueryMessage(string jobID)
            : base(jobID, "MapReduceScheduler")
        {
            // Explicitly false, matching the initializer, so a query asks for no inputs unless
            // RetrieveInputs is set.
            this.bRetrieveInputs = false;
        }

        public JobQueryMessage(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.bRetrieveInputs = info.GetBoolean("bRetrieveInputs");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("bRetrieveInputs", this.bRetrieveInputs);
        }
    }
}
