using System;
using System.Threading;
using System.Collections.Generic;

namespace Valdero
{
	/// <summary>
	/// This class provides a customized thread pool which is used to queue and execute background tasks 
	/// </summary>
	public class CustomThreadPool
	{
        /// <summary>
        /// The thread pool instance
        /// </summary>
        private static CustomThreadPool instance = null;

        /// <summary>
        /// Gets a handle to the singleton thread pool instance
        /// </summary>
        /// <value>The CustomThreadPool singleton instance</value>
        public static CustomThreadPool Instance
        {
            get
            {
                // Lazy creation without a lock; two first callers may each build a pool. The
                // default allows up to 10 concurrent tasks.
                if (instance == null)
                {
                    instance = new CustomThreadPool(0, 10);
                }
                return instance;
            }
        }

        /// <summary>
        /// Gets the minimum number of background threads
        /// </summary>
		public int MinThreads
		{
			get
			{
				return minThreads;
			}
		}

        /// <summary>
        /// Gets the maximum number of background threads that can be active
        /// </summary>
		public int MaxThreads
		{
			get
			{
				return maxThreads;
			}
		}

        /// <summary>
        /// Gets the current number of background threads
        /// </summary>
		public int CurrentThreads
		{
			get
			{
				lock(synchLock)
				{
					// Counts queued tasks as well as running ones, so it can exceed MaxThreads.
					return executing.Count + pending.Count;
				}
			}
		}

		private Int32 counter = 0;
		private List<ThreadTask> pending;
		private List<ThreadTask> executing;
		private int minThreads;
		private int maxThreads;
		private object synchLock = new object();

        /// <summary>
        /// Creates an instance of the thread pool setting the minimum and maximum
        /// number of active threads.
        /// </summary>
        /// <param name="minThreads">The minimum number of threads</param>
        /// <param name="maxThreads">The maximum number of threads</param>
		public CustomThreadPool(int minThreads, int maxThreads)
		{
			// minThreads is only validated and exposed; no threads are created in advance.
			if (minThreads > maxThreads)
			{
				throw new ArgumentException("The minimum number of threads cannot be greater than the maximum number of threads");
			}
			else
			{
				this.pending = new List<ThreadTask>();
				this.executing = new List<ThreadTask>();
				this.minThreads = minThreads;
				this.maxThreads = maxThreads;
			}
		}

        /// <summary>
        /// Stops all background threads
        /// </summary>
		public void StopAll()
		{
			lock(synchLock)
			{
				StopThreadException exception = null;

				// Every running task is asked to stop; if some fail, only the last
				// StopThreadException is rethrown, after pending work is cleared.
				foreach(ThreadTask item in executing)
				{
					try
					{
						item.Stop();
					}
					catch(StopThreadException ex)
					{
						exception = ex;
					}
				}
				// Pending tasks are dropped without raising their Completed or Error events.
				pending.Clear();

				if (exception != null)
				{
					throw exception;
				}
			}
		}

        /// <summary>
        /// Stops all background threads that are filtered using the filter
        /// </summary>
        /// <param name="stopFilter">The filter to be used to filter the threads to be stopped</param>
		public void Stop(FilterTaskDelegate stopFilter)
		{
			lock(synchLock)
			{
				StopThreadException exception = null;

				// Running tasks stay in executing; TaskError removes them when the aborted worker
				// raises Error.
				foreach(ThreadTask item in executing)
				{
					try
					{
						if (stopFilter(item))
						{
							item.Stop();
						}

					}
					catch(StopThreadException ex)
					{
						exception = ex;
					}
				}

				for(int i=0; i<pending.Count; i++)
				{
					ThreadTask task = pending[i];
					if (stopFilter(task))
					{
						pending.RemoveAt(i);
						// Decrementing the index keeps the scan correct after RemoveAt shifts the
						// later items down.
						i -= 1;
					}
				}

				if (exception != null)
				{
					throw exception;
				}
			}
		}

		/// <summary>
		/// Queues the task for being executed on a background thread
		/// </summary>
		/// <param name="worker">The worker containing the code to be executed asynchronously</param>
		/// <param name="parameters">The parameters of the worker</param>
		/// <returns>The Valdero.ThreadTask created to serve the request</returns>
		public ThreadTask Queue(ThreadCallback worker, params object[] parameters)
		{
			lock(synchLock)
			{
				// Ids come from a counter under the lock, so they are unique per pool until the
				// int wraps.
				ThreadTask task = new ThreadTask(counter, worker, parameters);
				// The pool handlers are attached before user handlers, so a slot is freed before
				// user code runs.
				task.Completed += new EventHandler<ThreadTaskEventArgs>(TaskCompleted);
				task.Error += new EventHandler<ThreadTaskEventArgs>(TaskError);
				pending.Add(task);

				// A new thread is started only while fewer than maxThreads tasks run; otherwise
				// the task waits for a completion.
				if (executing.Count < maxThreads)
				{
					ActivateTaskThread();
				}
				counter++;
				return task;
			}
		}

		/// <summary>
		/// Queues the task for being executed on a background thread
		/// </summary>
		/// <param name="worker">The worker containing the piece of code to be executed on a different thread</param>
		/// <param name="completedHandler">The event handler for the task being completed</param>
		/// <param name="errorHandler">The event handler for the in case of error occurs</param>
		/// <param name="parameters">The parameters to be given to the task</param>
		/// <returns>The Valdero.ThreadTask created to serve the request</returns>
		public ThreadTask Queue(ThreadCallback worker, EventHandler<ThreadTaskEventArgs> completedHandler, EventHandler<ThreadTaskEventArgs> errorHandler, params object[] parameters)
		{
			lock(synchLock)
			{
				ThreadTask task = new ThreadTask(counter, worker, parameters);
				task.Completed += new EventHandler<ThreadTaskEventArgs>(TaskCompleted);
				task.Error += new EventHandler<ThreadTaskEventArgs>(TaskError);

				if (completedHandler != null)
				{
					task.Completed += completedHandler;
				}
				if (errorHandler != null)
				{
					task.Error += errorHandler;
				}
				pending.Add(task);

				if (executing.Count < maxThreads)
				{
					ActivateTaskThread();
				}
				counter = counter+1;
				return task;
			}
		}

		/// <summary>
		/// Queues the task for being executed on a background thread
		/// </summary>
		/// <param name="worker">The worker containing the piece of code to be executed on a different thread</param>
		/// <param name="completedHandlers">The list of event handlers for the task being completed</param>
		/// <param name="errorHandlers">The list of event handlers for the in case of error occurs</param>
		/// <param name="parameters">The parameters to be given to the task</param>
		/// <returns>The Valdero.ThreadTask created to serve the request</returns>
		public ThreadTask Queue(ThreadCallback worker, IEnumerable<EventHandler<ThreadTaskEventArgs>> completedHandlers, IEnumerable<EventHandler<ThreadTaskEventArgs>> errorHandlers, params object[] parameters)
		{
			lock(synchLock)
			{
				ThreadTask task = new ThreadTask(counter, worker, parameters);
				task.Completed += new EventHandler<ThreadTaskEventArgs>(TaskCompleted);
				task.Error += new EventHandler<ThreadTaskEventArgs>(TaskError);

				if (completedHandlers != null)
				{
					foreach(EventHandler<ThreadTaskEventArgs> handler in completedHandlers)
					{
						task.Completed += handler;
					}
				}

				if (errorHandlers != null)
				{
					foreach(EventHandler<ThreadTaskEventArgs> handler in errorHandlers)
					{
						task.Error += handler;
					}
				}

				pending.Add(task);

				if (executing.Count < maxThreads)
				{
					ActivateTaskThread();
				}

				counter = counter+1;
				return task;
			}
		}

		/// <summary>
		/// This method activates the task thread after scanning the queue of pending thread task. If the first of the pending
		/// task can be started, it will be started.
		/// </summary>
		private void ActivateTaskThread()
		{
			// Must be called under synchLock; it starts at most one task per call and discards
			// stopped ones from the head of the queue.
			bool recurse = pending.Count > 0;
			while(recurse)
			{
				ThreadTask task = pending[0];
				pending.RemoveAt(0);

				if (!task.Finished)
				{
					recurse = false;
					Thread thread = new Thread(new ThreadStart(task.Execute));
					thread.Name = "Th-" + task.Id;
					thread.Start();
					// Added after Start, but the lock held by the caller stops the completion
					// handler from removing it first.
					executing.Add(task);
				}
				else
				{
					recurse = pending.Count > 0;
				}
			}
		}

        /// <summary>
        /// Called when a pool task is completed
        /// </summary>
        /// <param name="sender">The ThreadTask</param>
        /// <param name="args">The event arguments associated to the raising of the event</param>
		private void TaskCompleted(object sender, ThreadTaskEventArgs args)
		{
			// Runs on the finishing worker thread, which then starts the next pending task on a
			// new thread.
			lock(synchLock)
			{
				executing.Remove(sender as ThreadTask);
				if (executing.Count < maxThreads)
				{
					ActivateTaskThread();
				}
			}
		}

        /// <summary>
        /// Called when an error occurs on a pool task
        /// </summary>
        /// <param name="sender">The ThreadTask</param>
        /// <param name="args">The event arguments associated to the raising of the event</param>
		private void TaskError(object sender, ThreadTaskEventArgs args)
		{
			lock(synchLock)
			{
				executing.Remove(sender as ThreadTask);
				if (executing.Count < maxThreads)
				{
					ActivateTaskThread();
				}
			}
		}
	}
}
