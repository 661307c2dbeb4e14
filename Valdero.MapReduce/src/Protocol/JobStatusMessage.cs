/*
 * Reports a job's status and an info text; MapReduceManager reads Status to tell a running,
 * queued, unknown or finished job apart. The info text is serialized under the key failureReason
 * rather than info, and both serialization sides must keep using that key.
 */
using System;
using System.Runtime.Serialization;

namespace Valdero.MapReduce.Protocol
{
    [Serializable]
    public class JobStatusMessage : JobMessage
    {
        private JobStatus status;
        private string info;

        public JobStatus Status
        {
            get { return status; }
            set { status = value; }
        }

        public string Info
        {
            get { return info; }
            set { info = value; }
        }

        /// <summary>
        /// Uses JobMessage's one-argument constructor, so source and target services are both
        /// AnonymousSource.
        /// </summary>
        public JobStatusMessage(string jobID)
            : base(jobID)
        {
        }

        public JobStatusMessage(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.status = (JobStatus)info.GetValue("status", typeof(JobStatus));
            this.info = info.GetString("failureReason");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("status", this.status);
            info.AddValue("failureReason", this.info);
        }
    }
}
