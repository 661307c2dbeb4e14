/*
 * Collects timing figures and per-execution task statistics for one job and carries them across
 * process boundaries through custom serialization. The constructor fixes the job ID and creates
 * empty map and reduce dictionaries keyed by execution ID. AddMapStats and AddReduceStats fill
 * those dictionaries, while the three time properties can be set at any time. GetObjectData and
 * the serialization constructor must use the same entry names, and the two dictionaries travel as
 * whole objects under the interface type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Valdero.MapReduce.Protocol
{
	/// <summary>
	/// Summary description for JobStats.
	/// </summary>
	[Serializable]
	public class JobStats : ISerializable
	{

		/// <summary>
		/// identifier of the job whose statistics are collected
		/// </summary>
		private string jobID;



		private double timeElapsed;
		private double timeMapElapsed;
		private double timeReduceElapsed;



		private IDictionary<string, TaskStats> mapStats;
		private IDictionary<string, TaskStats> reduceStats;


		public string JobID
		{
			get{ return this.jobID; }
		}


		public double TimeElapsed
		{
			get{ return this.timeElapsed; }
			set{ this.timeElapsed = value; }
		}


		public double MapTime
		{
			get{ return this.timeMapElapsed; }
			set{ this.timeMapElapsed = value; }
		}


		public double ReduceTime
		{
			get{ return this.timeReduceElapsed; }
			set{ this.timeReduceElapsed = value; }
		}


		public IDictionary<string, TaskStats> MapStats
		{
			get{ return this.mapStats; }
		}


		public IDictionary<string, TaskStats> ReduceStats
		{
			get{ return this.reduceStats; }
		}


		public JobStats(string jobID)
		{
			this.jobID = jobID;
			this.mapStats = new Dictionary<string, TaskStats>();
			this.reduceStats = new Dictionary<string, TaskStats>();
		}



		/// <summary>
		/// A repeated execID is ignored rather than overwriting, so the entry kept is the one from
		/// the first call; a null execID makes ContainsKey throw ArgumentNullException.
		/// </summary>
		public void AddMapStats(string execID, TaskStats stats)
		{
			if(!this.mapStats.ContainsKey(execID))
				this.mapStats.Add(execID, stats);
		}


		public void AddReduceStats(string execID, TaskStats stats)
		{
			if(!this.reduceStats.ContainsKey(execID))
				this.reduceStats.Add(execID, stats);
		}


		/// <summary>
		/// Reads back each entry written by GetObjectData, so the name strings in both places have
		/// to match; GetString and GetDouble throw SerializationException if an entry is missing.
		/// </summary>
		public JobStats(SerializationInfo info, StreamingContext context)
		{
			this.jobID = info.GetString("jobID");
			this.timeElapsed = info.GetDouble("timeElapsed");
			this.timeMapElapsed = info.GetDouble("timeMapElapsed");
			this.timeReduceElapsed = info.GetDouble("timeReduceElapsed");
			// The as cast leaves the field null instead of throwing if the stored object is not an
			// IDictionary<string, TaskStats>.
			this.mapStats = (info.GetValue("mapStats", typeof(IDictionary<string, TaskStats>)) as IDictionary<string, TaskStats>);
			this.reduceStats = (info.GetValue("reduceStats", typeof(IDictionary<string, TaskStats>)) as IDictionary<string, TaskStats>);
		}


		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("jobID", this.jobID);
			info.AddValue("timeElapsed", this.timeElapsed);
			info.AddValue("timeMapElapsed", this.timeMapElapsed);
			info.AddValue("timeReduceElapsed", this.timeReduceElapsed);
			info.AddValue("mapStats", this.mapStats,
				typeof(IDictionary<string, TaskStats>));
			info.AddValue("reduceStats", this.reduceStats, 
				typeof(IDictionary<string, TaskStats>));
		}

	}
}
