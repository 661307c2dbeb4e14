using System;
using Valdero.Runtime;
using Valdero.Entity;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace Valdero.Tasks.BaseTasks
{
    /// <summary>
    /// Defines what methods a runtime class has to expose to serve tasks.
    /// </summary>
    public interface ITaskRuntime
    {
        /// <summary>
        /// Execute the specified task instance returning the result (in the form of a new serialized task instance) to the caller
        /// </summary>
        /// <param name="taskInstance">the serialized task instance to be executed</param>
        /// <param name="taskItemDependency">the dependencies to the resources to be used by the task and that have been already downloaded on the worker node</param>
        /// <returns>the serialized task instance after having executed on the remote node</returns>
        Byte[] Execute(Byte[] taskInstance,TaskDependency[] taskItemDependency);
    }
	
}
