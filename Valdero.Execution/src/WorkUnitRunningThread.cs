/*
 * Wraps one work unit's thread together with its start time, duration, parameters and end handler.
 * The thread is created in the constructor and runs only when Start is called, which passes
 * Parameters to the start method. StartTime does not delay the thread and only feeds EndTime.
 */
using System;
using System.Threading;
using System.Resources;
namespace Valdero.Execution
{
    public class WorkUnitRunningThread
    {
        private DateTime startTime;
        /// <summary>
        /// 工作单元开始时间
        /// </summary>
        public DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }
        private TimeSpan duration;
        /// <summary>
        /// 工作单元持续时间
        /// </summary>
        public TimeSpan Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        /// <summary>
        /// StartTime plus Duration; for example, a start at 10:00:00 with 90 seconds gives
        /// 10:01:30. NewManagableTimerThread orders its list by this value when a unit is added, so
        /// a later change to either property does not move the unit.
        /// </summary>
        public DateTime EndTime
        {
            get
            {
                DateTime endTime = startTime.Add(duration);
                return endTime;
            }
        }

        private string workUnitID;
        public string WorkUnitID
        {
            get { return workUnitID; }
            set { workUnitID = value; }
        }
        private ParameterizedThreadStart startMethod;
        /// <summary>
        /// 工作单元执行方法
        /// </summary>
        public ParameterizedThreadStart StartMethod
        {
            get { return startMethod; }
            set { startMethod = value; }
        }

        private object parameters;
        public object Parameters
        {
            get { return parameters; }
            set { parameters = value; }
        }

        private Thread executingThread;

        public bool IsExecuting
        {
            // Any state other than Stopped counts as executing, including a thread that has not
            // been started yet.
            get { return executingThread.ThreadState != ThreadState.Stopped; }
        }

        private EventHandler<ThreadEventArgs> end;

        public EventHandler<ThreadEventArgs> End
        {
            get { return end; }
            set { end = value; }
        }

        public WorkUnitRunningThread(string workUnitID, DateTime startDate, TimeSpan duration, ParameterizedThreadStart
            startMethod, object parameters, EventHandler<ThreadEventArgs> endMethod)
        {
            this.workUnitID = workUnitID;
            startTime = startDate;
            this.duration = duration;
            this.startMethod = startMethod;
            this.parameters = parameters;
            // The thread is bound to the start method given here, so setting StartMethod later
            // does not change it.
            this.executingThread = new Thread(this.startMethod);
            this.end = endMethod;
        }

        public void Start()
        {
            executingThread.Start(parameters);
        }

        public void Abort()
        {
            try
            {
                executingThread.Abort();
            }
            catch (Exception ex)
            {
                Logger logger = new Logger();
                logger.Warn(ex.StackTrace);
            }
        }

        public void RunEndMethod()
        {
            // The end handler receives the work unit ID and the thread.
            end(this, new ThreadEventArgs(workUnitID, executingThread));
        }
    }
}
