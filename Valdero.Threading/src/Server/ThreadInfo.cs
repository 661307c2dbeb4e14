using System;
using System.Collections.Generic;
using Valdero.Entity;

namespace Valdero.Threading
{
    /// <summary>
    /// A thread as the scheduler keeps it: the method to run with its serialised target object,
    /// and the assemblies it needs, so the scheduler never loads the user's types. After the
    /// thread has run, the target object is the one returned by the node.
    /// </summary>
    [Serializable]
    public class ThreadInfo : WorkUnit, ITargetMethodProvider
    {
        private RemoteMethodInfo targetMethodInfo;
        private IList<ModuleDependency> dependencies;

        /// <summary>
        /// Gets or sets the method to run and its serialised target object.
        /// </summary>
        public RemoteMethodInfo TargetMethodInfo
        {
            get { return targetMethodInfo; }
            set { targetMethodInfo = value; }
        }

        /// <summary>
        /// Gets or sets the assemblies the thread needs.
        /// </summary>
        public IList<ModuleDependency> Dependencies
        {
            get { return dependencies; }
            set { dependencies = value; }
        }
    }
}
