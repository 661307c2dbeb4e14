/*
 * Defines the contract for a scheduling algorithm. It receives tasks and resources, is bound to a
 * context through SetScheduler, and runs between Start and Stop. It reports task assignments and
 * resource provisioning or release needs through events.
 */
using System;
using Valdero.Entity;
using Valdero.Provisioning;
using Valdero.Scheduling.Entity;
using Valdero.Scheduling.Event;
using Valdero.Security;

namespace Valdero.Scheduling
{
    public interface ISchedulingAlgorithm
    {
        bool SupportsProvisioning { get; }
        
        event EventHandler<SchedulingEventArgs> AssignTask;
        event EventHandler<ProvisionResourcesArgs> ProvisionResources;
        event EventHandler<ReleaseResourcesArgs> ReleaseResources;

        void Start();
        void Stop();

        void AddTasks(params Task[] tasks);
        void AddResources(params Resource[] resources);
        void SetScheduler(ISchedulerContext scheduler);
    }
}
