/*
 * Reports the end of a map task. Besides the TaskFinish fields, it holds the input range the task
 * covered, its partition count, and a map from partition number to chunk ID that AddChunk fills.
 * The constructor creates the empty chunk map, and the serialization constructor and GetObjectData
 * move all four fields after the base ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;



namespace Valdero.MapReduce.Protocol
{
	/// <summary>
	/// Summary description for MapTaskFinish.
	/// </summary>
	[Serializable()]
	public class MapTaskFinish : TaskFinish
	{


		/// <summary>
		/// starting position in the input file from where the task started
		/// to process the input file split
		/// </summary>
		private long	startPosition;


		/// <summary>
		/// final position in the input file processed by the task
		/// </summary>
		protected long	stoppedPosition;



		private int numPartitions;


		private IDictionary<int,string> chunkMap;


		public long StartPosition
		{
			get{ return this.startPosition; }
			set{ this.startPosition = value; }
		}


		public long StoppedPosition
		{
			get{ return this.stoppedPosition; }
			set{ this.stoppedPosition = value; }
		}


		public int NumPar
		{
			get{ return this.numPartitions; }
		}



		public MapTaskFinish(string jobID, string taskID, int numPar, TaskStatus status) : 
			base(jobID, taskID, status)
		{
			this.numPartitions = numPar;
			this.chunkMap = new Dictionary<int, string>();
		}



		public MapTaskFinish(SerializationInfo info, StreamingContext context) : 
			base(info, context)
		{
			this.startPosition = info.GetInt64("startPosition");
			this.stoppedPosition = info.GetInt64("stoppedPosition");
			this.numPartitions = info.GetInt32("numPartitions");
			this.chunkMap = (info.GetValue("chunkMap", 
				typeof(Dictionary<int, string>)) as Dictionary<int, string>);
		}



		override public void GetObjectData(SerializationInfo info, 
			StreamingContext context)
		{
			base.GetObjectData (info, context);
			info.AddValue("startPosition", this.startPosition);
			info.AddValue("stoppedPosition", this.stoppedPosition);
			info.AddValue("numPartitions", this.numPartitions);
			info.AddValue("chunkMap", this.chunkMap, 
				typeof(Dictionary<int, string>));
		}
  

		/// <summary>
		/// Dictionary.Add throws ArgumentException if the partition already has a chunk, so each
		/// partition can be recorded once. The null check only matters when chunkMap came back null
		/// from deserialization.
		/// </summary>
		public void AddChunk(int par, string id)
		{
			if(this.chunkMap != null)
				this.chunkMap.Add(par, id);
		}


		/// <summary>
		/// Returns the live dictionary rather than a copy, so changes made by a caller show up in
		/// this message.
		/// </summary>
		public IDictionary<int, string> GetChunks()
		{
			return this.chunkMap;
		}

	}
}
