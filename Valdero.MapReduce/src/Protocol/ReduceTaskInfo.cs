/*
 * Describes one reduce task: the partition to process, the reducer to load by name and assembly,
 * its key and value types, and the map outputs it reads. Inputs are gathered with AddInput (file
 * to executor) and AddLocalFile (local ID to global ID); both create their dictionary on first use
 * and ignore repeated keys. SetFinish records the executor and result and marks the task
 * completed, and SetLost undoes exactly those three fields. GetObjectData and the serialization
 * constructor move every field, with the dictionaries typed as Dictionary.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Valdero;

namespace Valdero.MapReduce.Protocol
{
	/// <summary>
	/// Summary description for ReduceTaskInfo.
	/// </summary>
	[Serializable()]
	public class ReduceTaskInfo : TaskInfo
	{


		/// <summary>
		/// set of files that form have been produced by the map tasks
		/// </summary>
		private IDictionary<string, string> inputFiles;


		/// <summary>
		/// for each key:file set the starting position in the sorted
		/// <key, value> pairs. This is useful for the first phase of the
		/// reduce task: the merge sort.
		/// </summary>
		private IDictionary<string, long> startPositions;


		/// <summary>
		/// Maps a local file ID to its global ID. It is filled only by AddLocalFile and by
		/// deserialization, and it is read by GetLocalFiles and GetGlobalFileID.
		/// </summary>
		private IDictionary<string, string> mapLocalToGlobal;


		/// <summary>
		/// application-defined name of the reducer
		/// </summary>
		private string reducerName;


		/// <summary>
		/// assembly the IReducer obj belongs to
		/// </summary>
		private string reducerAssembly;




		private System.Type reduceKeyType;

		private System.Type reduceValueType;


		/// <summary>
		/// partition to be processed by the reduce task instance
		/// </summary>
		private int parID;


		/// <summary>
		/// name of the result file that the instance produces if success
		/// </summary>
		private string localResult;


		/// <summary>
		/// set of relevant information that is used to reply back when
		/// a reducte task instance has finished computing
		/// </summary>
		private string result;


		/// <summary>
		/// Node recorded by SetFinish; it is null before that call and after SetLost.
		/// </summary>
		private string executor;


		public IDictionary<string, string> InputFiles
		{
			get{ return this.inputFiles; }
		}


		public IDictionary<string, long> StartPositions
		{
			get{ return this.startPositions; }
		}

		public string ReducerName
		{
			get{ return this.reducerName; }
		}


		public string ReducerAssembly
		{
			get{ return this.reducerAssembly; }
		}

		public System.Type ReduceKeyType
		{
			get{ return this.reduceKeyType; }
		}


		public System.Type ReduceValueType
		{
			get{ return this.reduceValueType; }
		}


		public int ParID
		{
			get{ return this.parID; }
		}


		public string LocalResult
		{
			set{ this.localResult = value; }
			get{ return this.localResult; }
		}


		public string Result
		{
			get{ return this.result; }
		}


		public string Executor
		{
			get{ return this.executor; }
		}



		/// <summary>
		/// Leaves inputFiles, startPositions and the local-to-global map null; the Add methods
		/// create their dictionaries the first time they are called.
		/// </summary>
		public ReduceTaskInfo(string jobID, string taskID, int parID,
			IList<ModuleDependency> depModules, string reducerName, 
			string reducerAssembly, Type keyType, Type valueType) : 
			base(jobID, taskID, depModules)
		{
			this.parID = parID;
			this.reducerName = reducerName;
			this.reducerAssembly = reducerAssembly;
			this.reduceKeyType = keyType;
			this.reduceValueType = valueType;
			this.bCompleted = false;
		}

		public ReduceTaskInfo(SerializationInfo info, StreamingContext context) : 
			base(info, context)
		{
			this.reducerName = info.GetString("reducerName");
			this.reducerAssembly = info.GetString("reducerAssembly");
			this.reduceKeyType = info.GetValue("reduceKeyType", 
				typeof(System.Type)) as Type;
			this.reduceValueType = info.GetValue("reduceValueType", 
				typeof(System.Type)) as Type;
			this.parID = info.GetInt32("parID");
			this.executor = info.GetString("executor");
			this.result = info.GetString("result");
			this.localResult = info.GetString("localResult");
			// The as casts yield null for any dictionary that was written as null, and the lazy
			// creation in AddInput and AddLocalFile handles that case.
			this.mapLocalToGlobal = info.GetValue("mapLocalToGlobal",
				typeof(Dictionary<string, string>)) as Dictionary<string, string>;
			this.inputFiles = info.GetValue("inputFiles",
				typeof(Dictionary<string, string>)) as Dictionary<string, string>;
			this.startPositions = info.GetValue("startPositions",
				typeof(Dictionary<string, long>)) as Dictionary<string, long>;
		}

		override public void GetObjectData(SerializationInfo info, 
			StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("reducerName", this.reducerName);
			info.AddValue("reducerAssembly", this.reducerAssembly);
			info.AddValue("reduceKeyType", this.reduceKeyType, typeof(Type));
			info.AddValue("reduceValueType", this.reduceValueType, typeof(Type));
			info.AddValue("parID", this.parID);
			info.AddValue("executor", this.executor);
			info.AddValue("result", this.result);
			info.AddValue("localResult", this.localResult);
			info.AddValue("startPositions", this.startPositions, 
				typeof(Dictionary<string, long>));
			info.AddValue("inputFiles", this.inputFiles, 
				typeof(Dictionary<string, string>));
			info.AddValue("mapLocalToGlobal", this.mapLocalToGlobal,
				typeof(Dictionary<string, string>));
		}



		/// <summary>
		/// Empties the dictionary but keeps it, so later AddInput calls reuse it; does nothing when
		/// no input was ever added.
		/// </summary>
		public void ClearInputs()
		{
			if(this.inputFiles != null)
				this.inputFiles.Clear();
		}


		/// <summary>
		/// Keeps the first executor given for a file, and later calls with the same file are
		/// ignored rather than throwing.
		/// </summary>
		public void AddInput(string file, string executor)
		{
			if(this.inputFiles == null)
				this.inputFiles = new Dictionary<string, string>();
			if(!this.inputFiles.ContainsKey(file))
				this.inputFiles.Add(file, executor);
		}


		public void AddLocalFile(string localID, string globalID)
		{
			if(this.mapLocalToGlobal == null)
				this.mapLocalToGlobal = new Dictionary<string, string>();
			if(!this.mapLocalToGlobal.ContainsKey(localID))
				this.mapLocalToGlobal.Add(localID, globalID);
		}


		/// <summary>
		/// Returns null, not an empty list, when no local file has been added, so callers must
		/// check for null. Otherwise the local IDs come in the dictionary's enumeration order.
		/// </summary>
		public IList<string> GetLocalFiles()
		{
			IList<string> localFiles = null;
			if(this.mapLocalToGlobal != null && 
				this.mapLocalToGlobal.Count > 0)
			{
				localFiles = new List<string>();
				IDictionaryEnumerator enu = 
					(this.mapLocalToGlobal as IDictionary).GetEnumerator();
				while(enu.MoveNext())
				{
					localFiles.Add((string)enu.Key);
				}
			}
			return localFiles;
		}


		/// <summary>
		/// Callers must have added at least one local file, or received a deserialized map, before
		/// calling this; an unknown local ID returns null.
		/// </summary>
		public string GetGlobalFileID(string local)
		{
			if(this.mapLocalToGlobal.ContainsKey(local))
				return this.mapLocalToGlobal[local];
			else	return null;
		}



		public void SetFinish(string result, string executor)
		{
			this.executor = executor;
			this.result = result;
			this.bCompleted = true;
		}


		/// <summary>
		/// Reverses SetFinish by clearing executor and result and resetting the completion flag;
		/// LocalResult and the inputs are left unchanged.
		/// </summary>
		public void SetLost()
		{
			this.executor = null;
			this.result = null;
			this.bCompleted = false;
		}
	}
}
