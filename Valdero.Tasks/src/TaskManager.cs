/*
 * Handles the task scheduler side of a manual application manager by overriding its hooks. To
 * start a work unit, it serializes the wrapped user task into a submit message. To abort one, it
 * sends an abort message. It gathers module dependencies by walking the task and any composite
 * tasks it holds. Status updates replace the user task with the copy the scheduler returns, and
 * work units are saved to and loaded from a cache file through ValderoTaskCacheItem. Each message
 * gets the configured user credential, if any, as its security token.
 */
using System;
using System.Collections.Generic;
using Valdero.Entity;
using System.IO;
using System.Net;
using System.Diagnostics;
using Valdero.Tasks.BaseTasks;

namespace Valdero.Tasks
{
    /// <summary>
    /// Provides various methods to manipulate and access tasks on the task scheduler.
    /// </summary>
    public class TaskManager : ManualApplicationManagerBase<ValderoTask>
    {
        /// <summary>
        /// Gets the name of the Task Scheduler service.
        /// </summary>
        /// <value>Task Scheduler service name</value>
        public override string SchedulerService
        {
            get
            {
                return TaskConstants.TaskSchedulerService;
            }
        }

        #region IApplicationManager Members

        /// <summary>
        /// Request the abortion of the specified work unit
        /// </summary>
        /// <param name="workUnit">The work unit to be aborted</param>
        /// <exception cref="InvalidOperationException">if error messages are received</exception>
        /// <exception cref="UnknownReplyException">if the scheduler return an unknwon reply</exception>
        protected override void AbortWorkUnit(WorkUnit workUnit)
        {
            // When no user credential is configured the token stays null and the message is sent
            // without one.
            byte[] credentials = (Configuration.UserCredential != null) ? Configuration.UserCredential.ToByte() : null;
            Uri schedulerUri = Configuration.SchedulerUri;

            Uri senderUri = GetClientUri(schedulerUri.Scheme);
            WorkUnitAbortMessage abortTaskMessage = new WorkUnitAbortMessage(TaskConstants.TaskClient, TaskConstants.TaskSchedulerService, workUnit.ApplicationId, workUnit.Id);
            abortTaskMessage.SecurityToken = credentials;
            Message response = base.SendMessageToScheduler(abortTaskMessage);

            WorkUnitStatusMessage statusMessage;
            // Only a WorkUnitStatusMessage counts as success. An ErrorMessage has its cause
            // wrapped as the inner exception, and any other reply raises UnknownReplyException.
            if (response is WorkUnitStatusMessage)
            {
                statusMessage = (WorkUnitStatusMessage)response;
                //It's ok return;
            }
            else if (response is ErrorMessage)
            {
                throw new InvalidOperationException("The task cannot be aborted : Error message ", ((ErrorMessage)response).Cause);
            }
            else
            {
                throw new UnknownReplyException("Unknown reply from task scheduler", response);
            }
        }

        protected override WorkUnitSubmissionReply StartWorkUnit(WorkUnit workUnit, IList<ModuleDependency> dependencies)
        {
            byte[] credentials = (Configuration.UserCredential != null) ? Configuration.UserCredential.ToByte() : null;
            Uri schedulerUri = Configuration.SchedulerUri;
            // The work unit must be a ValderoTask; any other type fails this cast with
            // InvalidCastException.
            ValderoTask at = (ValderoTask)workUnit;
            IList<ValderoTask> tasks = new List<ValderoTask>();
            tasks.Add(at);

            IList<TaskSubmissionInfo> taskList = new List<TaskSubmissionInfo>();

            // Only the user task is serialized; its bytes travel inside the submission info with
            // the work unit and its dependencies.
            byte[] taskInstance = IOUtil.Serialize(at.UserTask);
            TaskSubmissionInfo valderoTask = new TaskSubmissionInfo(at, dependencies, taskInstance);
            taskList.Add(valderoTask);

            TaskSubmissionInfo[] valderoTasks = Util.ListToArray<TaskSubmissionInfo>(taskList);
            WorkUnitSubmitMessage msgSubmit = new WorkUnitSubmitMessage(TaskConstants.TaskClient, TaskConstants.TaskSchedulerService, valderoTasks);
            msgSubmit.SecurityToken = credentials;
            Message response = base.SendMessageToScheduler(msgSubmit);
            WorkUnitSubmissionReplyMessage msgSubmitResponse = response as WorkUnitSubmissionReplyMessage;

            if (msgSubmitResponse != null)
            {
                // The reply may cover several units, so the state is looked up by this work unit's
                // id.
                return msgSubmitResponse.GetState(workUnit.Id);
            }
            else
            {
                Type responseType = response.GetType();
                // The type check is exact, so a subclass of ErrorMessage or EmptyMessage does not
                // match here and ends in UnknownReplyException.
                if (responseType.Equals(typeof(ErrorMessage)))
                {
                    ErrorMessage errorMessage = (ErrorMessage)response;
                    throw errorMessage.Cause;
                }
                else if (!responseType.Equals(typeof(EmptyMessage)))
                {
                    throw new UnknownReplyException(response);
                }
            }
            // Reached only on an EmptyMessage reply, which the caller receives as null.
            return null;
        }

        protected override IList<ModuleDependency> ProvideDependencies(WorkUnit workUnit)
        {
            IList<ModuleDependency> deps = new List<ModuleDependency>();

            Stopwatch sw = Stopwatch.StartNew();
            // The list passed to ReflectionUtil is the exclusion list. The assembly defining ITask
            // is added so it is never returned as a dependency.
            List<String> assemblies = GetAssembliesToExclude();
            assemblies.Add(typeof(ITask).Assembly.FullName);
            // The assemblies of the task's type and of the tasks a composite holds, each once.
            List<ITask> tasks = new List<ITask>();
            tasks.Add(((ValderoTask)(workUnit)).UserTask);
            // Count is read again on each pass, so tasks appended by a composite are visited too,
            // and nested composites are expanded in turn. Example: composite C holding A and B
            // gives [C], then [C, A, B] after i = 0; A and B are handled at i = 1 and 2.
            for (int i = 0; i < tasks.Count; i++)
            {
                CompositeTask composite = tasks[i] as CompositeTask;
                if (composite != null)
                {
                    tasks.AddRange(composite.Tasks);
                }
                foreach (ModuleDependency dependency in ReflectionUtil.WrapDependencies(tasks[i].GetType(), assemblies.ToArray()))
                {
                    deps.Add(dependency);
                    // Each found assembly joins the exclusion list, so later tasks do not report
                    // it again.
                    assemblies.Add(dependency.AssemblyFullName);
                }
            }
            sw.Stop();
            return deps;
        }

        protected override void UpdateWorkUnit(WorkUnitStateInfo statusInfo, ValderoTask workUnit)
        {
            byte[] taskInstance= statusInfo.ObjectInstance;
            // A null instance leaves the current user task in place.
            if (taskInstance != null)
            {
                workUnit.UserTask = (ITask)IOUtil.Deserialize(taskInstance);
            }
        }

        protected override void SaveWorkUnitToCache(string cacheLocation, ValderoTask unit)
        {
            // The user task is stored beside the work unit so that the ValderoTask getter of the
            // cache item can reattach it on load.
            ValderoTaskCacheItem ati = new ValderoTaskCacheItem(unit, unit.UserTask);
            Byte[] serialized = IOUtil.Serialize(ati);
            IOUtil.WriteByteArrayToFile(cacheLocation, serialized);
        }

        protected override ValderoTask LoadWorkUnitFromCache(string cacheLocation)
        {
            ValderoTask task = null;
            // A missing payload, or one that is not a ValderoTaskCacheItem, yields null.
            Byte[] serialized = IOUtil.ReadByteArrayFromFile(cacheLocation);
            if (serialized != null)
            {
                ValderoTaskCacheItem ati = IOUtil.Deserialize(serialized) as ValderoTaskCacheItem;
                if (ati != null)
                {
                    task = ati.ValderoTask;
                }
            }
            return task;
        }
        #endregion

        internal static Uri GetClientUri(String scheme)
        {
            UriBuilder uriBuilder = new UriBuilder(scheme, Dns.GetHostName());
            uriBuilder.Path = "Valdero";
            return uriBuilder.Uri;
        }
    }

    [Serializable]
    internal class ValderoTaskCacheItem
    {
        /// <summary>
        /// An item built this way holds no work unit, so its getter returns null.
        /// </summary>
        public ValderoTaskCacheItem()
            : this(null, null)
        {
        }

        public ValderoTaskCacheItem(ValderoTask valderoTask, ITask userTask)
        {
            this.valderoTask = valderoTask;
            this.userTask = userTask;
        }

        private ITask userTask;
        private ValderoTask valderoTask;

        public ValderoTask ValderoTask
        {
            get
            {
                // The stored user task is copied back onto the work unit on every read, but only
                // when both are non-null; otherwise the work unit is returned as is.
                if (valderoTask != null)
                {
                    if (userTask != null)
                    {
                        valderoTask.UserTask = userTask;
                    }
                }
                return valderoTask;
            }
        }
    }
}
