/*
 * Event arguments that wrap a single TaskFinish value, set once in the constructor and read
 * through Task; marked serializable.
 */
#region Using directvies

using System;
using Valdero.MapReduce.Protocol;

#endregion

namespace Valdero.MapReduce.Execution
{
    [Serializable]
    public class TaskFinishEventArgs : EventArgs
    {
        private TaskFinish task;

        public TaskFinish Task
        {
            get { return this.task; }
        }

        public TaskFinishEventArgs(TaskFinish task)
        {
            this.task = task;
        }
    }
}
