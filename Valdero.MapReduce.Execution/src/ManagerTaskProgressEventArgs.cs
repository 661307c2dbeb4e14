/*
 * Event arguments that bundle an executor manager's status, an array of task progress reports and
 * a scheduler URI. All three are set once in the constructor and exposed through read-only
 * properties. The Report array is kept as the given reference, so changes the caller later makes
 * to it show through.
 */
#region Using directives

using System;

using Valdero.MapReduce.Protocol;

#endregion

namespace Valdero.MapReduce.Execution
{
    // This class is used by Executing Task to report their progress
    public class ManagerTaskProgressEventArgs : EventArgs
    {
        private TaskProgressReport[] report;
        private ExecManagerStatus status;
        private string schedulerUri;

        public TaskProgressReport[] Report {
            get { return this.report; }
        }

        public ExecManagerStatus ManagerStatus {
            get { return this.status; }
        }

        public string SchedulerUri {
            get { return this.schedulerUri; }
        }

        public ManagerTaskProgressEventArgs(ExecManagerStatus status, 
            TaskProgressReport[] report, string schedulerUri)
        {
            this.report = report;
            this.status = status;
            this.schedulerUri = schedulerUri;
        }

    }
}
