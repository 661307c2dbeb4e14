/*
 * Describes the scheduler side that an algorithm is bound to. It carries the active algorithm and
 * handler, and raises events for resource disconnects and reconnects, for provisioning requests
 * and their results, for release requests, and for tasks that finish, fail, abort or are requeued.
 */
using System;

using Valdero.Entity;
using Valdero.Persistence;
using Valdero.Provisioning;
using Valdero.Scheduling.Entity;
using Valdero.Scheduling.Event;
using Valdero.Scheduling.Runtime;
using Valdero.Security;

namespace Valdero.Scheduling
{
    public interface ISchedulerContext
    {
        ISchedulingAlgorithm SchedulerAlgorithm { get; set; }
        ISchedulingHandler SchedulingHandler { get; set; }

        event EventHandler<ResourceEventArgs> ResourceDisconnected;
        event EventHandler<ResourceEventArgs> ResourceReconnected;

        event EventHandler<ProvisionEventArgs> ResourceProvisionProcessed;
        event EventHandler<ProvisionResourcesArgs> ResourceProvisionRequested;
        event EventHandler<ReleaseResourcesArgs> ResourceReleaseRequested;

        event EventHandler<TaskEventArgs> TaskFinished;
        event EventHandler<TaskEventArgs> TaskFailed;
        event EventHandler<TaskEventArgs> TaskAborted;
        event EventHandler<TaskEventArgs> TaskRequeued;
    }
}
