namespace Valdero.Scheduling.Entity
{
    /// <summary>
    /// Describes the current execution state of a <see cref="Task" /> in the Valdero system.
    /// </summary>
    public enum TaskStatus
    {
        /// <summary>
        /// Indicates a task is currently queued for execution.
        /// </summary>
        Queued,
        /// <summary>
        /// Indicates a task currently scheduled and under execution.
        /// </summary>
        Scheduled,
        /// <summary>
        /// Indicates a task has been completed successfully.
        /// </summary>
        Completed,
        /// <summary>
        /// Indicates a task has been aborted via explicit cancelation.
        /// </summary>
        Aborted,
        /// <summary>
        /// Indicates a task has been failing due to an unhandled exception.
        /// </summary>
        Failed,
        /// <summary>
        /// Indicates a task has been requeued and thus awaiting a new execution
        /// by the scheduler.
        /// </summary>
        Requeued,
        Rescheduled = Requeued
    }
}
