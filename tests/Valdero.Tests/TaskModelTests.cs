using System;
using System.Threading;
using Valdero.Entity;
using Valdero.Tasks;
using Valdero.Tasks.BaseTasks;
using Xunit;

namespace Valdero.Tests
{
    /// <summary>
    /// The task model against a master and a worker container: a task that fails on the worker
    /// reaches the client as a failed work unit.
    /// </summary>
    public class TaskModelTests : ContainerTest
    {
        [Fact]
        public void TaskThatThrowsOnTheWorkerRaisesWorkUnitFailed()
        {
            try
            {
                Configuration configuration = StartContainersForClient();
                ValderoApplication<ValderoTask, TaskManager> app =
                    new ValderoApplication<ValderoTask, TaskManager>("failing", configuration);
                ManualResetEvent ended = new ManualResetEvent(false);
                ValderoTask failed = null;
                bool finished = false;
                app.WorkUnitFailed += (s, e) => { failed = e.WorkUnit; ended.Set(); };
                app.WorkUnitFinished += (s, e) => { finished = true; ended.Set(); };
                FailTask task = new FailTask(1, 0, FailureMode.CrashFailure);

                app.ExecuteWorkUnit(new ValderoTask(task));
                Assert.True(ended.WaitOne(120000), MasterOut.ToString() + WorkerOut);
                app.StopExecution();

                Assert.False(finished);
                Assert.Equal(WorkUnitState.Failed, failed.State);
            }
            finally
            {
                StopContainers();
            }
        }
    }
}
