/*
 * Runs one work unit on its own thread with a start delay and a time limit. The constructor starts
 * an init thread that waits until startTime, starts the work thread, calls the optional start
 * callback, and then starts a watchdog thread. The watchdog counts whole seconds while the work
 * thread is Running, aborts it when the count reaches zero, and in every case raises the end
 * handler with the work unit ID and the work thread.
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
        public ExecutionDelegate method = null;
        private object startObject;

        private Thread runningThead;
        private Thread endThread;

        /// <summary>
        /// Returns at once. The work and watchdog threads are created later on the init thread, so
        /// runningThead and endThread stay null until startTime has passed.
        /// </summary>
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

            Thread t = new Thread(InitThreads);
            t.Start();
        }

        /// <summary>
        /// Needs both threads to exist already, which is only true after the init thread has
        /// finished its delay.
        /// </summary>
        public void SetThreadPriority(ThreadPriority tp)
        {
            runningThead.Priority = tp;
            endThread.Priority = tp;
        }

        public void SetRunningThreadName(string name)
        {
            runningThead.Name = name;
        }

        /// <summary>
        /// Unlike PauseThread, this does not check for null or liveness first.
        /// </summary>
        public void AbortJob()
        {
            runningThead.Abort();
            endThread.Abort();
        }

        void InitThreads()
        {
            StartRunningThread();
            StartEndThread();
        }

        /// <summary>
        /// Aborts whichever threads exist and are still alive. Aborting the watchdog still runs its
        /// finally block, so the end handler is raised.
        /// </summary>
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

        /// <summary>
        /// The delay is cast to whole seconds before multiplying. Example: 2.7 seconds left gives a
        /// sleep of 2000 ms, so the work may start up to a second before startTime.
        /// </summary>
        void StartRunningThread()
        {
            DateTime current = DateTime.Now;
            if (current < startTime)
            {
                double timeSpan = (startTime - current).TotalSeconds;
                Thread.Sleep((int)timeSpan * 1000);
            }
            runningThead = new Thread(start);
            runningThead.Start(startObject);
            //execution start delegate
            if (method != null)
            {
                method();
            }
        }

        void StartEndThread()
        {
            endThread = new Thread(EndThreadMethod);
            endThread.Start();
        }

        /// <summary>
        /// Example: a duration of 5.8 s is floored to 5, so the work thread is aborted after five
        /// one-second checks that found it Running. Any other state, including a sleep or wait
        /// inside the work, ends the watch without an abort.
        /// </summary>
        void EndThreadMethod()
        {
            try
            {
                double leftToEnd = Math.Floor(duration.TotalSeconds);
                while (true)
                {
                    Thread.Sleep(1000);
                    if (runningThead.ThreadState == System.Threading.ThreadState.Running)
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
                // Sits in finally so the end handler runs whether the work finished, timed out, or
                // the watchdog itself was aborted.
                end(this, new ThreadEventArgs(workUnitID, runningThead));
            }
        }
    }
}
