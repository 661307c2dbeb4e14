#region Using directives

using System;

using Valdero.MapReduce.Protocol;

#endregion

namespace Valdero.MapReduce.Execution
{
    // This class is used by a task to notify the task finish event to its
    // parent executor manager
    [Serializable]
    public class ManagerTaskFinishEventArgs : TaskFinishEventArgs
    {
        private ExecManagerStatus status;
        private string schedulerUri;
        
        public ExecManagerStatus ManagerStatus
        {
            get { return this.status; }
        }

        public string SchedulerUri
        {
            get { return schedulerUri; }
        }
        
        public ManagerTaskFinishEventArgs(ExecManagerStatus status, 
            TaskFinish task, string schedulerUri) : base(task)
        {
            this.status = status;
            this.schedulerUri = schedulerUri;
        }        
    }
}
