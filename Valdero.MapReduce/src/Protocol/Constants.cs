namespace Valdero.MapReduce.Protocol
{
	/// <summary>
	/// Provides the constants MapReduce project.
    /// This struct contains all the values that are required to identify
    /// the proper components within the Valdero.MapReduce project.
	/// </summary>
    public struct Constants
    {
        /// <summary>
        /// Id of the scheduler service.
        /// </summary>
        public const string CloudScheduler = "MapReduceScheduler";
        /// <summary>
        /// Id of the executor service.
        /// </summary>
        public const string CloudExecutor = "MapReduceExecutor";
        /// <summary>
        /// Id of the application manager.
        /// </summary>
        public const string CloudManager = "MapReduceManager";
    }
}
