/*
 * A task-level message with no fields of its own, addressed to MapReduceExecutor. Its constructor
 * takes the job ID first and hands both IDs to TaskMessage in task-then-job order.
 */
using System;
using System.Runtime.Serialization;

namespace Valdero.MapReduce.Protocol
{
	/// <summary>
	/// Summary description for SyncStartMessage.
	/// </summary>
	[Serializable()]
	public class SyncStartMessage : TaskMessage
	{



		public SyncStartMessage(string jobID, string taskID) : 
			base(taskID, jobID, "MapReduceExecutor")
		{
		}



		public SyncStartMessage(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
		}

	}
}
