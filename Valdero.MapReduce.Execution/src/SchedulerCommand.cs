using System;

using Valdero.MapReduce.Protocol;

namespace Valdero.MapReduce.Execution
{
    /// <summary>
    /// Base class of all SheduleCommand.
    /// </summary>
    public abstract class SchedulerCommand
    {
        protected SchedulerCommand()
        {
        }
    }

    /// <summary>
    /// Represents a command issued to a task scheduler to execute a new task.
    /// </summary>
    public class ExecTaskCommand : SchedulerCommand
    {
        private String scheduler;
        private TaskInfo taskInfo;
        protected PropertyGroup context;

        public String SchedulerUri
        {
            get { return this.scheduler; }
        }

        public TaskInfo TaskInfo
        {
            get { return this.taskInfo; }
        }

        public PropertyGroup Context
        {
            get { return this.context; }
            set { this.context = value; }
        }

        public ExecTaskCommand(TaskInfo info, String scheduler)
        {
            this.taskInfo = info;
            this.scheduler = scheduler;
        }
    }

    /// <summary>
    /// Represents a command issued to a task scheduler to stop a task.
    /// </summary>
    public class StopTaskCommand : SchedulerCommand
    {
        private String executionID;

        public String ExecutionID
        {
            get { return this.executionID;}
        }

        public StopTaskCommand(String execID)
        {
            this.executionID = execID;
        }
    }

    /// <summary>
    /// Represents a command issued to a task scheduler to pause or continue.
    /// </summary>
    public class PauseAndContinueCommand : SchedulerCommand
    {
        private String executionID;

        public String ExecutionID
        {
            get { return this.executionID; }
        }

        public PauseAndContinueCommand(String execID)
        {
            this.executionID = execID;
        }
    }

    /// <summary>
    /// Represents a command issued to a task scheduler to remove a job.
    /// </summary>
    public class RemoveJobCommand : SchedulerCommand
    {
        private String jobID;

        public String JobID
        {
            get { return this.jobID; }
        }

        public RemoveJobCommand(String jobID)
        {
            this.jobID = jobID;
        }
    }
}
