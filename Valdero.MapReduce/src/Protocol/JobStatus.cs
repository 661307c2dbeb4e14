namespace Valdero.MapReduce.Protocol
{
    /// <summary>
    /// Define the status of a job.
    /// </summary>
    public enum JobStatus
    {
        /// <summary>
        /// Unknown is the first member, so it is the default value of the enum.
        /// </summary>
        Unknown,
        Queued,
        Running,
        Failed,       
        Completed,      
        Aborted       
    }
}
