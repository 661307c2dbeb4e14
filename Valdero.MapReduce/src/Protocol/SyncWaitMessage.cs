/*
 * Has the same shape as SyncStartMessage but is addressed to MapReduceScheduler; the job and task
 * IDs are swapped into TaskMessage's task-then-job parameter order.
 */
using System;
using System.Runtime.Serialization;

namespace Valdero.MapReduce.Protocol
{
	/// <summary>
	/// Summary description for SyncWaitMessage.
	/// </summary>
	[Serializable()]
	public class SyncWaitMessage : TaskMessage
	{



		public SyncWaitMessage(string jobID, string taskID) : 
			base(taskID, jobID, "MapReduceScheduler")
		{
		}



		public SyncWaitMessage(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
		}

	}
}
