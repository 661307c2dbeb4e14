using System;
using System.Collections.Generic;
using Valdero.Entity;
using System.IO;
using System.Net;

namespace Valdero.Tasks
{
    ///<summary>
    /// This class provides a number of useful methods for performing remote task interaction with an Valdero cloud.
    ///</summary>
    public static class TaskManagerHelper
    {
        /// <summary>
        /// Starts thru the remote Task Scheduler the specified task.
        /// </summary>
        /// <param name="schedulerUri">The uri of the Task Scheduler</param>
        /// <param name="task">The task to be executed on the remote cloud</param>
        /// <param name="dependencies">The dependencies that must be satisfied for the successful execution of the task</param>
        /// <param name="credentials">The binary credentials of the user performing the submission</param>
        /// <returns>The status of the task that has been submitted</returns>
        public static WorkUnitState StartTask(Uri schedulerUri, ValderoTask task, IList<ModuleDependency> dependencies, byte[] credentials)
        {
            IList<ValderoTask> tasks = new List<ValderoTask>();
            tasks.Add(task);
            IDictionary<String, IList<ModuleDependency>> tdm = new Dictionary<String, IList<ModuleDependency>>();
            tdm.Add(task.Id, dependencies);
            WorkUnitState[] states = StartTasks(schedulerUri, tasks, tdm, credentials);
            return states[0];
        }

        /// <summary>
        /// Starts thru the remote Task Scheduler the specified list of tasks.
        /// </summary>
        /// <param name="schedulerUri">The uri of the Task Scheduler</param>
        /// <param name="tasks">The list of tasks to be executed on the remote cloud</param>
        /// <param name="dependencies">The dependencies that must be satisfied for the successful execution of the tasks</param>
        /// <param name="credentials">The binary credentials of the user performing the submission</param>
        /// <returns>The list of initial status of the tasks that have been submitted</returns>
        /// <exception cref="UnknownReplyException">if the scheduler returned a reply that was not expected</exception>
        public static WorkUnitState[] StartTasks(Uri schedulerUri, IList<ValderoTask> tasks, IDictionary<String, IList<ModuleDependency>> dependencies, byte[] credentials)
        {
            WorkUnitState[] states = new WorkUnitState[tasks.Count];
            IList<TaskSubmissionInfo> taskList = new List<TaskSubmissionInfo>();
            foreach (ValderoTask task in tasks)
            {
                byte[] taskInstance = IOUtil.Serialize(task.UserTask);
                TaskSubmissionInfo valderoTask = new TaskSubmissionInfo(task, dependencies[task.Id], taskInstance);
                taskList.Add(valderoTask);
            }
            TaskSubmissionInfo[] valderoTasks = Util.ListToArray<TaskSubmissionInfo>(taskList);
            WorkUnitSubmitMessage msgSubmit = new WorkUnitSubmitMessage(TaskConstants.TaskClient, TaskConstants.TaskSchedulerService, valderoTasks);
            msgSubmit.SecurityToken = credentials;
            String sender = GetClientUri(schedulerUri.Scheme).ToString();
            Message response = MessageDispatcher.SendMessage(sender, schedulerUri.ToString(), msgSubmit);
            WorkUnitSubmissionReplyMessage msgSubmitResponse = response as WorkUnitSubmissionReplyMessage;
            if (msgSubmitResponse != null)
            {
                int i = 0;
                foreach (ValderoTask task in tasks)
                {
                    WorkUnitSubmissionReply reply = msgSubmitResponse.GetState(task.Id);
                    states[i++] = reply.State;
                }
            }
            else
            {
                Type responseType = response.GetType();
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

            return states;
        }
        /// <summary>
        /// Submits to the Task scheduler an application.
        /// </summary>
        /// <param name="schedulerUri">The uri of the scheduler to which send the application to</param>
        /// <param name="application">The application data to be submitted</param>
        /// <param name="credentials">The binary credential of the user performing the submission</param>
        public static void SubmitApplication(Uri schedulerUri, ApplicationData application, byte[] credentials)
        {
            ApplicationSubmissionMessage message = new ApplicationSubmissionMessage(TaskConstants.TaskClient, TaskConstants.TaskSchedulerService, application);
            message.SecurityToken = credentials;
            String sender = GetClientUri(schedulerUri.Scheme).ToString();
            Message response = MessageDispatcher.SendMessage(sender, schedulerUri.ToString(), message);
            Type responseType = response.GetType();
            if (responseType.Equals(typeof(ErrorMessage)))
            {
                ErrorMessage errorMessage = (ErrorMessage)response;
                throw errorMessage.Cause;
            }
            else if ((!responseType.Equals(typeof(EmptyMessage))) && (!responseType.Equals(typeof(ApplicationSetupMessage))))
            {
                throw new UnknownReplyException(response);
            }
        }

        /// <summary>
        /// Requests the Task scheduler the abortion of the specified remote task.
        /// </summary>
        /// <param name="schedulerUri">The uri of the scheduler to which send the request to</param>
        /// <param name="appId">The identifier of the remote application</param>
        /// <param name="taskId">The identifier of the remote task</param>
        /// <param name="credentials">The binary credential of the user performing the submission</param>
        /// <exception cref="InvalidOperationException">if error massage have been returned</exception>
        /// <exception cref="UnknownReplyException">if the scheduler returned a reply that was not expected</exception>
        public static void AbortTask(Uri schedulerUri, String appId, String taskId, byte[] credentials)
        {
            Uri senderUri = GetClientUri(schedulerUri.Scheme);
            WorkUnitAbortMessage abortTaskMessage = new WorkUnitAbortMessage(TaskConstants.TaskClient, TaskConstants.TaskSchedulerService, appId, taskId);
            abortTaskMessage.SecurityToken = credentials;
            Message response = MessageDispatcher.SendMessage(senderUri.ToString(), schedulerUri.ToString(), abortTaskMessage);
            WorkUnitStatusMessage statusMessage;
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

        /// <summary>
        /// Queries the task scheduler to return the status of the specified remote task.
        /// </summary>
        /// <param name="schedulerUri">The uri of the remote scheduler</param>
        /// <param name="appId">The identifier of the application housing the task</param>
        /// <param name="taskId">The task to be queried</param>
        /// <param name="credentials">The binary credential of the user perfoming the task</param>
        /// <returns>Information about the status of the task</returns>
        public static WorkUnitStateInfo GetRemoteTaskStatus(Uri schedulerUri, String appId, String taskId, byte[] credentials)
        {
            WorkUnitStateInfo stateInfo = null;
            IList<String> taskIds = new List<String>();
            taskIds.Add(taskId);
            IList<WorkUnitStateInfo> taskStates = GetRemoteTaskStatus(schedulerUri, appId, taskIds, credentials);
            foreach (WorkUnitStateInfo info in taskStates)
            {
                stateInfo = info;
                break;
            }
            return stateInfo;
        }

        /// <summary>
        /// Queries the task scheduler to return the status of the specified list of remote tasks.
        /// </summary>
        /// <param name="schedulerUri">The uri of the remote scheduler</param>
        /// <param name="appId">The identifier of the application housing the task</param>
        /// <param name="taskIds">The list of tasks to be queried</param>
        /// <param name="credentials">The binary credential of the user perfoming the task</param>
        /// <returns>The list of information about the status of the task</returns>
        /// <exception cref="UnknownReplyException">if the scheduler returned a reply that was not expected.</exception>
        public static IList<WorkUnitStateInfo> GetRemoteTaskStatus(Uri schedulerUri, String appId, IList<String> taskIds, byte[] credentials)
        {
            IList<WorkUnitStateInfo> status = null;
            WorkUnitQueryMessage message = new WorkUnitQueryMessage(TaskConstants.TaskClient, TaskConstants.TaskSchedulerService, appId, taskIds);
            message.SecurityToken = credentials;
            String sender = GetClientUri(schedulerUri.Scheme).ToString();
            Message response = MessageDispatcher.SendMessage(sender, schedulerUri.ToString(), message);
            Type responseType = response.GetType();
            if (responseType.Equals(typeof(WorkUnitQueryResponseMessage)))
            {
                WorkUnitQueryResponseMessage queryResponse = response as WorkUnitQueryResponseMessage;
                status = queryResponse.Status;
            }
            else if (responseType.Equals(typeof(ErrorMessage)))
            {
                throw ((ErrorMessage)response).Cause;
            }
            else
            {
                throw new UnknownReplyException(response);
            }
            return status;
        }

        internal static Uri GetClientUri(String scheme)
        {
            UriBuilder uriBuilder = new UriBuilder(scheme, Dns.GetHostName());
            uriBuilder.Path = "Valdero";
            return uriBuilder.Uri;
        }

    }
}
