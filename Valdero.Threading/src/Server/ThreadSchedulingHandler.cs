using System;
using Valdero.Entity;
using Valdero.Persistence;
using Valdero.Scheduling.Runtime;

namespace Valdero.Threading
{
    /// <summary>
    /// The thread model's side of the scheduler ("ThreadScheduler"): turns submitted threads into
    /// the work units it keeps and back into submissions for the execution services.
    /// </summary>
    public class ThreadSchedulingHandler : ISchedulingHandler
    {
        private IApplicationStore applicationStore;

        public string Model
        {
            get { return ThreadConstants.Model; }
        }

        public string SchedulerServiceName
        {
            get { return ThreadConstants.ThreadSchedulerService; }
        }

        public string ExecutorServiceName
        {
            get { return ThreadConstants.ThreadExecutorService; }
        }

        public IApplicationStore ApplicationStore
        {
            get { return applicationStore; }
            set { applicationStore = value; }
        }

        /// <summary>
        /// Keeps the target object returned by a node in place of the one submitted.
        /// </summary>
        public WorkUnit UnWrapUnitInstance(WorkUnit workUnit, byte[] objectInstance)
        {
            ThreadInfo unit = (ThreadInfo)workUnit;
            RemoteMethodInfo method = unit.TargetMethodInfo;
            unit.TargetMethodInfo = new RemoteMethodInfo(method.AssemblyName, objectInstance, method.Flags, method.TargetMethod, method.Parameters);
            return unit;
        }

        /// <summary>
        /// Gives the serialised target object, whose fields the client copies into its own.
        /// </summary>
        public byte[] WrapUnitInstance(WorkUnit workUnit)
        {
            return ((ThreadInfo)workUnit).TargetMethodInfo.ObjectInstance;
        }

        public WorkUnitSubmissionInfo ToSubmissionInfo(WorkUnit workUnit)
        {
            ThreadInfo unit = (ThreadInfo)workUnit;
            return new ThreadSubmissionInfo(unit, unit.Dependencies);
        }

        public WorkUnit ToWorkUnit(WorkUnitSubmissionInfo submissionInfo)
        {
            ThreadInfo unit = new ThreadInfo();
            unit.Id = submissionInfo.WorkUnitId;
            unit.TargetMethodInfo = ((ThreadSubmissionInfo)submissionInfo).TargetMethodInfo;
            unit.Dependencies = submissionInfo.Dependencies;
            return unit;
        }

        public bool IsTypeCompatible(WorkUnit workUnit)
        {
            return workUnit is ThreadInfo;
        }
    }
}
