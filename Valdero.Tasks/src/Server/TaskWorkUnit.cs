using System;
using System.Collections.Generic;
using Valdero.Entity;

namespace Valdero.Tasks
{
    /// <summary>
    /// A task as the scheduler keeps it: the serialised task and the assemblies it needs, so the
    /// scheduler never loads the user's types.
    /// </summary>
    [Serializable]
    public class TaskWorkUnit : WorkUnit
    {
        private byte[] taskInstance;
        private IList<ModuleDependency> dependencies;

        /// <summary>
        /// Gets or sets the serialised task.
        /// </summary>
        public byte[] TaskInstance
        {
            get { return taskInstance; }
            set { taskInstance = value; }
        }

        /// <summary>
        /// Gets or sets the assemblies the task needs.
        /// </summary>
        public IList<ModuleDependency> Dependencies
        {
            get { return dependencies; }
            set { dependencies = value; }
        }
    }
}
