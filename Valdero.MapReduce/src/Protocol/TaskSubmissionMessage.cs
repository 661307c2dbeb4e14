using System;

using System.Runtime.Serialization;

namespace Valdero.MapReduce.Protocol
{
	/// <summary>
	/// Summary description for TaskSubmissionMessage.
	/// </summary>
	[Serializable()]
	public class TaskSubmissionMessage : TaskMessage
	{

		/// <summary>
		/// task information to be submitted to the GridNode
		/// </summary>
		private TaskInfo taskInfo;



		/// <summary>
		/// any additional properties that needs to accompany the main task
		/// information to the executor.
		/// </summary>
		protected PropertyGroup context;



		public TaskInfo TaskInfo
		{
			get{ return this.taskInfo; }
		}


		public PropertyGroup Context
		{
			get{ return this.context; }
			set{ this.context = value; }
		}



		/// <summary>
		/// Throws if taskInfo is null, because its IDs are read before the body runs.
		/// </summary>
		public TaskSubmissionMessage(TaskInfo taskInfo) : 
			base(taskInfo.TaskID, taskInfo.JobID, "MapReduceExecutor")
		{
			this.taskInfo = taskInfo;
		}



		public TaskSubmissionMessage(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// TaskInfo is deserialized as its runtime subclass, such as MapTaskInfo or
			// ReduceTaskInfo, so receivers can cast it back.
			this.taskInfo = info.GetValue("taskInfo", 
				typeof(TaskInfo)) as TaskInfo;
			// context may be null when no extra properties were attached.
			this.context = info.GetValue("context", 
				typeof(PropertyGroup)) as PropertyGroup;
		}



		override public void GetObjectData(SerializationInfo info, 
			StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("taskInfo", this.taskInfo, typeof(TaskInfo));
			info.AddValue("context", this.context, typeof(PropertyGroup));
		}

	}
}
