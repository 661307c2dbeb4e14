using System;

namespace Valdero.MapReduce.Protocol
{
    /// <summary>
    /// Status of a task (map or reduce)
    /// </summary>
    [Serializable]
    public enum TaskStatus
    {
        /// <summary>
        /// Waiting is the first member and so the default; the enum is Serializable for transfer.
        /// </summary>
        Waiting,
        InputUnavailable,
        Executing,       
        Completed,       
        Failed,       
        Aborted,
        // Other names of the states above, as the executors use them.
        READY = Waiting,
        TaskCreated = Waiting,
        PROGRESS = Executing,
        TaskExecuting = Executing,
        COMPLETED = Completed,
        TaskCompleted = Completed,
        FAILED = Failed,
        ERROR = Failed,
        TaskFailed = Failed,
        Unknown = 100
    }
}
