using System;
using System.Collections.Generic;
using Valdero.Scheduling.Entity;
using Valdero.Provisioning;

using Valdero.Runtime;


using Valdero.Entity;

namespace Valdero.Scheduling.Algorithms.Independent
{
    /// <summary>
    /// The fixed priority preemption algorithm implements task scheduling considering their priority.
    /// All the tasks submitted are queued considering their priority: tasks that have a higher priority are scheduled 
    /// first. 
    /// </summary>
	public class FixedPriorityPreemptionAlgorithm : AlgorithmBase
    {
        #region Constructor
        /// <summary>
        /// The constructor sets up the data structures used for scheduling.
        /// </summary>
		public FixedPriorityPreemptionAlgorithm()
			: base()
        {
			// Every priority value must have a queue, since the lookups below index the dictionary
			// directly.
			taskQueue[Priority.Low] = new Queue<Task>();
			taskQueue[Priority.Below] = new Queue<Task>();
			taskQueue[Priority.Stat] = new Queue<Task>();
			taskQueue[Priority.High] = new Queue<Task>();
            taskQueue[Priority.Critical] = new Queue<Task>();
        }
        #endregion

        #region Scheduling policy and properties
        /// <summary>
        /// Stores free resources available
        /// </summary>
        private List<Resource> freeResources = new List<Resource>();
        /// <summary>
        /// Stores the preemption policy
        /// </summary>
        private PreemptionPolicy policy = PreemptionPolicy.Graceful;

        #region Property
        /// <summary>
        /// Specifies the preemption policy to be used by the scheduling algorithm.
        /// With Graceful preemption policy, the algorithm preempts task execution only
        /// if there are not free resources to schedule an incoming task, and in order to 
        /// find a resource to schedule the task with the highest priority.
        /// With Immediate preemption policy, tasks are immediately preempted in order to schedule
        /// the higher priority tasks.
        /// </summary>
		public PreemptionPolicy PreemptionStrategy
        {
            get { return policy; }
            set { policy = value; }
        }
        #endregion
        #endregion

        #region Task queue and helper methods
        /// <summary>
        /// Stores the task queues for each priority value.
        /// </summary>
		private Dictionary<Priority, Queue<Task>> taskQueue = new Dictionary<Priority, Queue<Task>>();

        /// <summary>
        /// Stores resources available for execution if they are connected and
        /// have free availability.
        /// </summary>
        /// <param name="r">The newly available resource</param>
        protected override void AddFreeResource(Resource r)
        {
            lock (synchLock)
            {
                int tag = DebugUtil.EnterLock();
                // Only connected resources with a free slot are kept. Remove then Add prevents
                // duplicates.
                if (r.IsConnected && r.FreeSlots > 0)
                {
                    freeResources.Remove(r);
                    freeResources.Add(r);
                }
                DebugUtil.ExitLock(tag);
            }
        }
        /// <summary>
        /// Remove the given resource from the collection of free resources identified
        /// so far.
        /// </summary>
        /// <param name="r">The resource unregistered from the algorithm</param>
        protected override void RemoveFreeResource(Resource r)
        {
            lock (synchLock)
            {
                int tag = DebugUtil.EnterLock();
                freeResources.Remove(r);
                DebugUtil.ExitLock(tag);
            }
        }
		/// <summary>
		/// Checks if there are free resources available
		/// </summary>
		/// <returns>True if there are free resources</returns>
		protected override bool HaveFreeResources()
        {
			bool freeResources = false;
			lock( synchLock ) {
				int tag = DebugUtil.EnterLock();
				freeResources = this.freeResources.Count > 0;
				DebugUtil.ExitLock(tag);
			}
			return freeResources;
        }
        #endregion

		/// <summary>
		/// Retrieves the next task to be scheduled for execution and assigns it to a free resource , given the
        /// preemption policy currently set.
		/// </summary>
		protected override void Schedule()
		{
			lock( synchLock ) {
				int tag = DebugUtil.EnterLock();

                // The head task is only peeked here. The schedule methods dequeue it once a slot
                // is found.
                Task task = PeekNextTask();

				if (task != null)
				{
                    if (PreemptionStrategy == PreemptionPolicy.Immediate)
                    {
                        ImmediatePreemptionSchedule(task);
                    }
                    else
                    {
                        // The graceful path ignores the peeked task and dequeues the highest
                        // priority one itself.
                        GracefulPreemptionSchedule();
                    }
				}
				else
				{
					// Scheduling pauses until a new task or resource sets canSchedule again.
					canSchedule.Reset();
				}
				DebugUtil.ExitLock(tag);
			}
        }

        private void GracefulPreemptionSchedule()
        {
            if (HaveFreeResources() && TasksInQueue > 0)
            {
                StartScheduleTask(freeResources.AsReadOnly(), GetNextTask());                
            }
            else
            {
                // Scheduling pauses until a new task or resource sets canSchedule again.
                canSchedule.Reset();
            }
        }

        private void ImmediatePreemptionSchedule(Task task)
        {
            if (TasksInQueue > 0)  
            {
                if (!HaveFreeResources())
                {
                    PreemptTask(task);
                }
                else
                {
                    StartScheduleTask(freeResources.AsReadOnly(), GetNextTask());
                }
            }
        }

        /// <summary>
        /// Implements the preemption of running tasks in favour of higher priority tasks waiting in the queue.
        /// The preemption is executed only if there are tasks in queue, there are not free resources
        /// and the preemption policy is Immediate.
        /// The method searches the occupied resources for one which is running a preemptable task
        /// having a lower priority. As soon as one is found, the next task in the queue is removed and
        /// assigned to the resource in place of the running task. If no such resource is found, 
        /// scheduling is suspended.
        /// </summary>
        private void PreemptTask(Task task)
        {
            if(TasksInQueue > 0 && !HaveFreeResources()  
                && PreemptionStrategy == PreemptionPolicy.Immediate)
            {
                IList<Resource> occupied = GetOccupiedResources();

                bool scheduled = false;
                foreach (Resource res in occupied)
                {
                    scheduled = false;
                    // A resource is skipped if it has already run this task, so a preempted task
                    // is not sent back to the same resource.
                    if (res.IsConnected 
                        && !HasTaskAssignedBefore(task.Id, res.Id))
                    {
                        foreach (Task t in res.AssignedTasks)
                        {
                            // A lower Priority value means lower urgency here. Only tasks marked
                            // preemptable can be displaced.
                            if (t.Priority < task.Priority
                                && t.Preemptable)
                            {

                                // GetNextTask dequeues the highest priority task, which may not be
                                // the task passed in.
                                Task newRes = GetNextTask();
                                FireAssignTask(res, newRes, t.Id);
                                scheduled = true;
                                break;
                            }
                        }
                    }
                    if (scheduled)
                    {
                        break;
                    }
                }

                if (!scheduled)
                {
                    // If no resource can be preempted, scheduling is suspended until something
                    // sets canSchedule again.
                    canSchedule.Reset();
                }
            }
        }

		private Task PeekNextTask() {
			Task task = null;
			lock( synchLock ) {
				int tag = DebugUtil.EnterLock();
				if (taskQueue[Priority.Critical].Count > 0)
				{
					task = taskQueue[Priority.Critical].Peek();
				}
				else if (taskQueue[Priority.High].Count > 0)
				{
					task = taskQueue[Priority.High].Peek();
				}
				else if (taskQueue[Priority.Stat].Count > 0)
				{
					task = taskQueue[Priority.Stat].Peek();
				}
				else if (taskQueue[Priority.Below].Count > 0)
				{
					task = taskQueue[Priority.Below].Peek();
				}
				else if (taskQueue[Priority.Low].Count > 0)
				{
					// The Low queue is peeked last; with every queue empty no task is returned.
					task = taskQueue[Priority.Low].Peek();
				}
				DebugUtil.ExitLock(tag);
			}
			return task;
		}
        /// <summary>
        /// retrieves the task form the head of the queue
        /// with the highest priority available
        /// </summary>
        /// <returns>Task to schedule</returns>
		protected override Task GetNextTask()
        {
            Task task = null;
			lock (synchLock)
			{
				int tag = DebugUtil.EnterLock();
				if (taskQueue[Priority.Critical].Count > 0)
				{
					task = taskQueue[Priority.Critical].Dequeue();
				}
				else if (taskQueue[Priority.High].Count > 0)
				{
					task = taskQueue[Priority.High].Dequeue();
				}
				else if (taskQueue[Priority.Stat].Count > 0)
				{
					task = taskQueue[Priority.Stat].Dequeue();
				}
				else if (taskQueue[Priority.Below].Count > 0)
				{
					task = taskQueue[Priority.Below].Dequeue();
				}
				else
				{
					// Falling through to Low on empty queues makes Dequeue throw
					// InvalidOperationException.
					task = taskQueue[Priority.Low].Dequeue();
				}
				DebugUtil.ExitLock(tag);
			}
			return task;
        }
		/// <summary>
		/// Retrieves the number of waiting tasks in the queue.
		/// </summary>
		protected override int TasksInQueue {
			// This count is read without taking synchLock.
			get {
				int count = 0;
				foreach( Queue<Task> q in taskQueue.Values )
					count += q.Count;
				return count;
			}
		}
        /// <summary>
        /// Enqueue a task using the priority as the key to identify the 
        /// queue to be used.
        /// </summary>
        /// <param name="t">A task instance to enqueue</param>
        protected override void EnqueTask(Task t)
        {
            lock(synchLock)
            {
                int tag = DebugUtil.EnterLock();
                if (t != null)
                {
                    t.Status = TaskStatus.Queued;
					int key = DebugUtil.Track();
					DebugUtil.Debug(key,"FixedPriorityPreemptionAlgorithm: Adding tasks {0} to the queue.", new object[] { t.Id });
					this.allTasks[t.Id] = t;

                    // A task already in its priority queue is not added again. Its status is still
                    // reset to Queued.
                    if (!taskQueue[t.Priority].Contains(t))
                    {
                        taskQueue[t.Priority].Enqueue(t);
                    }

                    canSchedule.Set();
                    // Enqueuing can preempt running work at once when the Immediate policy is set.
                    PreemptTask(t);
                }
                DebugUtil.ExitLock(tag);
            }
        }
    }
}
