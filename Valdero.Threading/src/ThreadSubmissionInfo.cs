/*
 * Packages one thread work unit and its module dependencies for submission, adding the unit's
 * remote method description. ValderoThread implements ITargetMethodProvider, so it satisfies the
 * constructor's check.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Valdero.Entity;

#endregion

namespace Valdero.Threading
{
    [Serializable]
    public class ThreadSubmissionInfo : WorkUnitSubmissionInfo
    {
        private readonly RemoteMethodInfo methodInfo;

        public RemoteMethodInfo TargetMethodInfo
        {
            get { return methodInfo; }
        }

        /// <summary>
        /// The base constructor runs before the check, and TargetMethodInfo is read once here, so
        /// the snapshot of the target object is fixed at submission.
        /// </summary>
        public ThreadSubmissionInfo(WorkUnit submitUnit, IList<ModuleDependency> dependencies) : base(submitUnit, dependencies)
        {
            ITargetMethodProvider threadInfoProvider = submitUnit as ITargetMethodProvider;
            if (threadInfoProvider == null) { throw new ArgumentException("Parameter submitUnit must implement the ITargetMethodProvider interface. Please provide a ValderoThread or a ThreadInfo instance.", "submitUnit"); }
            this.methodInfo = threadInfoProvider.TargetMethodInfo;
        }
    }
}
