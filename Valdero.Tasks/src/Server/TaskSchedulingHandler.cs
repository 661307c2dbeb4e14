using System;
using Valdero.Entity;
using Valdero.Persistence;
using Valdero.Scheduling.Runtime;

namespace Valdero.Tasks
{
    /// <summary>
    /// The task model's side of the scheduler ("TaskScheduler"): turns submitted tasks into the
    /// work units it keeps and back into submissions for the execution services.
    /// </summary>
    public class TaskSchedulingHandler : ISchedulingHandler
    {
        private IApplicationStore applicationStore;

        public string Model
        {
            get { return TaskConstants.Model; }
        }

        public string SchedulerServiceName
        {
            get { return TaskConstants.TaskSchedulerService; }
        }

        public string ExecutorServiceName
        {
            get { return TaskConstants.TaskExecutorService; }
        }

        public IApplicationStore ApplicationStore
        {
            get { return applicationStore; }
            set { applicationStore = value; }
        }

        /// <summary>
        /// Keeps the task returned by a node as the instance of the work unit.
        /// </summary>
        public WorkUnit UnWrapUnitInstance(WorkUnit workUnit, byte[] objectInstance)
        {
            ((TaskWorkUnit)workUnit).TaskInstance = objectInstance;
            return workUnit;
        }

        /// <summary>
        /// Gives the serialised task, which the client reads back as its ITask.
        /// </summary>
        public byte[] WrapUnitInstance(WorkUnit workUnit)
        {
            return ((TaskWorkUnit)workUnit).TaskInstance;
        }

        public WorkUnitSubmissionInfo ToSubmissionInfo(WorkUnit workUnit)
        {
            TaskWorkUnit unit = (TaskWorkUnit)workUnit;
            return new TaskSubmissionInfo(unit, unit.Dependencies, unit.TaskInstance);
        }

        public WorkUnit ToWorkUnit(WorkUnitSubmissionInfo submissionInfo)
        {
            TaskWorkUnit unit = new TaskWorkUnit();
            unit.Id = submissionInfo.WorkUnitId;
            unit.TaskInstance = ((TaskSubmissionInfo)submissionInfo).GetTaskInstance();
            unit.Dependencies = submissionInfo.Dependencies;
            return unit;
        }

        public bool IsTypeCompatible(WorkUnit workUnit)
        {
            return workUnit is TaskWorkUnit;
        }
    }
}
