using System;

namespace Valdero.MapReduce.Protocol
{
	/// <summary>
	/// Summary description for TaskStats.
	/// </summary>
	[Serializable]
	public class TaskStats
	{

		/// <summary>
		/// identifier of the task instance whose statistics are reported
		/// </summary>
		private string execID;


		/// <summary>
		/// name of the node that executed the task instance
		/// </summary>
		private string executor;


		/// <summary>
		/// whether the task execution has been completed
		/// </summary>
		private bool bCompleted;


		/// <summary>
		/// message describing a failure
		/// </summary>
		private string failure;


		/// <summary>
		/// time spent in computing; in seconds
		/// </summary>
		private double timeCPU;


		/// <summary>
		/// time spent in downloading input files; in seconds
		/// </summary>
		private double timeNet;


		/// <summary>
		/// input bytes downloaded for processing
		/// </summary>
		private long numBytesInput;


		public string ExecID
		{
			set{ this.execID = value; }
			get{ return this.execID; }
		}


		public string Executor
		{
			set{ this.executor = value; }
			get{ return this.executor; }
		}


		public bool Completed
		{
			set{ this.bCompleted = value; }
			get{ return this.bCompleted; }
		}


		public string Failure
		{
			set{ this.failure = value; }
			get{ return this.failure; }
		}
		

		public double TimeCPU
		{
			set{ this.timeCPU = value; }
			get{ return this.timeCPU; }
		}


		public double TimeNet
		{
			set{ this.timeNet = value; }
			get{ return this.timeNet; }
		}


		public long NumInputBytes
		{
			set{ this.numBytesInput = value; }
			get{ return this.numBytesInput; }
		}


		/// <summary>
		/// Other fields keep their defaults: zero times and byte counts, and a null failure
		/// message.
		/// </summary>
		public TaskStats()
		{
			this.bCompleted = false;
		}

	}
}
