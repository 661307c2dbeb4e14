/*
 * Reports the end of a reduce task with its result string and, optionally, per-key start and stop
 * positions and a list of local files. Those three collections are set through properties after
 * construction, and GetObjectData writes each of them only when it is non-null. For that reason
 * the deserializing constructor walks the entries instead of asking for them by name, which would
 * throw for a missing one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;



namespace Valdero.MapReduce.Protocol
{
	/// <summary>
	/// Summary description for ReduceTaskFinish.
	/// </summary>
	[Serializable()]
	public class ReduceTaskFinish : TaskFinish
	{


		/// <summary>
		/// starting position in the input file from where the task started
		/// to process the input file split
		/// </summary>
		private IDictionary<string, long>	startPositions;


		/// <summary>
		/// final position in the input file processed by the task
		/// </summary>
		private IDictionary<string, long>	stopPositions;


		private string reduceResult;


		private IList<string> localFiles;



		public IDictionary<string, long> StartPositions
		{
			get{ return this.startPositions; }
			set{ this.startPositions = value; }
		}


		public IDictionary<string, long> StopPositions
		{
			get{ return this.stopPositions; }
			set{ this.stopPositions = value; }
		}


		public string Result
		{
			get{ return this.reduceResult; }
		}


		public IList<string> LocalFiles
		{
			get{ return this.localFiles; }
			set{ this.localFiles = value; }
		}



		public ReduceTaskFinish(string jobID, string execID, string reduceResult,
			TaskStatus status) : 
			base(jobID, execID, status)
		{
			this.reduceResult = reduceResult;
		}



		public ReduceTaskFinish(SerializationInfo info, StreamingContext context) : 
			base(info, context)
		{
			this.reduceResult = info.GetString("reduceResult");
			// Bits 1, 2 and 4 record that startPositions, stoppedPositions and localFiles were
			// found; once all three are set, the mask equals 7 and the loop stops early. For
			// example, a message with only localFiles ends with mask 4 after scanning every entry,
			// and both position maps stay null. Entries written by the base class are passed over
			// because their names match none of the three.
			short mask = 0;
			SerializationInfoEnumerator seri = info.GetEnumerator();
			seri.Reset();
			while(seri.MoveNext())
			{
				if(seri.Name == "startPositions")
				{
					this.startPositions = 
						(IDictionary<string, long>)seri.Value;
					mask |= 1;
				}
				else if(seri.Name == "stoppedPositions")
				{
					this.stopPositions = 
						(IDictionary<string, long>)seri.Value;
					mask |= 1 << 1;
				}
				else if(seri.Name == "localFiles")
				{
					this.localFiles = (IList<string>)seri.Value;
					mask |= 1 << 2;
				}
				if(mask == 7)	break;
			}
		}



		override public void GetObjectData(SerializationInfo info, 
			StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("reduceResult", this.reduceResult);

			if(this.startPositions != null)
			{
				info.AddValue("startPositions", this.startPositions, 
					typeof(IDictionary<string, long>));
			}
			if(this.stopPositions != null)
			{
				// The entry is named stoppedPositions, not stopPositions, and the reading
				// constructor looks for the same name.
				info.AddValue("stoppedPositions", this.stopPositions, 
					typeof(IDictionary<string, long>));
			}
			if(this.localFiles != null)
			{
				info.AddValue("localFiles", this.localFiles,
					typeof(IList<string>));
			}
		}
  
	}
}
