namespace Valdero.Tasks
{
    /// <summary>
    /// Support class for task parameters definition, read and swap
    /// </summary>
    public class TaskParameters
    {
        /// <summary>
        /// Defines the starting point delimeter for parameters
        /// </summary>
        public const string PARAM_START = "($";

        /// <summary>
        /// Defines the ending point delimeter for parameters
        /// </summary>
        public const string PARAM_END = ")";

        /// <summary>
        /// Predefined parameter name to imply the task's unique id.
        /// </summary>
        public const string TASK_ID_PLACE_HOLDER = "$ID";

        /// <summary>
        /// Predefined parameter name to imply the task's node id.
        /// </summary>
        public const string NODE_ID_PLACE_HOLDER = "$NODE";

        /// <summary>
        /// Predefined parameter name to imply the runtime working directory
        /// </summary>
        public const string RUNTIME_WORKING_DIRECTORY = "$DIR";
    }
}
