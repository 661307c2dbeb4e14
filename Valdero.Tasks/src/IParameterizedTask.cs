using System;
using System.Collections.Generic;

namespace Valdero.Tasks
{
    /// <summary>
    /// Represents a task that would like to exchange parameters during its execution on the remote execution node
    /// </summary>
    public interface IParameterizedTask:ITask
    {
        void SwapParameters(Dictionary<String, String> parameters);
    }
}
