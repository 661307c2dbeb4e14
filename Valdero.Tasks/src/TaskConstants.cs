namespace Valdero.Tasks
{
	/// <summary>
	/// Provides a series of constants related to tasks
	/// </summary>
	public static class TaskConstants
	{

        /// <summary>
		/// The default task polli time
		/// </summary>

		public const int DefaultTaskManagerPollTime = 1000;

        /// <summary>
		/// The model provided by the tasks application
		/// </summary>
		/// <remarks>
		/// the model admits to overlay multiple profiles for an application thus providing an easier way
		/// to furhter distinguish applications under the same model.
		/// </remarks>
		public const string Model= "TaskModel";

        /// <summary>
		/// The task execution service
		/// </summary>

		public const string TaskExecutorService = "TaskExecutionService";

        /// <summary>
		/// The task scheduler service
		/// </summary>

		public const string TaskSchedulerService ="TaskScheduler";

        /// <summary>
		/// The default identifier of a task client
		/// </summary>
		public const string TaskClient = "TaskClient";

        /// <summary>
		/// The standard output file
		/// </summary>
		public const string STDOUT_FILE = "std.out";

        /// <summary>
		/// The standard error file
		/// </summary>
		public const string STDERR_FILE = "std.err";

        ///<summary>
        ///The file to which the trace messages are written
        ///</summary>
        public const string TRACE_FILE="std.trace";
		
	}
}
