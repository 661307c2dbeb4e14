using System;
using System.Runtime.Serialization;



namespace Valdero.MapReduce.Protocol
{


	/// <summary>
	/// Summary description for TaskFinish.
	/// </summary>
	[Serializable()]
	public class TaskFinish
	{


		/// <summary>
		/// identifier of the job the task belongs to
		/// </summary>
		private string jobID;


		/// <summary>
		/// identifier of the task execution
		/// </summary>
		private string taskExecID;


		/// <summary>
		/// name of the node that executed the task
		/// </summary>
		private string executor;


		/// <summary>
		/// statistics about the task execution
		/// </summary>
		private TaskStats statistics;


		/// <summary>
		/// final status of the task execution
		/// </summary>
		private TaskStatus status;


		/// <summary>
		/// describe the failure
		/// </summary>
		private string failure;


		/// <summary>
        /// whether task has been completed only partially (e.g. locally at the executor)
		/// </summary>
		private bool bPartialWork;


		/// <summary>
		/// The job ID is set only at construction and has no setter.
		/// </summary>
		public string JobID
		{
			get{ return this.jobID; }
		}
		

		public string ExecutionID
		{
			get{ return this.taskExecID; }
		}


		public string Executor
		{
			get{ return this.executor; }
			set{ this.executor = value; }
		}


		public TaskStats Statistics
		{
			get{ return this.statistics; }
			set{ this.statistics = value; }
		}


		public TaskStatus FinalStatus
		{
			get{ return this.status; }
		}


		public string Failure
		{
			get{ return this.failure; }
			set{ this.failure = value; }
		}


		public bool IsPartialWork
		{
			get{ return this.bPartialWork; }
			set{ this.bPartialWork = value; }
		}


		/// <summary>
		/// Executor, statistics, failure and the partial-work flag are left unset here and are
		/// filled in by the reporter through the setters.
		/// </summary>
		public TaskFinish(string jobID, string taskExecID, TaskStatus status)
		{
			this.jobID = jobID;
			this.taskExecID = taskExecID;
			this.status = status;
		}


		public TaskFinish(SerializationInfo info, StreamingContext context)
		{
			this.jobID = info.GetString("jobID");
			this.taskExecID = info.GetString("taskExecID");
			// The enum is stored as an object and must be read back with the same type.
			this.status = (TaskStatus)info.GetValue("status", 
				typeof(TaskStatus));
			this.executor = info.GetString("executor");
			this.failure = info.GetString("failure");
			// TaskStats has no ISerializable constructor, so it round-trips through default field
			// serialization.
			this.statistics = info.GetValue("statistics", 
				typeof(TaskStats)) as TaskStats;
			this.bPartialWork = info.GetBoolean("bPartialWork");
		}


		public virtual void GetObjectData(SerializationInfo info,
			StreamingContext context)
		{
			info.AddValue("jobID", this.jobID);
			info.AddValue("taskExecID", this.taskExecID);
			info.AddValue("executor", this.executor);
			info.AddValue("failure", this.failure);
			info.AddValue("status", this.status, typeof(TaskStatus));
			info.AddValue("statistics", this.statistics, typeof(TaskStats));
			info.AddValue("bPartialWork", this.bPartialWork);
		}
	}
}
