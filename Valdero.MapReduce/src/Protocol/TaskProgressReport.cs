using System;
using System.Runtime.Serialization;



namespace Valdero.MapReduce.Protocol
{


	/// <summary>
	/// Summary description for TaskProgressReport.
	/// </summary>
	[Serializable()]
	public class TaskProgressReport
	{


		/// <summary>
		/// identifier of the job this task belongs to
		/// </summary>
		private string jobID;


		/// <summary>
		/// identifier of a task
		/// </summary>
		private string taskID;


		/// <summary>
		/// number of records processed by the execution
		/// </summary>
		private long numRecord;


		/// <summary>
		/// fraction of work completed
		/// </summary>
		private float execProgress;



		public string JobID
		{
			get{ return this.jobID; }
		}


		public string TaskID
		{
			get{ return this.taskID; }
		}


		public long NumRecord
		{
			set{ this.numRecord = value; }
			get{ return this.numRecord; }
		}


		/// <summary>
		/// Fraction of the work done, as stated by the field comment.
		/// </summary>
		public float Progress
		{
			set{ this.execProgress = value; }
			get{ return this.execProgress; }
		}

		


		public TaskProgressReport(string jobID, string taskID)
		{
			this.jobID = jobID;
			this.taskID = taskID;
		}



		public TaskProgressReport(SerializationInfo info, StreamingContext context)
		{
			this.jobID = info.GetString("jobID");
			this.taskID = info.GetString("taskID");
			// GetSingle must match the float type that was written, or the value read back may not
			// match.
			this.execProgress = info.GetSingle("execProgress");
			this.numRecord = info.GetInt64("numRecord");
		}



		public virtual void GetObjectData(SerializationInfo info, 
			StreamingContext context)
		{
			info.AddValue("jobID", this.jobID);
			info.AddValue("taskID", this.taskID);
			info.AddValue("execProgress", this.execProgress);
			info.AddValue("numRecord", this.numRecord);
		}
	}
}
