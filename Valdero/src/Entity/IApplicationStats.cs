/*
 * Read-only summary of one application's run: how many work units it has in total and in each
 * state, whether it is still active, its start, finish and elapsed times, average completion and
 * waiting times, an estimated completion time, and its QoS settings through GetQoS.
 */
using System;

namespace Valdero.Entity
{
    public interface IApplicationStats
    {
        int Total { get; }
        int Completed { get; }
        int Failed { get; }
        int Running { get; }
        int Unsubmitted { get; }
        int Queued { get; }
        int StagingIn { get; }
        int StagingOut { get; }
        int Aborted { get; }
        bool IsActive { get; }
        DateTime StartTime { get; }
        DateTime FinishTime { get; }
        TimeSpan ElapsedTime { get; }
        TimeSpan AvgCompletionTime { get; }
        TimeSpan AvgWaitingTime { get; }
        TimeSpan EstimatedCompletionTime { get; }

        QoS GetQoS();
    }
}
