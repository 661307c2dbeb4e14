/*
 * Submits, aborts and updates remote ValderoThread work units by exchanging messages with the
 * thread scheduler through the base class. StartWorkUnit wraps one thread and its dependencies in
 * a ThreadSubmissionInfo, attaches a security token if a credential is configured, and maps the
 * reply to a submission state or an exception. ProvideDependencies detects the assemblies the
 * wrapped type needs. UpdateWorkUnit copies a returned object instance back into the local thread.
 * Pausing to a cache and resuming from it are not supported.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Reflection;
using Valdero.Entity;

#endregion

namespace Valdero.Threading
{
    public class ThreadManager : ManualApplicationManagerBase<ValderoThread>
    {
        public ThreadManager() : base() { }

        /// <summary>
        /// Same value as ThreadConstants.ThreadSchedulerService.
        /// </summary>
        public override string SchedulerService
        {
            get { return "ThreadScheduler"; }
        }

        /// <summary>
        /// The abort message carries the owning application id and the thread id; a
        /// WorkUnitStatusMessage reply is accepted with no further action.
        /// </summary>
        protected override void AbortWorkUnit(WorkUnit workUnit)
        {
            Uri schedulerUri = base.Configuration.SchedulerUri;
            ValderoThread ownThreadState = (ValderoThread)workUnit;

            WorkUnitAbortMessage abortThreadMessage = new WorkUnitAbortMessage(ThreadConstants.ThreadClient, ThreadConstants.ThreadSchedulerService, ownThreadState.ApplicationId, ownThreadState.Id);

            Message response = base.SendMessageToScheduler(abortThreadMessage);

            if (response is WorkUnitStatusMessage)
            {
            }
            else if (response is ErrorMessage)
            {
                // The scheduler's error cause is wrapped as the inner exception.
                throw new InvalidOperationException("The thread cannot be aborted : Error message ", ((ErrorMessage)response).Cause);
            }
            else
            {
                throw new UnknownReplyException("Unknown reply from thread scheduler", response);
            }
        }

        /// <summary>
        /// Only an exact WorkUnitSubmissionReplyMessage yields a state, looked up by the unit's id;
        /// an EmptyMessage reply leaves the result null.
        /// </summary>
        protected override WorkUnitSubmissionReply StartWorkUnit(WorkUnit workUnit, IList<ModuleDependency> dependencies)
        {
            WorkUnitSubmissionReply result = null;
            Uri schedulerUri = base.Configuration.SchedulerUri;
            ValderoThread threadUnit = (ValderoThread)workUnit;
            WorkUnitSubmitMessage submitThreadMessage = new WorkUnitSubmitMessage(
                ThreadConstants.ThreadClient,
                ThreadConstants.ThreadSchedulerService,
                new WorkUnitSubmissionInfo[] { new ThreadSubmissionInfo(threadUnit, dependencies) }
            );

            // The token is only attached when a credential is configured; without one the message
            // is sent with no token.
            if (base.Configuration.UserCredential != null)
            {
                submitThreadMessage.SecurityToken = base.Configuration.UserCredential.ToByte();
            }

            Message response = base.SendMessageToScheduler(submitThreadMessage);

            WorkUnitSubmissionReplyMessage submissionResult = response as WorkUnitSubmissionReplyMessage;
            if (submissionResult != null)
            {
                result = submissionResult.GetState(workUnit.Id);
            }
            else
            {
                Type responseType = response.GetType();

                // The exact type is compared, so an ErrorMessage subclass falls through to
                // UnknownReplyException. For an exact ErrorMessage, its Cause itself is thrown,
                // not wrapped.
                if (responseType.Equals(typeof(ErrorMessage)))
                {
                    ErrorMessage submitErrorMessage = (ErrorMessage)response;
                    throw submitErrorMessage.Cause;
                }
                else if (!responseType.Equals(typeof(EmptyMessage)))
                {
                    throw new UnknownReplyException(response);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null rather than an empty list when no assemblies are detected for the type
        /// declaring the thread's start method.
        /// </summary>
        protected override IList<ModuleDependency> ProvideDependencies(WorkUnit workUnit)
        {
            ValderoThread threadUnit = (ValderoThread)workUnit;
            IList<Assembly> assemblyDependencies = ReflectionUtil.DetectDependencies(threadUnit.TypeToWrap);
            IList<ModuleDependency> result = null;
            if (assemblyDependencies != null && assemblyDependencies.Count > 0)
            {
                result = ReflectionUtil.WrapDependencies(assemblyDependencies);
            }
            return result;
        }

        /// <summary>
        /// Replies without an object instance leave the local target unchanged.
        /// </summary>
        protected override void UpdateWorkUnit(WorkUnitStateInfo statusInfo, ValderoThread workUnit)
        {
            if (statusInfo.ObjectInstance != null)
            {
                workUnit.SetObjectInstance(statusInfo.ObjectInstance);
            }
        }

        /// <summary>
        /// Pause and resume are rejected for this model.
        /// </summary>
        protected override void SaveWorkUnitToCache(string cacheLocation, ValderoThread unit)
        {
            throw new NotSupportedException("ValderoThread model does not support Pause operation.");
        }

        protected override ValderoThread LoadWorkUnitFromCache(string cacheLocation)
        {
            throw new NotSupportedException("ValderoThread model does not support Resume operation.");
        }
    }
}
