/*
 * Carries an executor manager's report to the scheduler service: its status plus arrays of active
 * task progress reports and finished tasks. The serialization constructor and GetObjectData use
 * the same three keys after the base class's own data, so a key renamed in one place must be
 * renamed in the other.
 */
using System;
using System.Runtime.Serialization;

namespace Valdero.MapReduce.Protocol
{
    [Serializable]
    public class ExecManagerReportMessage : MapReduceMessage
    {
        private readonly ExecManagerStatus managerStatus;
        private TaskProgressReport[] activeTasks;
        private TaskFinish[] completedTasks;

        public ExecManagerStatus ManagerStatus
        {
            get { return managerStatus; }
        }

        public TaskProgressReport[] ActiveTasks
        {
            get { return activeTasks; }
            set { activeTasks = value; }
        }

        public TaskFinish[] CompletedTasks
        {
            get { return this.completedTasks; }
            set { this.completedTasks = value; }
        }

        /// <summary>
        /// Only the status is set here; both task arrays start as null and stay null unless a
        /// sender assigns them, so receivers must handle null rather than empty arrays.
        /// </summary>
        public ExecManagerReportMessage(ExecManagerStatus status)
            : base("MapReduceScheduler")
        {
            this.managerStatus = status;
            this.activeTasks = null;
            this.completedTasks = null;
        }

        /// <summary>
        /// Reads the three fields back under the keys GetObjectData writes; the status has no
        /// setter, so this and the other constructor are the only places it is set.
        /// </summary>
        public ExecManagerReportMessage(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.managerStatus = info.GetValue("managerStatus", typeof(ExecManagerStatus)) as ExecManagerStatus;
            this.activeTasks = info.GetValue("activeTasks", typeof(TaskProgressReport[])) as TaskProgressReport[];
            this.completedTasks = info.GetValue("completedTasks", typeof(TaskFinish[])) as TaskFinish[];
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("managerStatus", this.managerStatus, typeof(ExecManagerStatus));
            info.AddValue("activeTasks", this.activeTasks, typeof(TaskProgressReport[]));
            info.AddValue("completedTasks", this.completedTasks, typeof(TaskFinish[]));
        }
    }
}
