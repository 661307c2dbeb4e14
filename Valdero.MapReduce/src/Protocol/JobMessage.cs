/*
 * Base for messages about one job: it adds a job identifier to MapReduceMessage and serializes it
 * under the key jobID after the base data. Every constructor chains down to the three-argument
 * form, with the source service defaulting to AnonymousSource.
 */
using System;
using System.Runtime.Serialization;

namespace Valdero.MapReduce.Protocol
{
    [Serializable]
    public abstract class JobMessage : MapReduceMessage
    {
        private string jobID;

        public string JobID
        {
            get { return jobID; }
        }

        /// <summary>
        /// With only a job identifier the target service is also AnonymousSource, since the value
        /// is passed as the target to the next constructor.
        /// </summary>
        protected JobMessage(string jobID)
            : this(jobID, "AnonymousSource")
        {
        }

        protected JobMessage(string jobID, string targetService)
            : this(jobID, "AnonymousSource", targetService)
        {
        }

        protected JobMessage(string jobID, string sourceService, string targetService)
            : base(sourceService, targetService)
        {
            this.jobID = jobID;
        }

        protected JobMessage(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.jobID = info.GetString("jobID");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {            
            base.GetObjectData(info, context);
            info.AddValue("jobID", this.jobID);
        }
    }
}
