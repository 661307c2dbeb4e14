/*
 * Holds an immutable description of a method call to run elsewhere: the declaring assembly's full
 * name, the serialized target object, binding flags, the method name and serialized parameters. It
 * is marked Serializable so it can travel inside a submission message.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Reflection;

#endregion

namespace Valdero.Threading
{
    [Serializable]
    public sealed class RemoteMethodInfo
    {
        private readonly string assemblyName;
        private readonly byte[] objectInstance;
        private readonly BindingFlags flags;
        private readonly string targetMethod;
        private readonly IList<byte[]> parameters;

        public string AssemblyName
        {
            get { return assemblyName; }
        }

        public byte[] ObjectInstance
        {
            get { return objectInstance; }
        }

        public BindingFlags Flags
        {
            get { return flags; }
        }

        public string TargetMethod
        {
            get { return targetMethod; }
        }

        public IList<byte[]> Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// Stores the given references as they are, so later changes to the byte arrays or the list
        /// are visible through the properties.
        /// </summary>
        public RemoteMethodInfo(string assemblyName, byte[] objectInstance, BindingFlags flags, string targetMethod, IList<byte[]> parameters)
        {
            this.assemblyName = assemblyName;
            this.objectInstance = objectInstance;
            this.flags = flags;
            this.targetMethod = targetMethod;
            this.parameters = parameters;
        }
    }
}
