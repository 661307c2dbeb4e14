using System;

namespace Valdero.Scheduling.Event
{

    /// <summary>
    /// Shared event data for task finished, failed, requeued and aborted notifications.
    /// </summary>
    public class TaskEventArgs : EventArgs
    {

        #region Private Fields

        private String taskId;
        /// <summary>
        /// Only the failure overload that takes a flag ever sets this to true.
        /// </summary>
        private bool preempted = false;
        private String resourceId;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the task identifier of the completed <see cref="Task"/>
        /// </summary>
        public String TaskId
        {
            get { return taskId; }
        }

        /// <summary>
        /// Gets the resource identifier
        /// </summary>
        public string ResourceId
        {
            get { return resourceId; }
        }

        /// <summary>
        /// Gets a value indicating whether the task was preempted
        /// </summary>
        public bool Preempted
        {
            get { return preempted; }
        }
        #endregion

        #region Public Constructor

        /// <summary>
        /// Preempted stays false; use the three-argument constructor to report a preemption.
        /// </summary>
        public TaskEventArgs(String resourceId, String taskId)
        {
            this.resourceId = resourceId;
            this.taskId = taskId;
        }

        public TaskEventArgs(string resourceId, string taskId, bool preempted)
        {
            this.resourceId = resourceId;
            this.taskId = taskId;
            this.preempted = preempted;
        }
        #endregion

    }
}
