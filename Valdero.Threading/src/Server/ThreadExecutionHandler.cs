using System;
using System.Collections.Generic;
using System.Reflection;
using Valdero.Entity;
using Valdero.Execution;

namespace Valdero.Threading
{
    /// <summary>
    /// The thread model's side of the execution service ("ThreadExecutionService"): the executor
    /// that runs a thread's method in the work unit's sandbox and what it is given.
    /// </summary>
    public class ThreadExecutionHandler : IExecutionHandler
    {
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

        public Type ProvideExecutorType()
        {
            return typeof(ThreadExecutor);
        }

        /// <summary>
        /// Gives the assemblies the sandbox needs to run a thread: the thread model and the executor.
        /// </summary>
        public IList<Assembly> GetModelDependantAssemblies()
        {
            return new List<Assembly> { typeof(ThreadExecutor).Assembly, typeof(Executor).Assembly };
        }

        /// <summary>
        /// Gives the method to run with its serialised target object; the target is read only in
        /// the sandbox, where the user's assembly is.
        /// </summary>
        public object ProvideExecutableInstance(WorkUnitSubmissionInfo submissionInfo)
        {
            return ((ThreadSubmissionInfo)submissionInfo).TargetMethodInfo;
        }

        /// <summary>
        /// Gives the target object as it was submitted, for a thread that did not run to its end.
        /// </summary>
        public byte[] WrapUnitInstance(WorkUnitSubmissionInfo submissionInfo)
        {
            return ((ThreadSubmissionInfo)submissionInfo).TargetMethodInfo.ObjectInstance;
        }
    }
}
