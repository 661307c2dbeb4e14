/*
 * Carries a JobInfo, serialized after the JobMessage fields. Its constructor passes a null first
 * argument and the names MapReduceManager and MapReduceScheduler to the base, which is the reverse
 * order of JobSubmissionReplyMessage.
 */
using System;
using System.Runtime.Serialization;

namespace Valdero.MapReduce.Protocol
{
	/// <summary>
	/// Message submitting a job to the scheduler.
	/// </summary>
	[Serializable()]
	public class JobSubmissionMessage : JobMessage
	{


		private JobInfo jobInfo;


		/// <summary>
		/// information about the submitted job.
		/// </summary>
		public JobInfo Job
		{
			get{ return this.jobInfo; }
		}


		public JobSubmissionMessage(JobInfo info) : 
			base(null, "MapReduceManager", "MapReduceScheduler")
		{
			this.jobInfo = info;
		}


		public JobSubmissionMessage(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
			this.jobInfo = (JobInfo)info.GetValue("jobInfo", typeof(JobInfo));
		}


		override public void GetObjectData(SerializationInfo info, 
			StreamingContext context)
		{
			// Base fields are written first, and the jobInfo entry name must match the one read in
			// the serialization constructor.
			base.GetObjectData(info, context);
			info.AddValue("jobInfo", this.jobInfo, typeof(JobInfo));
		}

	}
}
