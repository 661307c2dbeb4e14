/*
 * Runs a serializable work object's method as a ValderoThread on containers started by the
 * ContainerTest base, then checks the values that method set on its target. The test starts the
 * containers, builds the application, starts and joins the thread, and stops execution before any
 * assertion. The finally block stops the containers even when setup or an assertion throws.
 */
using System;
using System.Net;
using Valdero.Entity;
using Valdero.Threading;
using Xunit;

namespace Valdero.Tests
{
    /// <summary>
    /// A ValderoThread started and joined against a master and a worker container.
    /// </summary>
    public class ThreadDemoTests : ContainerTest
    {
        /// <summary>
        /// The assertions read these fields from the local instance after Join, so the values Run
        /// sets on the worker are expected back here.
        /// </summary>
        [Serializable]
        public class Work
        {
            public string Host;
            public string Domain;
            public int Sum;

            public void Run()
            {
                Host = Dns.GetHostName();
                Domain = AppDomain.CurrentDomain.FriendlyName;
                // Adds 1 through 100, which gives the 5050 asserted below.
                for (int i = 1; i <= 100; i++)
                {
                    Sum += i;
                }
            }
        }

        [Fact]
        public void ThreadRunsOnTheWorkerAndItsTargetComesBack()
        {
            try
            {
                Configuration configuration = StartContainersForClient();
                ValderoApplication<ValderoThread, ThreadManager> app =
                    new ValderoApplication<ValderoThread, ThreadManager>("threads", configuration);
                Work work = new Work();
                ValderoThread thread = new ValderoThread(work.Run, app);

                thread.Start();
                // The join is bounded at 120 seconds; a run that has not finished by then fails
                // the state assertion, whose message includes both containers' output.
                thread.Join(TimeSpan.FromSeconds(120));
                // Execution stops before the assertions, so a failing assertion does not leave the
                // application running.
                app.StopExecution();

                Assert.True(WorkUnitState.Finished == thread.State, thread.State + "\n" + MasterOut + WorkerOut);
                // The worker's execution service runs each unit in a domain named after the unit.
                Assert.Equal(thread.Id, work.Domain);
                // Compared with this machine's host name, so the worker container is expected to
                // run on the same host.
                Assert.Equal(Dns.GetHostName(), work.Host);
                Assert.Equal(5050, work.Sum);
            }
            finally
            {
                StopContainers();
            }
        }
    }
}
