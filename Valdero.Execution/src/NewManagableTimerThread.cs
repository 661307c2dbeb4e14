/*
 * Tracks running work units in one list kept in order of end time and checks that list on a timer.
 * AddWorkUnit starts each unit's thread at once. The timer callback aborts units whose end time
 * has passed, runs their end handlers and then removes them, and StopWorkUnit does the same for
 * one ID on request. All list access goes through syncLock, and units are accepted and checked
 * only between Start and Stop.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Valdero.Execution
{
    public class NewManagableTimerThread
    {
        /// <summary>
        /// Seconds between checks. It is read only when Start creates the timer, so a change takes
        /// effect at the next Start.
        /// </summary>
        public int CheckingPeriod
        {
            get { return checkingPeriod; }
            set { checkingPeriod = value; }
        }

        public void CheckWorkUnits(object status)
        {
            lock (syncLock)
            {
                if (started)//true时才执行
                {
                    IList<int> tobeRemove = new List<int>();
                    for (int i = 0; i < runningUnits.Count; ++i)
                    {
                        if (runningUnits[i].EndTime < DateTime.Now)
                        {
                            tobeRemove.Add(i);
                        }
                    }

                    // Indices are removed from the highest down so that the earlier ones stay
                    // valid.
                    for (int i = tobeRemove.Count - 1; i >= 0; --i)
                    {
                        if (runningUnits[tobeRemove[i]].IsExecuting)
                        {
                            runningUnits[tobeRemove[i]].Abort();
                        }
                        // The end handler runs for every expired unit, whether its thread was
                        // still running or had already finished.
                        runningUnits[tobeRemove[i]].RunEndMethod();
                        runningUnits.RemoveAt(tobeRemove[i]);
                    }
                }
            }
        }

        public void AddWorkUnit(string workUnitID, DateTime startTime, TimeSpan duration,
            ParameterizedThreadStart startMethod, object parameters, EventHandler<ThreadEventArgs> endMethod)
        {
            lock (syncLock)
            {
                // When the tracker is not started, the unit is dropped without being run.
                if (started)
                {
                    WorkUnitRunningThread newWorkUnit = new WorkUnitRunningThread(workUnitID, startTime,
                        duration, startMethod, parameters, endMethod);

                    int i = 0;
                    for (i = 0; i < runningUnits.Count; ++i)
                    {
                        if (newWorkUnit.EndTime < runningUnits[i].EndTime)//相等时放在一起新来的后来者
                        {
                            runningUnits.Insert(i, newWorkUnit);
                            newWorkUnit.Start();
                            return;
                        }
                    }
                    // A unit that ends no earlier than all the others goes to the end of the list.
                    runningUnits.Add(newWorkUnit);
                    newWorkUnit.Start();
                }
            }
        }

        public void StopWorkUnit(string workUnitID)
        {
            lock (syncLock)
            {
                // Only the first unit with a matching ID is stopped.
                for (int i = 0; i < runningUnits.Count; ++i)
                {
                    if (runningUnits[i].WorkUnitID == workUnitID)
                    {
                        if (runningUnits[i].IsExecuting)
                        {
                            runningUnits[i].Abort();
                        }
                        runningUnits[i].RunEndMethod();
                        runningUnits.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        public void Start()
        {
            started = true;
            // The first check runs at once, then every checkingPeriod seconds; for example, 1
            // gives 1000 ms.
            checkTimer = new Timer(CheckWorkUnits, null, 0, checkingPeriod * 1000);
        }

        public void Stop()
        {
            // Stop must follow Start, since checkTimer is created only there.
            started = false;
            checkTimer.Dispose();
        }

        private IList<WorkUnitRunningThread> runningUnits = new List<WorkUnitRunningThread>();
        private Timer checkTimer = null;
        private int checkingPeriod = 1;//second
        private bool started = false;
        private object syncLock = new object();
    }
}
