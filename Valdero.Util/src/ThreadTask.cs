using System;
using System.Threading;

namespace Valdero
{
	/// <summary>
	/// Represents a task that is queued and execute in the thread pool
	/// </summary>
	public class ThreadTask
	{
		private Int32 id;
		private bool bCanStart = true;
		private bool bExecuting = false;
		private ThreadCallback worker;
		private object[] parameters;
		private Thread thread;


        /// <summary>
        /// Event raised when the thread task is completed
        /// </summary>
		public event EventHandler<ThreadTaskEventArgs> Completed;
        /// <summary>
        /// Event raised when the thread task raised an error
        /// </summary>
		public event EventHandler<ThreadTaskEventArgs> Error;

        /// <summary>
        /// Gets the Thread task unique identifier
        /// </summary>
		public int Id
		{
			get
			{
				return id;
			}
		}

        /// <summary>
        /// Gets the parameters of the thread task
        /// </summary>
		public object[] Parameters
		{
			get
			{
				return parameters;
			}
		}

        /// <summary>
        /// Gets a value indicating whether the thread task has been completed
        /// </summary>
		public bool Finished
		{
			// True after a successful run or a Stop; a task whose worker threw stays not finished.
			get
			{
				return !bCanStart;
			}
		}

        /// <summary>
        /// Creates an instance
        /// </summary>
        /// <param name="id">The thread task identifier</param>
        /// <param name="worker">The worker which is running on a thread</param>
        /// <param name="parameters">The parameters to be passed to the worker</param>
		public ThreadTask(Int32 id, ThreadCallback worker, params object[] parameters)
		{
			this.id = id;
			this.worker = worker;
			this.parameters = parameters;
		}

        /// <summary>
        /// Stops the thread executing this thread task
        /// </summary>
		public void Stop()
		{
			// A thread cannot abort itself through this path, so the call is refused with
			// StopThreadException.
			if (thread == Thread.CurrentThread)
			{
				throw new StopThreadException(id,String.Format("Cannot stop current thread [Name: {0}]",thread.Name));
			}
			else
			{
				if (bExecuting)
				{
					thread.Abort();
				}
				// Clearing this prevents a task that is still pending from running when the pool
				// dequeues it.
				bCanStart = false;
			}
		}

		/// <summary>
		/// This method is called to start the execution of the task
		/// </summary>
		internal void Execute()
		{
			if (bCanStart)
			{
				thread = Thread.CurrentThread;
				try
				{
					bExecuting = true;
					this.worker(parameters);
					bExecuting = false;

					// Completed is raised before bCanStart is cleared, so a handler sees Finished
					// as false.
					if (Completed != null)
					{
						ThreadTaskEventArgs args = new ThreadTaskEventArgs(id,parameters);
						Completed(this, args);
					}

					bCanStart = false;
				}
				catch (Exception e)
				{
					bExecuting = false;
					if (Error != null)
					{
						ThreadTaskEventArgs args = new ThreadTaskEventArgs(id, e, parameters);
						Error(this, args);
					}
				}
			}
		}

		/// <summary>
		/// Overrides System.Object.Equals
		/// </summary>
		/// <param name="obj">System.Object instance</param>
		/// <returns>True if the specified object is equal to identifier, false otherwise</returns>
		public override bool Equals(object obj)
		{
			ThreadTask task = obj as ThreadTask;
			// Equality and hash code use only the identifier, which the pool assigns from its
			// counter.
			return (task != null) ? id == task.id : false;
		}

		/// <summary>
		/// Overrides System.Object.GetHashCode()
		/// </summary>
		/// <returns>The hash code for this instance</returns>
		public override int GetHashCode()
		{
			return id;
		}
	}
}
