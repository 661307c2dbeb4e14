/*
 * Adds a task ID to JobMessage for task-level messages. The constructors, with or without a target
 * service name, forward the job ID and service to JobMessage, and the task ID is serialized after
 * the base fields.
 */
using System;
using System.Runtime.Serialization;

namespace Valdero.MapReduce.Protocol
{
	/// <summary>
	/// Summary description for TaskMessage.
	/// </summary>
	[Serializable()]
	public abstract class TaskMessage : JobMessage
	{


		/// <summary>
		/// task the message belongs to
		/// </summary>
		private string taskID;


		public string TaskID
		{
			get{ return this.taskID; }
		}



		protected TaskMessage(string taskID, string jobID) : 
			base(jobID)
		{
			this.taskID = taskID;
		}


		/// <summary>
		/// Subclasses call this form with the service the message is meant for, such as
		/// MapReduceExecutor or MapReduceScheduler.
		/// </summary>
		protected TaskMessage(string taskID, string jobID, string targetService) : 
			base(jobID, targetService)
		{
			this.taskID = taskID;
		}
		


		protected TaskMessage(SerializationInfo info, StreamingContext context) : 
			base(info, context)
		{
			this.taskID = info.GetString("taskID");
		}


		override public void GetObjectData(SerializationInfo info, 
			StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("taskID", this.taskID);
		}

	}
}
