/*
 * A task whose Execute blocks the calling thread for Delay and then returns.
 */
using System;
using System.Threading;

namespace Valdero.Tasks.BaseTasks
{
    [Serializable]
    public class WaitTask : ITask 
    {
        /// <summary>
        /// Default of 10 seconds, built as 0 hours, 0 minutes and 10 seconds.
        /// </summary>
        protected TimeSpan delay = new TimeSpan(0, 0, 10);

        public TimeSpan Delay
        {
            get { return delay; }
            set { delay = value; }
        }

        #region ITask Members

        public void Execute()
        {
            try
            {
                Thread.Sleep(delay);
            }
            catch (ThreadAbortException)
            {
            }
        }

        #endregion
    }
}
