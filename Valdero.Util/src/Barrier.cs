using System;
using System.Threading;

namespace Valdero
{
    /// <summary>
    /// 	A barrier is a synchronization structure which allows to put in pause one or more thread which depend 
    /// on others and wait for their termination in order to proceed.
    /// Internally the barrier use a counter where the thead which are waiting call the method WaitOne 
    /// while the called thread call Signal when their job is finished. Once all other thread has signald their
    /// job is complete the original waiting thread is awaken.
    /// </summary>

    public class Barrier
    {
        private AutoResetEvent waitHandle;
        /// <summary>
        /// Number of signals still outstanding. It never drops below zero.
        /// </summary>
        private int start;

        /// <summary>
        /// 	Initializes a new instance of the <see cref="Barrier"/> class.
        /// </summary>
        /// <param name="start">The start value of the internal counter.</param>
        /// <exception cref="ArgumentOutOfRangeException"> happen is start is less tah zero.</exception>
        public Barrier(int start)
        {
            if (start < 0)
            {                
                throw new ArgumentOutOfRangeException("start", "parameter start must be positive or zero");
            }

            this.start = start;
            // Starts unset. An AutoResetEvent releases a single waiter per Set, so only one thread
            // passes Wait each time the count reaches zero.
            this.waitHandle = new AutoResetEvent(false);
        }

        /// <summary>
        /// 	Puts the current thread in pure waiting state untill all the 
        ///     other thread has called the <see cref="Signal"/> method. 
        ///     Once all other has completed their job signing the knowledge,
        ///     the waiting is copleted allowing the current thread for proceding further.
        /// </summary>
        public void Wait()
        {
            this.waitHandle.WaitOne();
        }

        /// <summary>
        /// 	The calling thread signal the barrier that his task is completed. Once all the
        ///     semaphores are completed the thread waiting on the barrier is awoken
        ///     and allowed to go on.
        /// </summary>
        public void Signal()
        {
            lock(this)
            {
                // Once the count is zero, further signals leave it at zero, but each still sets
                // the event again. With a start of zero, the first Signal releases the waiter.
                if (this.start > 0)
                {
                    this.start--;
                }

                if (this.start == 0)
                {
                    this.waitHandle.Set();
                }
            }
        }

    }
}
