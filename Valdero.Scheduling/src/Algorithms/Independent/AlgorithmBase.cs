using System;
using System.Collections.Generic;
using System.Threading;

using Valdero.Persistence;
using Valdero.Provisioning;
using Valdero.Scheduling.Entity;
using Valdero.Scheduling.Event;

namespace Valdero.Scheduling.Algorithms.Independent
{
    /// <summary>
    /// Base of the independent scheduling algorithms. It runs the scheduling loop, keeps the task
    /// queue (first in, first out unless a subclass overrides the queue members), the known
    /// resources and the placements, and keeps them up to date from the events of the scheduler
    /// context. Subclasses keep their own list of free resources and choose what to schedule in
    /// <see cref="Schedule"/>. Every member locks <see cref="synchLock"/>, which is re-entrant, so
    /// subclasses may call them while holding it.
    /// </summary>
    public abstract class AlgorithmBase : ISchedulingAlgorithm
    {
        #region Protected Fields

        /// <summary>
        /// Logger shared by the algorithms.
        /// </summary>
        protected static readonly Logger _logger = new Logger();

        /// <summary>
        /// Lock guarding the queue, the resources and the subclass state.
        /// </summary>
        protected readonly object synchLock = new object();

        /// <summary>
        /// Set when there may be something to schedule; reset by <see cref="Schedule"/> when
        /// nothing can be done, which blocks the scheduling loop.
        /// </summary>
        protected ManualResetEvent canSchedule = new ManualResetEvent(false);

        /// <summary>
        /// Every task the algorithm tracks, queued or placed, by identifier.
        /// </summary>
        protected Dictionary<string, Task> allTasks = new Dictionary<string, Task>();

        #endregion

        #region Private Fields

        /// <summary>
        /// The waiting tasks, head first.
        /// </summary>
        private List<Task> taskQueue = new List<Task>();

        /// <summary>
        /// Every resource the algorithm knows, by identifier; disconnected ones are kept so that
        /// they can reconnect.
        /// </summary>
        private Dictionary<string, Resource> resources = new Dictionary<string, Resource>();

        /// <summary>
        /// Resources each tracked task has been placed on, by task identifier.
        /// </summary>
        private Dictionary<string, List<string>> placements = new Dictionary<string, List<string>>();

        /// <summary>
        /// Tasks assigned in place of a preempted task, by the identifier of the preempted task;
        /// each takes the slot once the preempted task leaves its resource.
        /// </summary>
        private Dictionary<string, Task> preemptions = new Dictionary<string, Task>();

        private ISchedulerContext scheduler;

        private volatile bool stopped = false;

        #endregion

        #region ISchedulingAlgorithm Members

        /// <summary>
        /// Raised when a task is placed on a resource.
        /// </summary>
        public event EventHandler<SchedulingEventArgs> AssignTask;

        /// <summary>
        /// Raised when the algorithm asks for more resources.
        /// </summary>
        public event EventHandler<ProvisionResourcesArgs> ProvisionResources;

        /// <summary>
        /// Raised when the algorithm gives resources back.
        /// </summary>
        public event EventHandler<ReleaseResourcesArgs> ReleaseResources;

        /// <summary>
        /// Gets whether the algorithm asks for resources; false unless overridden.
        /// </summary>
        public virtual bool SupportsProvisioning
        {
            get { return false; }
        }

        /// <summary>
        /// Runs the scheduling loop on the calling thread until <see cref="Stop"/> is called: it
        /// waits for <see cref="canSchedule"/> and calls <see cref="Schedule"/>. An exception from
        /// a pass is logged and the loop waits for the next change.
        /// </summary>
        public virtual void Start()
        {
            while (!stopped)
            {
                canSchedule.WaitOne();
                if (stopped)
                {
                    break;
                }
                try
                {
                    Schedule();
                }
                catch (Exception ex)
                {
                    // A pass ends this way when nothing is queued (the queues throw when empty).
                    // The loop waits again unless work came in meanwhile: the check and the reset
                    // hold the lock that adding tasks and freeing resources take.
                    _logger.Debug("Scheduling pass ended by " + ex.GetType().Name + ": " + ex.Message);
                    lock (synchLock)
                    {
                        if (TasksInQueue == 0 || !HaveFreeResources())
                        {
                            canSchedule.Reset();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ends the scheduling loop.
        /// </summary>
        public virtual void Stop()
        {
            stopped = true;
            canSchedule.Set();
        }

        /// <summary>
        /// Queues the given tasks and wakes the scheduling loop.
        /// </summary>
        public void AddTasks(params Task[] tasks)
        {
            lock (synchLock)
            {
                foreach (Task task in tasks)
                {
                    if (task != null)
                    {
                        EnqueTask(task);
                        PostProcessTask(task);
                    }
                }
                canSchedule.Set();
            }
        }

        /// <summary>
        /// Registers the given resources, offers the connected ones with free slots for
        /// scheduling and wakes the scheduling loop.
        /// </summary>
        public void AddResources(params Resource[] resources)
        {
            lock (synchLock)
            {
                foreach (Resource resource in resources)
                {
                    if (resource != null)
                    {
                        resource.JoinedDateTime = DateTime.Now;
                        this.resources[resource.Id] = resource;
                        OfferResource(resource);
                    }
                }
                canSchedule.Set();
            }
        }

        /// <summary>
        /// Binds the algorithm to the scheduler context and follows its task and resource events.
        /// </summary>
        public void SetScheduler(ISchedulerContext scheduler)
        {
            this.scheduler = scheduler;
            scheduler.TaskFinished += OnTaskFinished;
            scheduler.TaskFailed += OnTaskFailed;
            scheduler.TaskAborted += OnTaskAborted;
            scheduler.TaskRequeued += OnTaskRequeued;
            scheduler.ResourceDisconnected += OnResourceDisconnected;
            scheduler.ResourceReconnected += OnResourceReconnected;
            scheduler.ResourceProvisionProcessed += ResourceProvisioningProcessed;
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Gets the scheduler context the algorithm is bound to, or null before
        /// <see cref="SetScheduler"/>.
        /// </summary>
        protected ISchedulerContext Scheduler
        {
            get { return scheduler; }
        }

        /// <summary>
        /// Gets the application store of the scheduler's handler, or null when there is none yet.
        /// </summary>
        protected IApplicationStore ApplicationStore
        {
            get { return scheduler?.SchedulingHandler?.ApplicationStore; }
        }

        /// <summary>
        /// Gets the number of waiting tasks.
        /// </summary>
        protected virtual int TasksInQueue
        {
            get
            {
                lock (synchLock)
                {
                    return taskQueue.Count;
                }
            }
        }

        #endregion

        #region Subclass Hooks

        /// <summary>
        /// Offers a resource with free slots for scheduling.
        /// </summary>
        protected abstract void AddFreeResource(Resource r);

        /// <summary>
        /// Withdraws a resource from scheduling.
        /// </summary>
        protected abstract void RemoveFreeResource(Resource r);

        /// <summary>
        /// Gets whether a resource is offered for scheduling.
        /// </summary>
        protected abstract bool HaveFreeResources();

        /// <summary>
        /// Performs one scheduling pass; resets <see cref="canSchedule"/> when nothing can be done.
        /// </summary>
        protected abstract void Schedule();

        /// <summary>
        /// Called after each change of a task's status: queued, scheduled, completed, failed,
        /// aborted or requeued.
        /// </summary>
        protected virtual void PostProcessTask(Task task)
        {
            _logger.Debug("Task {0} of application {1} is {2}.", task.Id, task.ApplicationId, task.Status);
        }

        /// <summary>
        /// Handles the outcome of a provisioning request; the resources it brings join through
        /// <see cref="AddResources"/>.
        /// </summary>
        protected virtual void ResourceProvisioningProcessed(object sender, ProvisionEventArgs e)
        {
            _logger.Debug("Provisioning request {0} ended as {1}.", e.Response.RequestId, e.Response.Status);
        }

        #endregion

        #region Task Queue

        /// <summary>
        /// Queues a task at the tail, unless it is already queued, and wakes the scheduling loop.
        /// </summary>
        protected virtual void EnqueTask(Task t)
        {
            lock (synchLock)
            {
                t.Status = TaskStatus.Queued;
                t.QueueTime = DateTime.Now;
                allTasks[t.Id] = t;
                if (!taskQueue.Contains(t))
                {
                    taskQueue.Add(t);
                }
                canSchedule.Set();
            }
        }

        /// <summary>
        /// Removes and returns the task at the head of the queue.
        /// </summary>
        /// <exception cref="InvalidOperationException">The queue is empty.</exception>
        protected virtual Task GetNextTask()
        {
            return GetNextTask(true, null);
        }

        /// <summary>
        /// Returns the task at the head of the queue, removing it when <paramref name="remove"/>
        /// is true.
        /// </summary>
        /// <exception cref="InvalidOperationException">The queue is empty.</exception>
        protected Task GetNextTask(bool remove)
        {
            return remove ? GetNextTask() : GetNextTask(false, null);
        }

        /// <summary>
        /// Removes and returns the first queued task whose application is not excluded.
        /// </summary>
        /// <exception cref="InvalidOperationException">No such task is queued.</exception>
        protected Task GetNextTask(List<string> excludedApplications)
        {
            return GetNextTask(true, excludedApplications);
        }

        /// <summary>
        /// Returns the first queued task whose application is not excluded, removing it when
        /// <paramref name="remove"/> is true.
        /// </summary>
        /// <exception cref="InvalidOperationException">No such task is queued.</exception>
        protected Task GetNextTask(bool remove, List<string> excludedApplications)
        {
            lock (synchLock)
            {
                int index = taskQueue.FindIndex(delegate(Task t)
                {
                    return excludedApplications == null || !excludedApplications.Contains(t.ApplicationId);
                });
                if (index < 0)
                {
                    throw new InvalidOperationException("No task to schedule is queued.");
                }
                Task task = taskQueue[index];
                if (remove)
                {
                    taskQueue.RemoveAt(index);
                }
                return task;
            }
        }

        /// <summary>
        /// Gets a tracked task by identifier, or null.
        /// </summary>
        protected Task GetTaskByID(string id)
        {
            lock (synchLock)
            {
                Task task;
                return id != null && allTasks.TryGetValue(id, out task) ? task : null;
            }
        }

        #endregion

        #region Placement

        /// <summary>
        /// Places a task on the first connected resource of the list with a free slot. Without
        /// such a resource the task goes back to the queue and scheduling waits for a change.
        /// </summary>
        protected void StartScheduleTask(IList<Resource> free, Task task)
        {
            if (task == null)
            {
                return;
            }
            lock (synchLock)
            {
                foreach (Resource r in free)
                {
                    if (r.IsConnected && r.FreeSlots > 0)
                    {
                        ScheduleTask(r, task);
                        return;
                    }
                }
                EnqueTask(task);
                canSchedule.Reset();
            }
        }

        /// <summary>
        /// Places a task on a resource, withdraws the resource when it has no free slot left and
        /// raises <see cref="AssignTask"/>.
        /// </summary>
        protected void ScheduleTask(Resource r, Task task)
        {
            lock (synchLock)
            {
                r.AddTask(task);
                MarkScheduled(r, task);
                if (r.FreeSlots == 0)
                {
                    RemoveFreeResource(r);
                }
                PostProcessTask(task);
                Raise(AssignTask, new SchedulingEventArgs(r, task));
            }
        }

        /// <summary>
        /// Assigns a task to an occupied resource in place of the preempted task, and raises
        /// <see cref="AssignTask"/> naming it; the task takes the slot when the scheduler reports
        /// the preempted task as failed.
        /// </summary>
        protected void FireAssignTask(Resource r, Task task, string preemptedTaskId)
        {
            lock (synchLock)
            {
                MarkScheduled(r, task);
                preemptions[preemptedTaskId] = task;
                PostProcessTask(task);
                Raise(AssignTask, new SchedulingEventArgs(r, task, preemptedTaskId));
            }
        }

        /// <summary>
        /// Asks the scheduler for resources.
        /// </summary>
        protected void FireProvisionResources(ProvisionRequest request)
        {
            Raise(ProvisionResources, new ProvisionResourcesArgs(request));
        }

        /// <summary>
        /// Asks the scheduler to release resources.
        /// </summary>
        protected void FireReleaseResources(List<string> resourceIds)
        {
            Raise(ReleaseResources, new ReleaseResourcesArgs(resourceIds));
        }

        /// <summary>
        /// Gets whether the task has been placed on the resource before.
        /// </summary>
        protected bool HasTaskAssignedBefore(string taskId, string resourceId)
        {
            lock (synchLock)
            {
                List<string> used;
                return placements.TryGetValue(taskId, out used) && used.Contains(resourceId);
            }
        }

        #endregion

        #region Resources

        /// <summary>
        /// Gets a known resource by identifier, or null.
        /// </summary>
        protected Resource GetResourceByID(string id)
        {
            lock (synchLock)
            {
                Resource r;
                return id != null && resources.TryGetValue(id, out r) ? r : null;
            }
        }

        /// <summary>
        /// Gets a new list of the connected resources.
        /// </summary>
        protected List<Resource> GetConnectedResources()
        {
            lock (synchLock)
            {
                List<Resource> connected = new List<Resource>();
                foreach (Resource r in resources.Values)
                {
                    if (r.IsConnected)
                    {
                        connected.Add(r);
                    }
                }
                return connected;
            }
        }

        /// <summary>
        /// Gets the connected resources that run tasks.
        /// </summary>
        protected IList<Resource> GetOccupiedResources()
        {
            return GetConnectedResources().FindAll(delegate(Resource r) { return r.AssignedTasks.Count > 0; });
        }

        /// <summary>
        /// Marks a resource disconnected and withdraws it from scheduling; it stays known so that
        /// it can reconnect.
        /// </summary>
        protected virtual void DoDisconnectResource(string id)
        {
            lock (synchLock)
            {
                Resource r = GetResourceByID(id);
                if (r != null)
                {
                    r.IsConnected = false;
                    RemoveFreeResource(r);
                }
            }
        }

        #endregion

        #region Scheduler Context Events

        private void OnTaskFinished(object sender, TaskEventArgs e)
        {
            End(e, TaskStatus.Completed, false);
        }

        /// <summary>
        /// A failed or preempted task is queued again: the scheduler dispatches a task only while
        /// its work unit is queued and aborts it otherwise.
        /// </summary>
        private void OnTaskFailed(object sender, TaskEventArgs e)
        {
            End(e, e.Preempted ? TaskStatus.Requeued : TaskStatus.Failed, true);
        }

        private void OnTaskAborted(object sender, TaskEventArgs e)
        {
            End(e, TaskStatus.Aborted, false);
        }

        private void OnTaskRequeued(object sender, TaskEventArgs e)
        {
            End(e, TaskStatus.Requeued, true);
        }

        /// <summary>
        /// Takes the task of the event off its resource with its new status, then queues it again
        /// or forgets it.
        /// </summary>
        private void End(TaskEventArgs e, TaskStatus status, bool requeue)
        {
            lock (synchLock)
            {
                Task task = Leave(e);
                if (task != null)
                {
                    task.Status = status;
                    if (status == TaskStatus.Completed)
                    {
                        task.CompletionTime = DateTime.Now;
                    }
                    PostProcessTask(task);
                    if (requeue)
                    {
                        EnqueTask(task);
                    }
                    else
                    {
                        Forget(task);
                    }
                }
            }
        }

        private void OnResourceDisconnected(object sender, ResourceEventArgs e)
        {
            DoDisconnectResource(e.ResourceId);
        }

        /// <summary>
        /// A reconnected resource comes back with the updated settings when given, otherwise as
        /// it was.
        /// </summary>
        private void OnResourceReconnected(object sender, ResourceEventArgs e)
        {
            lock (synchLock)
            {
                Resource known = GetResourceByID(e.ResourceId);
                Resource r = e.UpdatedResource ?? known;
                if (r != null)
                {
                    if (known != null && !ReferenceEquals(known, r))
                    {
                        RemoveFreeResource(known);
                        r.JoinedDateTime = known.JoinedDateTime;
                    }
                    r.IsConnected = true;
                    resources[e.ResourceId] = r;
                    OfferResource(r);
                    canSchedule.Set();
                }
            }
        }

        #endregion

        #region Private Helpers

        private void MarkScheduled(Resource r, Task task)
        {
            task.Status = TaskStatus.Scheduled;
            task.ScheduleTime = DateTime.Now;
            task.AllocatedResource = r.Id;
            allTasks[task.Id] = task;
            List<string> used;
            if (!placements.TryGetValue(task.Id, out used))
            {
                placements[task.Id] = used = new List<string>();
            }
            used.Add(r.Id);
        }

        /// <summary>
        /// Takes the task of the event out of the queue and off its resource, gives the slot to a
        /// task waiting on its preemption or offers the resource again, and wakes the loop.
        /// Returns the task, or null when it is not known.
        /// </summary>
        private Task Leave(TaskEventArgs e)
        {
            Task task = GetTaskByID(e.TaskId);
            Resource r = GetResourceByID(e.ResourceId ?? (task != null ? task.AllocatedResource : null));
            if (task == null && r != null)
            {
                task = new List<Task>(r.AssignedTasks).Find(delegate(Task t) { return t.Id == e.TaskId; });
            }
            if (task == null)
            {
                _logger.Debug("Event for unknown task {0} ignored.", e.TaskId);
                return null;
            }
            taskQueue.Remove(task);
            if (r != null)
            {
                r.RemoveTask(task);
                Task waiting;
                if (preemptions.TryGetValue(task.Id, out waiting))
                {
                    preemptions.Remove(task.Id);
                    if (r.FreeSlots > 0 && !r.AssignedTasks.Contains(waiting))
                    {
                        r.AddTask(waiting);
                    }
                }
                OfferResource(r);
            }
            canSchedule.Set();
            return task;
        }

        private void Forget(Task task)
        {
            allTasks.Remove(task.Id);
            placements.Remove(task.Id);
        }

        private void OfferResource(Resource r)
        {
            if (r.IsConnected && r.FreeSlots > 0)
            {
                AddFreeResource(r);
            }
        }

        private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }

        #endregion
    }
}
