/*
 * Submits three work units through a ValderoApplication to started containers and checks how each
 * one ended. The end is taken from the application's finished, failed and aborted events, which
 * write into a shared dictionary under a lock. The units are a composite whose shell step writes a
 * file that ReadTask then reads, a FailTask that crashes, and a WaitTask stopped while it runs.
 * Until polls a condition in 100 ms steps up to a limit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Valdero.Entity;
using Valdero.Tasks;
using Valdero.Tasks.BaseTasks;
using Xunit;

namespace Valdero.Tests
{
    /// <summary>
    /// The task model's base tasks against a master and a worker container: a composite holding a
    /// user's task, a crash, and the abort of a running unit.
    /// </summary>
    public class BaseTaskTests : ContainerTest
    {
        /// <summary>
        /// A user's task: reads the file the task before it wrote in the unit's folder.
        /// </summary>
        [Serializable]
        public class ReadTask : LocationAwareTask
        {
            /// <summary>
            /// Set on the worker; the test reads it from the returned unit, so it shows the
            /// worker's state came back.
            /// </summary>
            public string Text;

            protected override void DoExecute()
            {
                // MapPath finds in.txt in the unit's folder, where the shell step before this task
                // wrote it.
                Text = File.ReadAllText(MapPath("in.txt")).Trim();
            }
        }

        private static bool Until(Func<bool> condition, int milliseconds)
        {
            // The condition is checked before each sleep and once more after the loop, so a late
            // success still counts. With 250 ms it sleeps at 0, 100 and 200, then stops at 300.
            for (int waited = 0; !condition() && waited < milliseconds; waited += 100)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        [Fact]
        public void CompositeCrashAndAbortComeBackAsTheWorkerEndedThem()
        {
            try
            {
                ValderoApplication<ValderoTask, TaskManager> app =
                    new ValderoApplication<ValderoTask, TaskManager>("base tasks", StartContainersForClient());
                Dictionary<string, string> ended = new Dictionary<string, string>();
                // Handlers can run on other threads, hence the lock; a later event for the same id
                // overwrites the earlier one.
                app.WorkUnitFinished += (s, e) => { lock (ended) { ended[e.WorkUnit.Id] = "Finished"; } };
                app.WorkUnitFailed += (s, e) => { lock (ended) { ended[e.WorkUnit.Id] = "Failed"; } };
                app.WorkUnitAborted += (s, e) => { lock (ended) { ended[e.WorkUnit.Id] = "Aborted"; } };
                // Null means no end event has arrived yet for that unit.
                Func<ValderoTask, string> end = unit => { lock (ended) { return ended.ContainsKey(unit.Id) ? ended[unit.Id] : null; } };

                CompositeTask composite = new CompositeTask();
                // The assertion below expects $ID to expand to the unit's id in the worker's
                // shell.
                composite.Tasks.Add(new ExecuteTask("/bin/sh", "-c 'echo ran $ID > in.txt'", null));
                composite.Tasks.Add(new ReadTask());
                ValderoTask compositeUnit = new ValderoTask(composite);
                app.ExecuteWorkUnit(compositeUnit);
                Assert.True(Until(() => end(compositeUnit) != null, 120000), MasterOut.ToString() + WorkerOut);
                Assert.Equal("Finished", end(compositeUnit));
                // The second task of the returned composite must hold the text the first one
                // wrote.
                Assert.Equal("ran " + compositeUnit.Id, ((ReadTask)((CompositeTask)compositeUnit.UserTask).Tasks[1]).Text);

                ValderoTask crash = new ValderoTask(new FailTask(1, 0, FailureMode.CrashFailure));
                app.ExecuteWorkUnit(crash);
                Assert.True(Until(() => end(crash) != null, 60000), MasterOut.ToString() + WorkerOut);
                Assert.Equal("Failed", end(crash));
                // The crash's exception message must travel back on the unit.
                Assert.Equal("Simulating Crash Failure", crash.Exception?.Message);

                ValderoTask wait = new ValderoTask(new WaitTask { Delay = TimeSpan.FromSeconds(8) });
                app.ExecuteWorkUnit(wait);
                // The worker's log shows the unit started; the extra second lets it get into its 8
                // second wait.
                Assert.True(Until(() => WorkerOut.ToString().Contains("DoExecuteWorkUnit " + wait.Id), 60000));
                Thread.Sleep(1000);
                // Baseline count, so that any completion the aborted unit adds can be seen later.
                int completions = Regex.Matches(WorkerOut.ToString(), "completed execution").Count;
                app.StopWorkUnit(wait.Id);
                Assert.True(Until(() => end(wait) != null, 30000));
                Assert.Equal("Aborted", end(wait));
                // The worker must log the thread abort for this unit.
                string abortLine = "Error in executing task (" + wait.Id + ") System.Threading.ThreadAbortException";
                Assert.True(Until(() => WorkerOut.ToString().Contains(abortLine), 10000), WorkerOut.ToString());
                Thread.Sleep(9000);  // past the task's delay: nothing completes it
                // The count is unchanged, so the aborted unit never completed, even after its
                // delay ran out.
                Assert.Equal(completions, Regex.Matches(WorkerOut.ToString(), "completed execution").Count);
                Assert.Equal("Aborted", end(wait));
                Assert.DoesNotContain("NullReferenceException", MasterOut.ToString());
                app.StopExecution();
            }
            finally
            {
                StopContainers();
            }
        }
    }
}
