/*
 * Describes a task assignment: the Resource chosen and the Task placed on it, and optionally the
 * id of a task that can be preempted. SchedulerContextBase passes it unchanged from the
 * algorithm's AssignTask event to its own TaskAssigned event.
 */
using System;
using Valdero.Scheduling.Entity;

namespace Valdero.Scheduling.Event
{

    public class SchedulingEventArgs : EventArgs
    {

        #region Private Fields

        private Task scheduledTask;

        private Resource resource;
        /// <summary>
        /// Null when the two-argument constructor is used; PreemptableTask returns it as a plain id
        /// string, not as a Task, so listeners must look the task up themselves.
        /// </summary>
        private String preemptableTaskId;
        
        #endregion

        #region Public Constructor

        public SchedulingEventArgs(Resource resource,Task scheduledTask)
        {
            this.resource = resource;
            this.scheduledTask = scheduledTask;
        }

        public SchedulingEventArgs(Resource resource, Task scheduledTask,String preemptableTaskId)
        {
            this.resource = resource;
            this.scheduledTask = scheduledTask;
            this.preemptableTaskId = preemptableTaskId;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the <see cref="Task"/> scheduled on the <see cref="Resource"/>
        /// </summary>
        public Task ScheduledTask
        {
            get { return scheduledTask; }
        }

        /// <summary>
        /// Gets the <see cref="Resource"/> on which the task has been scheduled
        /// </summary>
        public Resource Resource
        {
            get { return resource; }
        }

        public string PreemptableTask
        {
            get { return preemptableTaskId; }
        }
        #endregion
    }
}
