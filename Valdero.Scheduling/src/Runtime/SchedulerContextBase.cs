/*
 * Links a scheduling algorithm to outside listeners. Assigning SchedulerAlgorithm subscribes the
 * context to the algorithm's AssignTask, ProvisionResources and ReleaseResources events and
 * re-raises them as TaskAssigned, ResourceProvisionRequested and ResourceReleaseRequested, with
 * the algorithm kept as sender. Subclasses use the protected Fire methods to raise resource and
 * task lifecycle events, with the context itself as sender. Each Fire method raises its event only
 * when there is a subscriber and catches any exception a handler throws, logging a warning through
 * the shared static logger instead of passing the exception back to the caller.
 */
using System;
using Valdero.Runtime;
using Valdero.Scheduling.Event;
using Valdero.Scheduling.Entity;
using Valdero.Reservation;
using Valdero.Provisioning;

namespace Valdero.Scheduling.Runtime
{
    public class SchedulerContextBase : ISchedulerContext
    {
        /// <summary>
        /// One logger shared by every context instance; only the Fire methods write to it.
        /// </summary>
        private static Logger logger=new Logger();
        #region ISchedulerContext Members

        private ISchedulingAlgorithm algorithm;
        public ISchedulingAlgorithm SchedulerAlgorithm
        {
            get
            {
                return this.algorithm;
            }
            set
            {
                // The value must not be null, because the next lines subscribe to its events.
                this.algorithm = value;
                this.algorithm.AssignTask += new EventHandler<SchedulingEventArgs>(this.AssignTask);
                this.algorithm.ProvisionResources += new EventHandler<ProvisionResourcesArgs>(this.ProvisionResources);
                this.algorithm.ReleaseResources += new EventHandler<ReleaseResourcesArgs>(this.ReleaseResources);
                // SetScheduler runs after the three subscriptions, so an algorithm that raises
                // events from inside SetScheduler already reaches this context's handlers.
                this.algorithm.SetScheduler(this);
            }
        }

        #endregion
        #region IScheduler Members

        /// <summary>
        /// Field-like events can only be invoked inside this class, so subclasses reach these
        /// listeners through the Fire methods, which always pass this context as sender.
        /// </summary>
        public virtual event EventHandler<ResourceEventArgs> ResourceDisconnected;

        public virtual event EventHandler<ResourceEventArgs> ResourceReconnected;

        public virtual event EventHandler<ProvisionEventArgs> ResourceProvisionProcessed;

        #endregion
        #region ITaskScheduler To ISchedulerContext

        public virtual event EventHandler<TaskEventArgs> TaskFinished;

        public virtual event EventHandler<TaskEventArgs> TaskFailed;

        public virtual event EventHandler<TaskEventArgs> TaskAborted; 
        public virtual event EventHandler<TaskEventArgs> TaskRequeued;

        /// <summary>
        /// TaskAssigned, ResourceProvisionRequested and ResourceReleaseRequested are raised by the
        /// forwarding handlers below rather than by Fire methods, and they pass on the algorithm's
        /// sender unchanged.
        /// </summary>
        public virtual event EventHandler<SchedulingEventArgs> TaskAssigned;

        public virtual event EventHandler<ProvisionResourcesArgs> ResourceProvisionRequested;

        public virtual event EventHandler<ReleaseResourcesArgs> ResourceReleaseRequested;

        #endregion

        /// <summary>
        /// the event handler for releasing the resources
        /// </summary>
        private void ReleaseResources(Object sender, ReleaseResourcesArgs e)
        {
            // With no subscriber, the algorithm's request is dropped without notice. Unlike in the
            // Fire methods, an exception thrown by a subscriber is not caught here and goes back
            // to the algorithm that raised the event.
            if (this.ResourceReleaseRequested != null)
            {
                this.ResourceReleaseRequested(sender, e);
            }
        }

        /// <summary>
        /// the event handler for provisioning resources
        /// </summary>
        private void ProvisionResources(Object sender, ProvisionResourcesArgs e)
        {
            // Same forwarding rule as for release requests: the ProvisionRequest is passed on as
            // received, and nothing is queued when no one is listening.
            if (this.ResourceProvisionRequested != null)
            {
                this.ResourceProvisionRequested(sender, e);
            }
        }

        /// <summary>
        /// the event handler for assigning tasks
        /// </summary>
        private void AssignTask(Object sender, SchedulingEventArgs e)
        {
            if (this.TaskAssigned != null)
            {
                this.TaskAssigned(sender, e);
            }
        }


        /// <summary>
        /// fire the resource connected event
        /// </summary>
        /// <param name="resourceId">reesource identifier</param>
        protected virtual void FireResourceReConnected(String resourceId)
        {
            // A handler that throws ends the multicast call, so handlers later in the invocation
            // list are skipped; the exception is only logged as a warning and the caller carries
            // on.
            try
            {
                if (ResourceReconnected != null)
                {
                    ResourceReconnected(this, new ResourceEventArgs(resourceId));
                }
            }
            catch (Exception e)
            {
                logger.Warn("Failed to reconnect the resource '" + resourceId + "' because of '" +
                                    e.Message);
            }
        }
        /// <summary>
        /// fire the resource connected event
        /// </summary>
        /// <param name="resourceId">reesource identifier</param>
        protected virtual void FireResourceReConnected(String resourceId,Resource updatedResource)
        {
            // Works like the one-argument overload, but subscribers also receive the updated
            // Resource through UpdatedResource, which is null in the one-argument form.
            try
            {
                if (ResourceReconnected != null)
                {
                    ResourceReconnected(this, new ResourceEventArgs(resourceId, updatedResource));
                }
            }
            catch (Exception e)
            {
                logger.Warn("Failed to reconnect the resource '" + resourceId + "' because of '" +
                                    e.Message);
            }
        }
        /// <summary>
        /// fire the resource disconnected event
        /// </summary>
        /// <param name="resourceId">resource identifier</param>
        protected virtual void FireResourceDisconnected(String resourceId)
        {
            // Subscribers get only the id; ResourceEventArgs.UpdatedResource stays null for
            // disconnections.
            try
            {
                if (ResourceDisconnected != null)
                {
                    ResourceDisconnected(this, new ResourceEventArgs(resourceId));
                }
            }
            catch (Exception e)
            {
                logger.Warn("Failed to disconnect the resource '" + resourceId + "' because of '" +
                                    e.Message);
            }
        }

        /// <summary>
        /// fire the task finshed event
        /// </summary>
        /// <param name="resourceId">resource identifier</param>
        /// <param name="taskId">task identifier</param>
        protected virtual void FireTaskFinished(String resourceId, String taskId)
        {
            try
            {
                // Logs the TaskFinished delegate value at info level on every call, before
                // checking for subscribers.
                logger.Info("FireTaskFinished:TaskFinished:" + TaskFinished);
                if (TaskFinished != null)
                {
                    TaskFinished(this, new TaskEventArgs(resourceId, taskId));
                }
            }
            catch (Exception e)
            {
                logger.Warn("Failed to propogate the task finished event for task '" + taskId + "' on resource '" + resourceId + "' because of '" +
                                    e.Message);
            }
        }
        /// <summary>
        /// fire the task failed event
        /// </summary>
        /// <param name="resourceId">resource identifier</param>
        /// <param name="taskId">task identifier</param>
        protected virtual bool FireTaskFailed(String resourceId, String taskId)
        {
            // Starts true, so the result is true when there is no subscriber or when every handler
            // returns normally; it is false only when a handler threw.
            bool test = true;
            try
            {
                if (TaskFailed != null)
                {
                    TaskFailed(this, new TaskEventArgs(resourceId, taskId));
                }
            }
            catch (Exception e)
            {
                // This overload also passes the exception object to the logger, while the other
                // Fire methods log only its message.
                logger.Warn("Failed to propogate the task failed event for task '" + taskId + "' on resource '" + resourceId + "' because of '" +
                                    e.Message, e);
                test= false;
            }
            return test;
        }
        /// <summary>
        /// fire the task requeued event
        /// </summary>
        /// <param name="resourceId">resource identifier</param>
        /// <param name="taskId">task identifier</param>
        protected virtual void FireTaskRequeued(String resourceId, String taskId)
        {
            try
            {
                if (TaskRequeued != null)
                {
                    // Requeue notices use the two-argument TaskEventArgs, so Preempted is always
                    // false for them.
                    TaskRequeued(this, new TaskEventArgs(resourceId, taskId));
                }
            }
            catch (Exception e)
            {
                logger.Warn("Failed to propogate the task finished event for task '" + taskId + "' on resource '" + resourceId + "' because of '" +
                                    e.Message);
            }
        }
        /// <summary>
        /// fire the task failed event
        /// </summary>
        /// <param name="resourceId">resource identifier</param>
        /// <param name="taskId">task identifier</param>
        /// <param name="preempted">flag indicating whether the task was preempted </param>
        protected virtual void FireTaskFailed(String resourceId, String taskId, bool preempted)
        {
            try
            {
                if (TaskFailed != null)
                {
                    // The preempted flag reaches subscribers through TaskEventArgs.Preempted; this
                    // overload returns nothing, so callers cannot tell whether a handler failed.
                    TaskFailed(this, new TaskEventArgs(resourceId, taskId, preempted));
                }
            }
            catch (Exception e)
            {
                logger.Warn("Failed to propogate the task failed event for task '" + taskId + "' on resource '" + resourceId + "' because of '" +
                                    e.Message);
            }
        }
        /// <summary>
        /// fire the task aborted event
        /// </summary>
        /// <param name="resourceId">resource identifier</param>
        /// <param name="taskId">task identifier</param>
        protected virtual void FireTaskAborted(String resourceId, String taskId)
        {
            try
            {
                if (TaskAborted != null)
                {
                    // Aborted tasks are reported with Preempted false, because the two-argument
                    // TaskEventArgs constructor is used.
                    TaskAborted(this, new TaskEventArgs(resourceId, taskId));
                }
            }
            catch (Exception e)
            {
                logger.Warn("Failed to propogate the task aborted event for task '" + taskId + "' on resource '" + resourceId + "' because of '" +
                                    e.Message);
            }
        }

        /// <summary>
        /// Notifies the resource provision processed event
        /// </summary>
        /// <param name="args"> event arguments </param>
        protected virtual void FireResourceProvisionProcessed(ProvisionEventArgs args)
        {
            try
            {
                if (ResourceProvisionProcessed != null)
                {
                    // The caller's args object is passed through as given, not wrapped or copied.
                    ResourceProvisionProcessed(this, args);
                }
            }
            catch (Exception e)
            {
                logger.Warn("Failed to propogate the resource provision processed event " +
                                    e.Message);
            }
        }
        #region IScheduler Members

        /// <summary>
        /// Protected so subclasses can use the handler directly; the virtual property stores
        /// whatever value is assigned, including null, and does nothing else.
        /// </summary>
        protected ISchedulingHandler schedulingHandler;

        public virtual ISchedulingHandler SchedulingHandler
        {
            get
            {
                return schedulingHandler;
            }
            set
            {
                this.schedulingHandler = value;
            }
        }
        #endregion
    }
}
