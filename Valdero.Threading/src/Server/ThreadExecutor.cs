using System;
using System.Collections.Generic;
using System.Reflection;
using Valdero.Execution;

namespace Valdero.Threading
{
    /// <summary>
    /// Runs a thread in the sandbox of its work unit: loads the user's assembly, which the
    /// dependencies put in the working directory, reads the target object, invokes the method on
    /// it and gives the target object back serialised with the state the method left.
    /// </summary>
    public class ThreadExecutor : Executor
    {
        protected override byte[] ExecuteWorkUnit(object executableObject)
        {
            RemoteMethodInfo method = (RemoteMethodInfo)executableObject;
            Assembly.Load(method.AssemblyName);
            object target = IOUtil.Deserialize(method.ObjectInstance);
            if (target == null)
            {
                throw new ValderoException("The work unit does not hold a thread target that can be read on this node.");
            }
            List<object> parameters = new List<object>();
            foreach (byte[] parameter in method.Parameters)
            {
                parameters.Add(IOUtil.Deserialize(parameter));
            }
            target.GetType().InvokeMember(method.TargetMethod, method.Flags, null, target, parameters.ToArray());
            return IOUtil.Serialize(target);
        }
    }
}
