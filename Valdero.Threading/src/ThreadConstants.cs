#region Using Directives


#endregion

namespace Valdero.Threading
{
    public static class ThreadConstants
    {
        public const int DefaultThreadManagerPollTime = 1000;

        public const string Model = "ThreadModel";

        /// <summary>
        /// The name of the thread execution service.
        /// </summary>
        public const string ThreadExecutorService = "ThreadExecutionService";

        /// <summary>
        /// The name of the thread scheduler service.
        /// </summary>
        public const string ThreadSchedulerService = "ThreadScheduler";

        /// <summary>
        /// The name of the thread client identification for thread driven communication.
        /// </summary>
        public const string ThreadClient = "ThreadClient";
    }
}
