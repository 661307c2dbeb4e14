using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Valdero.Entity;

namespace Valdero.Tasks.BaseTasks
{
    /// <summary>
    /// Composite task for grouping a set of tasks and execute them
    /// in the specified order.
    /// </summary>
    [Serializable]
    public class CompositeTask : LocationAwareBase, IParameterizedTask
    {
        private List<ITask> tasks;
        [NonSerialized]
        private string workingDir;

        /// <summary>
        /// Gets the list of tasks this composite is managing.
        /// </summary>
        public List<ITask> Tasks
        {
            get { return tasks; }
        }

        /// <summary>
        /// Gets the working directory.
        /// </summary>
        /// <value>The working directory.</value>
        public override string WorkingDirectory
        {
            get
            {
                workingDir = base.WorkingDirectory;
                return workingDir;
            }
            set
            {
                base.WorkingDirectory = value;
                workingDir = base.WorkingDirectory;
                foreach (ITask task in Tasks)
                {
                    ILocationAware locationAware = task as ILocationAware;
                    if (locationAware != null)
                    {
                        locationAware.WorkingDirectory = workingDir;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeTask"/> class.
        /// </summary>
        public CompositeTask()
        {
            tasks = new List<ITask>();
        }

        #region ITask Members

        /// <summary>
        /// Executes all tasks in the specified order.
        /// </summary>
        public void Execute()
        {
            foreach(ITask t in tasks)
            {
                t.Execute();
            }
        }

        #endregion
        public void SwapParameters(Dictionary<string, string> parameters)
        {
            foreach (ITask task in Tasks)
            {
                IParameterizedTask paramTask = task as IParameterizedTask;
                if (paramTask != null)
                {
                    paramTask.SwapParameters(parameters);
                }
            }
        }

    }
}
