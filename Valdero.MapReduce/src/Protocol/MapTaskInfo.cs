/*
 * Describes one map task for an executor: the input file and partition count, the mapper to load
 * by name and assembly, the key and value types for the map and reduce stages, and optionally a
 * combiner. The two constructors differ only in the combiner; the shorter one sets HasCombiner
 * false and leaves the combiner name and assembly null. The input start position begins at 0 and,
 * like Locations and LocalFile, can be changed later through setters. SetCompleted sets the
 * completion flag inherited from TaskInfo, and custom serialization writes and reads the
 * descriptive fields on top of the TaskInfo ones.
 */
using System;


using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Valdero;


namespace Valdero.MapReduce.Protocol
{
	/// <summary>
	/// Summary description for MapTaskInfo.
	/// </summary>
	[Serializable()]
	public class MapTaskInfo : TaskInfo
	{


		/// <summary>
		/// name of a mapper util we need to use
		/// </summary>
		private string mapperName;


		/// <summary>
		/// assembly we need to extract the map util from
		/// </summary>
		private string mapperAssembly;


		/// <summary>
		/// The four Type fields are serialized as Type objects, so the receiving side must be able
		/// to load the same types.
		/// </summary>
		private System.Type mapKeyType;

		private System.Type mapValueType;

		private System.Type reduceKeyType;

		private System.Type reduceValueType;

		/// <summary>
		/// True only when the combiner constructor was used; combinerName and combinerAssembly
		/// carry values only in that case.
		/// </summary>
		private bool hasCombiner;

		private string combinerName;

		private string combinerAssembly;


		private string inputFile;

		/// <summary>
		/// Locations and localFile are not written by GetObjectData, so a deserialized copy has
		/// them null until they are set again.
		/// </summary>
		private string[] locations;

		private int partitionNumber;


		private string localFile;

		private long startPosition;


		public string MapName
		{
			get{ return this.mapperName; }
		}


		public string MapAssembly
		{
			get{ return this.mapperAssembly; }
		}


		public System.Type MapKeyType
		{
			get{ return this.mapKeyType; }
		}


		public System.Type MapValueType
		{
			get{ return this.mapValueType; }
		}


		public System.Type ReduceKeyType
		{
			get{ return this.reduceKeyType; }
		}


		public System.Type ReduceValueType
		{
			get{ return this.reduceValueType; }
		}


		public bool HasCombiner
		{
			get{ return this.hasCombiner; }
		}


		public string CombinerName
		{
			get{ return this.combinerName; }
		}


		public string CombinerAssembly
		{
			get{ return this.combinerAssembly; }
		}


		public string InputFile
		{
			get{ return this.inputFile; }
		}


		public string[] Locations
		{
			get{ return this.locations; }
			set{ this.locations = value; }
		}


		public int PartitionNumber
		{
			get{ return this.partitionNumber; }
		}


		public string LocalFile
		{
			get{ return this.localFile; }
			set{ this.localFile = value; }
		}


		public long InputStartPosition
		{
			get{ return this.startPosition; }
			set{ this.startPosition = value; }
		}


		/*
		 * Constructor for a map task without combiner
		 */
		public MapTaskInfo(string jobID, string taskID, string input, int numPar,
			IList<ModuleDependency> depModules, 
			string mapName, string mapAssembly, Type mapKeyType, Type mapValueType,
			Type reduceKeyType, Type reduceValueType) : 
			base(jobID, taskID, depModules)
		{
			this.inputFile = input;
			this.partitionNumber = numPar;
			this.mapperName = mapName;
			this.mapperAssembly = mapAssembly;

			this.mapKeyType = mapKeyType;
			this.mapValueType = mapValueType;
			this.reduceKeyType = reduceKeyType;
			this.reduceValueType = reduceValueType;

			this.hasCombiner = false;
			this.bCompleted = false;
			// Reading starts at the beginning of the input until InputStartPosition is changed.
			this.startPosition = 0L;
		}



		public MapTaskInfo(string jobID, string taskID, string input, int numPar,
			IList<ModuleDependency> depModules, 
			string mapName, string mapAssembly, Type mapKeyType, Type mapValueType,
			Type reduceKeyType, Type reduceValueType,
			string combinerName, string combinerAssembly) : 
			base(jobID, taskID, depModules)
		{
			this.inputFile = input;
			this.partitionNumber = numPar;
			this.mapperName = mapName;
			this.mapperAssembly = mapAssembly;
			this.mapKeyType = mapKeyType;
			this.mapValueType = mapValueType;
			this.reduceKeyType = reduceKeyType;
			this.reduceValueType = reduceValueType;

			this.combinerName = combinerName;
			this.combinerAssembly = combinerAssembly;
			this.hasCombiner = true;
			this.bCompleted = false;
			this.startPosition = 0L;
		}


		/// <summary>
		/// Only ever sets the flag to true; apart from construction, nothing in this class sets it
		/// back to false.
		/// </summary>
		public void SetCompleted()
		{
			this.bCompleted = true;
		}


		/// <summary>
		/// Entry names must match GetObjectData below. For objects built with the shorter
		/// constructor, combinerName and combinerAssembly were written as null and come back null.
		/// </summary>
		public MapTaskInfo(SerializationInfo info, StreamingContext context) : 
			base(info, context)
		{
			this.mapperName = info.GetString("mapperName");
			this.mapperAssembly = info.GetString("mapperAssembly");
			this.mapKeyType = info.GetValue("mapKeyType", typeof(Type)) as Type;
			this.mapValueType = info.GetValue("mapValueType", typeof(Type)) as Type;
			this.reduceKeyType = info.GetValue("reduceKeyType", typeof(Type)) as Type;
			this.reduceValueType = info.GetValue("reduceValueType", typeof(Type)) as Type;
			this.combinerName = info.GetString("combinerName");
			this.combinerAssembly = info.GetString("combinerAssembly");
			this.inputFile = info.GetString("inputFile");
			this.startPosition = info.GetInt64("startPosition");
			this.partitionNumber = info.GetInt32("partitionNumber");
			this.bCompleted = info.GetBoolean("bCompleted");
			this.hasCombiner = info.GetBoolean("hasCombiner");
		}


		override public void GetObjectData(
			SerializationInfo info, StreamingContext context)
		{
			// Base fields go first, then every field of this class except locations and localFile.
			base.GetObjectData(info, context);
			info.AddValue("mapperName", this.mapperName);
			info.AddValue("mapperAssembly", this.mapperAssembly);
			info.AddValue("mapKeyType", this.mapKeyType, typeof(Type));
			info.AddValue("mapValueType", this.mapValueType, typeof(Type));
			info.AddValue("reduceKeyType", this.reduceKeyType, typeof(Type));
			info.AddValue("reduceValueType", this.reduceValueType, typeof(Type));
			info.AddValue("combinerName", this.combinerName);
			info.AddValue("combinerAssembly", this.combinerAssembly);
			info.AddValue("inputFile", this.inputFile);
			info.AddValue("startPosition", this.startPosition);
			info.AddValue("partitionNumber", this.partitionNumber);
			info.AddValue("bCompleted", this.bCompleted);
			info.AddValue("hasCombiner", this.hasCombiner);
		}
	}
}
