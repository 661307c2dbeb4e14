/*
 * Runs one work unit on its own thread at a set start time and ends it when its time budget runs
 * out. Construction starts a helper thread that waits until startTime, starts the running thread,
 * calls the optional start delegate, and then starts a watch thread. The watch thread counts down
 * the allowed seconds and finally invokes the end handler. Priority, name and abort requests are
 * stored under the sync lock, so they apply whether they arrive before or after the threads are
 * created.
 */
using System;
using System.Threading;
namespace Valdero.Execution
{
    public class ManageableTimerThread
    {
        private string workUnitID;
        private DateTime startTime;
        private TimeSpan duration;

        private ParameterizedThreadStart start;
        private EventHandler<ThreadEventArgs> end;
        /// <summary>
        /// Called on the helper thread right after the running thread starts; null skips the call.
        /// </summary>
        public ExecutionDelegate method = null;
        private object startObject;

        private Thread runningThead;
        private Thread endThread;

        private readonly object sync = new object();
        /// <summary>
        /// Set by AbortJob. It is checked before the running thread is created, so an early abort
        /// keeps the unit from starting.
        /// </summary>
        private bool aborted;
        private ThreadPriority? priority;
        private string threadName;

        public ManageableTimerThread(string workUnitID, DateTime startTime, TimeSpan duration,
            ParameterizedThreadStart start, object startObject, EventHandler<ThreadEventArgs> endMethod,ExecutionDelegate method)
        {
            this.workUnitID = workUnitID;
            this.startTime = startTime;
            this.duration = duration;
            this.start = start;
            this.startObject = startObject;
            this.end = endMethod;
            this.method = method;

            // The helper thread begins at once, so the wait for startTime starts as soon as the
            // object is built.
            Thread t = new Thread(InitThreads);
            t.Start();
        }

        public void SetThreadPriority(ThreadPriority tp)
        {
            lock (sync)
            {
                // The value is kept so that threads created later get it too.
                priority = tp;
                if (runningThead != null) runningThead.Priority = tp;
                if (endThread != null) endThread.Priority = tp;
            }
        }

        public void SetRunningThreadName(string name)
        {
            lock (sync)
            {
                threadName = name;
                if (runningThead != null) runningThead.Name = name;
            }
        }

        public void AbortJob()
        {
            lock (sync)
            {
                aborted = true;
                if (runningThead != null) runningThead.Abort();
                if (endThread != null) endThread.Abort();
            }
        }

        void InitThreads()
        {
            StartRunningThread();
            // The watch thread is started only when the running thread was created, that is, when
            // no abort came first.
            if (runningThead != null)
            {
                StartEndThread();
            }
        }

        public void PauseThread()
        {
            if (runningThead != null && runningThead.IsAlive)
            {
                runningThead.Abort();
            }
            if (endThread != null && endThread.IsAlive)
            {
                endThread.Abort();
            }
        }

        public void ResumeThread()
        {
        }

        void StartRunningThread()
        {
            DateTime current = DateTime.Now;
            // The loop re-reads the clock after each sleep and stops once startTime is reached. A
            // startTime in the past skips the wait.
            while (current < startTime)
            {
                double timeSpan = (startTime - current).TotalMilliseconds;
                // Long waits are slept in chunks that fit in an int of milliseconds.
                Thread.Sleep((int)Math.Min(Math.Ceiling(timeSpan), int.MaxValue));
                current = DateTime.Now;
            }
            lock (sync)
            {
                if (aborted)
                {
                    return;
                }
                runningThead = new Thread(start);
                if (threadName != null) runningThead.Name = threadName;
                if (priority.HasValue) runningThead.Priority = priority.Value;
                runningThead.Start(startObject);
            }
            //execution start delegate
            if (method != null)
            {
                method();
            }
        }

        void StartEndThread()
        {
            lock (sync)
            {
                endThread = new Thread(EndThreadMethod);
                if (priority.HasValue) endThread.Priority = priority.Value;
                endThread.Start();
            }
        }

        void EndThreadMethod()
        {
            try
            {
                // Only whole seconds count. For example, 10.7 s allows 10 ticks. A tick is counted
                // while the unit is alive, and the watch ends once the unit has finished.
                double leftToEnd = Math.Floor(duration.TotalSeconds);
                while (true)
                {
                    Thread.Sleep(1000);
                    if (runningThead.IsAlive)
                    {
                        leftToEnd--;
                        if (leftToEnd == 0)
                        {
                            runningThead.Abort();
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
            finally
            {
                // The finally block makes the end handler run whether the watch ended by timeout,
                // by the unit finishing, or by its own abort. The handler gets the work unit ID
                // and the running thread.
                end(this, new ThreadEventArgs(workUnitID, runningThead));
            }
        }
    }
}
