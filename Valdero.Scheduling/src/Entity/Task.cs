using System;
using Valdero.Entity;

namespace Valdero.Scheduling.Entity
{
    /// <summary>
    /// Unit of work the scheduler places on a resource; marked serializable so it can cross process
    /// boundaries.
    /// </summary>
    [Serializable]
    public class Task
    {


        #region Private Fields
        private string applicationId;
        /// <summary>
        /// Identifier of the task
        /// </summary>
        private string id;

        #endregion
        /// <summary>
        /// New tasks start queued until the scheduler changes the status.
        /// </summary>
        private TaskStatus status = TaskStatus.Queued;

        /// <summary>
        /// MaxRunTime is the maximum amount of time a task will be run on a 
        /// resource before it is aborted. If MaxRunTime is Zero, the task 
        /// will be run to completion
        /// The default value is 60000 (1 minute)
        /// </summary>
        private TimeSpan maximumRuntime = new TimeSpan(0, 1, 0);

        /// <summary>
        /// An updateable priority assigned to the task.
        /// The default value is medium
        /// </summary>
        private Priority workPriority = Priority.Medium;

        /// <summary>
        /// Indicates whether the task can be preempted by 
        /// other tasks.
        /// The default value is false
        /// </summary>
        private bool preemptableTag = false;

        /// <summary>
        /// Can be used by scheduler to indicate the time
        /// when the task was scheduled on a resource
        /// </summary>
        private DateTime scheduleTime = DateTime.MaxValue;

        /// <summary>
        /// Can be used by the scheduler to indicate the time when 
        /// the task was completed
        /// </summary>
        private DateTime completionTime = DateTime.MaxValue;

        /// <summary>
        /// Can be used by the scheduled to indicate the time when 
        /// the task was added to the queue
        /// </summary>
        private DateTime queueTime = DateTime.MaxValue;

        /// <summary>
        /// Identifier of the resource the task was allocated to; null until allocation.
        /// </summary>
        private string resourceId;
        /// <summary>
        /// Used to indicate in which grid the task should be scheduled
        /// </summary>
        private string[] groups = new string[0];

        public TaskStatus Status
        {
            get { return status; }
            set { status = value; }
        }
        public string ApplicationId
        {
            get { return applicationId; }
            set { applicationId = value; }
        }
        public String Id
        {
            get { return id; }
            set { id = value; }
        }
        /// <summary>
        /// A zero TimeSpan means the task runs to completion, per the field comment above.
        /// </summary>
        public TimeSpan MaximumExecutionTime
        {
            get { return maximumRuntime; }
            set { maximumRuntime = value; }
        }

        public Priority Priority
        {
            get { return workPriority; }
            set { workPriority = value; }
        }

        public bool Preemptable
        {
            get { return preemptableTag; }
            set { preemptableTag = value; }
        }

        /// <summary>
        /// DateTime.MaxValue marks a time not yet recorded, for this and the other time properties.
        /// </summary>
        public DateTime ScheduleTime
        {
            get { return scheduleTime; }
            set { scheduleTime = value; }
        }

        public DateTime CompletionTime
        {
            get { return completionTime; }
            set { completionTime = value; }
        }

        public DateTime QueueTime
        {
            get { return queueTime; }
            set { queueTime = value; }
        }
        public string AllocatedResource
        {
            get { return resourceId; }
            set { resourceId = value; }
        }

        /// <summary>
        /// Null assignments are ignored so Groups is never null and can be iterated without a
        /// check.
        /// </summary>
        public String[] Groups
        {
            get { return groups; }
            set { if (value != null) groups = value; }
        }

        #region Public Constructor

        public Task(String id)
        {
            this.id = id;
        }
        #endregion

        /// <summary>
        /// Tasks are equal only by a non-empty Id; a task with a null or empty Id equals nothing,
        /// not even itself.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool equals = false;            
            if (obj is Task)
            {
                Task p = obj as Task;               
                equals = !string.IsNullOrEmpty(Id) && Id.Equals(p.Id);
            }            
            return equals;
        }
        /// <summary>
        /// All tasks without an Id share the hash -1, consistent with Equals never matching them.
        /// </summary>
        public override int GetHashCode()
        {
            int _hashCode=-1;
            if (!string.IsNullOrEmpty(Id))
            {
                _hashCode = Id.GetHashCode();
            }
            return _hashCode;
        }
    }
}
