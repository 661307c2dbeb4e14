using System;

namespace Valdero.Entity
{
    /// <summary>
    /// Work Unit Client interface, which exposes the public methods of Client Gw to client.
    /// </summary>
    public interface IManualApplicationManager : IApplicationManager
    {
        /// <summary>
        /// Name of the scheduler service that the submitted work units are sent to.
        /// </summary>
        string SchedulerService { get; }

        /// <summary>
        /// Fires when a WorkUnit state changes.
        /// </summary>
        event EventHandler<WorkUnitStateEventArgs<WorkUnit>> WorkUnitStateChanged;
        
        /// <summary>
        /// Submits a work unit for execution on Grid.
        /// </summary>
        /// <param name="workUnit"></param>
        void SubmitWorkUnit(WorkUnit workUnit);

        /// <summary>
        /// Aborts a specific work unit.
        /// </summary>
        /// <param name="workUnitId">a valid workUnit Id</param>
        void StopWorkUnit(string workUnitId);
    }
}
