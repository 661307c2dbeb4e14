using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Valdero;


namespace Valdero.MapReduce.Protocol
{


	/// <summary>
	/// Summary description for TaskInfo.
	/// </summary>
	[Serializable()]
	public class TaskInfo
	{


		/// <summary>
		/// identifier of the job this task belongs to
		/// </summary>
		private string jobID;


		/// <summary>
		/// identifier of a task instance
		/// </summary>
		private string taskID;


		/// <summary>
		/// list of dependencies
		/// </summary>
		private IList<ModuleDependency> depModules;


		/// <summary>
		/// flag indicating whether the task requests a <em>sync execution</em>,
		/// i.e. being executed at the same time as the other pipelined tasks
		/// immediately following a BSP task.
		/// </summary>
		private bool syncExec;


		/// <summary>
		/// length of the input file associated with the task
		/// </summary>
		private long inputLength;


		/// <summary>
		/// ID of the current execution attempt of this task, set when it is dispatched.
		/// </summary>
		private string executionID;


		/// <summary>
		/// whether task has been completed
		/// </summary>
		protected bool bCompleted; 
    
    

		public string JobID
		{
			get{ return this.jobID; }
		}


		public string TaskID
		{
			get{ return this.taskID; }
		}


		public IList<ModuleDependency> DepModules
		{
			get{ return this.depModules; }
		}


		public bool SyncExec
		{
			get{ return this.syncExec; }
			set{ this.syncExec = value; }
		}


		public long InputLength
		{
			set{ this.inputLength = value; }
			get{ return this.inputLength; }
		}


		public string ExecutionID
		{
			set{ this.executionID = value; }
			get{ return this.executionID; }
		}

		public bool Completed
		{
			get{ return this.bCompleted; }
		}



		/// <summary>
		/// inputLength, executionID and bCompleted keep their defaults until set: 0, null and
		/// false.
		/// </summary>
		public TaskInfo(string jobID, string taskID, IList<ModuleDependency> depModules)
		{
			this.jobID = jobID;
			this.taskID = taskID;
			this.depModules = depModules;
			this.syncExec = false;
		}


		public TaskInfo(SerializationInfo info, StreamingContext context)
		{
			this.jobID = info.GetString("jobID");
			this.taskID = info.GetString("taskID");
			this.syncExec = info.GetBoolean("syncExec");
			this.inputLength = info.GetInt64("inputLength");
			this.executionID = info.GetString("executionID");
			this.bCompleted = info.GetBoolean("bCompleted");
			this.depModules = info.GetValue("depModules", 
				typeof(IList<ModuleDependency>)) as IList<ModuleDependency>;
		}


		/// <summary>
		/// Every subclass override must call this base method first, or the shared fields are lost
		/// on the wire.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("jobID", this.jobID);
			info.AddValue("taskID", this.taskID);
			info.AddValue("syncExec", this.syncExec);
			info.AddValue("inputLength", this.inputLength);
			info.AddValue("executionID", this.executionID);
			info.AddValue("depModules", this.depModules, typeof(IList<ModuleDependency>));
			info.AddValue("bCompleted", this.bCompleted);
		}
	}
}
