using System;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;

using Valdero.Data.Entity;
using Valdero.Entity;

namespace Valdero.Tasks
{
    /// <summary>
    /// Represents a Task
    /// </summary>
    [Serializable]
    public class ValderoTask : WorkUnit
    {
        /// <summary>
        /// Task counter
        /// </summary>
        [NonSerialized]
        private static long taskNameSequence = 0L;

        /// <summary>
        /// Represents the 1:1 relation
        /// between the ITask instance and its Entity.
        /// </summary>
        [NonSerialized]
        private ITask task;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValderoTask"/> class with the task to execute.
        /// </summary>
        /// <param name="task">Task to execute.</param>
        public ValderoTask(ITask task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }

            if (!task.GetType().IsSerializable)
            {
                throw new ArgumentException("The type implementing ITask should be marked as Serializable");
            }

            Id = Util.GetGloballyUniqueId();
            Name = GetNewTaskName();
            this.task = task;
        }

        #region Public Properties
        /// <summary>
        /// Gets the Task object to execute.
        /// </summary>
        public ITask UserTask
        {
            get { return task; }
            internal set { task = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the task is currently IsRunning (queued or executing)
        /// </summary>
        /// <value><c>true</c> if this instance is running; otherwise, <c>false</c>.</value>
        public bool IsRunning
        {
            get
            {
                // return true if the task is not in these terminal states
                return State != WorkUnitState.None &&
                    State != WorkUnitState.Stopped &&
                    State != WorkUnitState.Canceled &&
                    State != WorkUnitState.Completed &&
                    State != WorkUnitState.Failed &&
                    State != WorkUnitState.Rejected;
            }
        }

        #endregion

        private static string GetNewTaskName()
        {
            System.Threading.Interlocked.Increment(ref taskNameSequence);
            return "Task-" + taskNameSequence;
        }
    }
}
