using System;
using System.Collections.Generic;
using System.Reflection;
using Valdero.Entity;
using Valdero.Execution;
using Valdero.Runtime;

namespace Valdero.Tasks
{
    /// <summary>
    /// The task model's side of the execution service ("TaskExecutionService"): the executor that
    /// runs a task in the work unit's sandbox and what it is given.
    /// </summary>
    public class TaskExecutionHandler : IExecutionHandler
    {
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

        public Type ProvideExecutorType()
        {
            return typeof(TaskExecutor);
        }

        /// <summary>
        /// Gives the assemblies the sandbox needs to run a task: the task model and the executor.
        /// </summary>
        public IList<Assembly> GetModelDependantAssemblies()
        {
            return new List<Assembly> { typeof(TaskExecutor).Assembly, typeof(Executor).Assembly };
        }

        /// <summary>
        /// Gives the serialised task with the values of its parameters: the work unit's
        /// identifier and this node's identifier.
        /// </summary>
        public object ProvideExecutableInstance(WorkUnitSubmissionInfo submissionInfo)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters[TaskParameters.TASK_ID_PLACE_HOLDER] = submissionInfo.WorkUnitId;
            parameters[TaskParameters.NODE_ID_PLACE_HOLDER] = Container.NodeInfo.Id;
            return new object[] { ((TaskSubmissionInfo)submissionInfo).GetTaskInstance(), parameters };
        }

        public byte[] WrapUnitInstance(WorkUnitSubmissionInfo submissionInfo)
        {
            return ((TaskSubmissionInfo)submissionInfo).GetTaskInstance();
        }
    }
}
