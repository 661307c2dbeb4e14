using System;

namespace Valdero
{
    /// <summary>
    /// Enum for container process state
    /// </summary>
    public enum ContainerProcessState
    {
        /// <summary>
        /// Requested, in-progress and done states for start and stop, numbered 0 to 5.
        /// </summary>
        Start,
        Starting,
        Started,
        Stop,
        Stopping,
        Stopped
    }
}
