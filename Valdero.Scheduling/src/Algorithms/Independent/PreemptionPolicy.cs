namespace Valdero.Scheduling.Algorithms.Independent
{
    /// <summary>
    /// Describes the possible policies for preemption of tasks from resources. This is used
    /// by the owner of a resource to indicate that a resource cannot be used for a certain
    /// amount of time or forever.
    /// </summary>
    public enum PreemptionPolicy
    {
        /// <summary>
        /// Indicates that the task can be requeued so it can be executed
        /// on a different resource when this resource comes back online.
        /// </summary>
        Graceful,
        /// <summary>
        /// Indicates that the task is actually lost as the resource deleting
        /// it is actually dead and will not be available in the future.
        /// </summary>
        Immediate
    }
}
