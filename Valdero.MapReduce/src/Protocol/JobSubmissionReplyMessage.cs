/*
 * Replies to a job submission with the job ID, naming the two services in the reverse order of
 * JobSubmissionMessage; all serialization is left to JobMessage.
 */
using System;
using System.Runtime.Serialization;

namespace Valdero.MapReduce.Protocol
{
	/// <summary>
	/// Reply to a job submission.
	/// </summary>
	[Serializable()]
	public class JobSubmissionReplyMessage : JobMessage
	{


		public JobSubmissionReplyMessage(string jobID) : 
			base(jobID, "MapReduceScheduler", "MapReduceManager")
		{
		}



		public JobSubmissionReplyMessage(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
		}

	}
}
