using System;
using System.Collections.Generic;

using Valdero.Entity;

namespace Valdero.Tasks
{
    /// <summary>
    /// Represents an extend WorkUnitSubmissionInfo which can submits
    /// task instances securely and efficiently.
    /// </summary>
    [Serializable]
    public class TaskSubmissionInfo : WorkUnitSubmissionInfo
    {
        /// <summary>
        /// Current task instance submitted by the user.
        /// </summary>
        private byte[] taskInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskSubmissionInfo"/> class.
        /// </summary>
        /// <param name="submitUnit">The submit unit.</param>
        /// <param name="dependencies">The dependencies.</param>
        /// <param name="taskInstance">The task instance.</param>
        public TaskSubmissionInfo(WorkUnit submitUnit, IList<ModuleDependency> dependencies, byte[] taskInstance)
            : base(submitUnit, dependencies)
        {
            if (taskInstance == null)
            {
                throw new ArgumentNullException("taskInstance");
            }

            this.taskInstance = taskInstance;
        }

        /// <summary>
        /// Gets the task instance data.
        /// </summary>
        /// <returns></returns>
        public byte[] GetTaskInstance()
        {
            return taskInstance;
        }
    }

}
