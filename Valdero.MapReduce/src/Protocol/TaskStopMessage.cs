/*
 * Asks MapReduceExecutor to stop one task execution, identified by its execution ID and optionally
 * by task and job IDs. The execution ID is serialized after the TaskMessage fields.
 */
using System;

using System.Runtime.Serialization;

namespace Valdero.MapReduce.Protocol
{
	/// <summary>
	/// Summary description for TaskStopMessage.
	/// </summary>
	[Serializable()]
	public class TaskStopMessage : TaskMessage
	{


		/// <summary>
		/// identifier of the execution of the task to be stopped
		/// </summary>
		private string executionID;



		public string ExecutionID
		{
			get{ return this.executionID; }
		}



		/// <summary>
		/// Leaves TaskID and JobID null, so only the execution ID identifies what to stop.
		/// </summary>
		public TaskStopMessage(string executionID) : 
			this(executionID, null, null)
		{
		}


		

		public TaskStopMessage(string executionID, string taskID, string jobID) : 
			base(taskID, jobID, "MapReduceExecutor")
		{
			this.executionID = executionID;
		}



		public TaskStopMessage(SerializationInfo info, StreamingContext context) : 
			base(info, context)
		{
			this.executionID = info.GetString("executionID");
		}


		override public void GetObjectData(SerializationInfo info, 
			StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("executionID", this.executionID);
		}
	}
}
