/*
 * Runs the built task demo against freshly started master and worker containers, then checks what
 * the master's accounting service kept, through AccountingManager. The test rewrites the demo's
 * conf.xml for the started master, waits for the demo to exit, then polls until the user's
 * application record is complete. It checks the application, work-unit and resource views tied to
 * that record, records a second view itself, and removes the scheduler's application. It then
 * checks that the work units go with the application while the client's view stays, and clears the
 * user's data. The containers are stopped in finally, whether or not an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Valdero.Accounting;
using Valdero.Entity;
using Valdero.Security;
using Xunit;

namespace Valdero.Tests
{
    /// <summary>
    /// The master's accounting service, queried with AccountingManager after the task demo ran
    /// on the containers.
    /// </summary>
    public class AccountingTests : ContainerTest
    {
        /// <summary>
        /// Set only once the demo has exited, so Query and Recorded can be used only after that
        /// point.
        /// </summary>
        private AccountingManager manager;
        /// <summary>
        /// Passed as the credential on every accounting call; its user name is also the id queried
        /// in USER mode.
        /// </summary>
        private readonly UserCredentials user = new UserCredentials("demo", "demo");

        private List<IAccountable> Query(Type type, string id, QueryMode mode)
        {
            return manager.Query(user, type, new AccountingQueryRequest(id, mode, 10, 1));
        }

        /// <summary>
        /// Waits for the user's one record, completed from its scheduler.
        /// </summary>
        private ApplicationView Recorded()
        {
            // Up to 200 polls, 100 ms apart, about 20 seconds, because the record can still be
            // incomplete when the demo process has ended; a Total above zero is taken as complete.
            for (int i = 0; i < 200; i++)
            {
                List<IAccountable> found = Query(typeof(ApplicationView), "demo", QueryMode.USER);
                if (found.Count == 1 && ((ApplicationView)found[0]).Total > 0)
                {
                    return (ApplicationView)found[0];
                }
                Thread.Sleep(100);
            }
            // The master's output is carried in the message so a missing record can be traced.
            throw new Exception("No record of the demo\n" + MasterOut);
        }

        [Fact]
        public void FinishedApplicationIsRecordedQueriedRemovedAndCleared()
        {
            Output demoOut = new Output();
            try
            {
                string masterUri = StartContainers();
                // Points the demo's config at the started master's URI and turns every value="."
                // into the test directory.
                File.WriteAllText(T("conf.xml"), File.ReadAllText(Path.Combine(Root, "ValderoTaskDemo", "conf.xml"))
                    .Replace("tcp://127.0.0.1:9090/Valdero", masterUri).Replace("value=\".\"", "value=\"" + T("") + "\""));
                // The config path is quoted so a directory with spaces stays one argument, which
                // the demo's Main reads as args[0].
                Process demo = Start(Path.Combine(Root, "ValderoTaskDemo", "bin", "Debug", "ValderoTaskDemo.exe"),
                    "\"" + T("conf.xml") + "\"", T(""), demoOut);
                // Allows two minutes; on timeout the message holds the demo, master and worker
                // output.
                Assert.True(demo.WaitForExit(120000), demoOut.ToString() + MasterOut + WorkerOut);
                manager = new AccountingManager(new ServiceAddress(masterUri, "AccountingService"));

                ApplicationView view = Recorded();
                Assert.Equal("Test", view.Description);
                // The demo submits a single task, so one completed unit on one resource.
                Assert.Equal(1, view.Completed);
                Assert.Equal(1, view.Resources);
                Assert.Single(manager.Query(user, typeof(ApplicationView), new AccountingQueryRequest(view.Id)));
                // Queried in APPLICATION mode by the application's id, the one work unit must be
                // done and have run on the node named worker.
                WorkUnitView unit = (WorkUnitView)Assert.Single(Query(typeof(WorkUnitView), view.Id, QueryMode.APPLICATION));
                Assert.Equal(WorkUnitStatus.Done, unit.Status);
                Assert.Equal("worker", unit.SubmittedNode);
                ResourceView resource = (ResourceView)Assert.Single(Query(typeof(ResourceView), "worker", QueryMode.RESOURCE));
                Assert.Equal(view.Id, resource.Application);
                Assert.Equal(1, resource.CompletedTasks);
                // A view a client records is kept as given, beside the scheduler's record.
                ApplicationView other = new ApplicationView();
                other.Id = "other";
                other.User = "demo";
                manager.Record(user, other);

                // Removing the scheduler's application also removes its work-unit views, while the
                // client-recorded view of the same user stays.
                manager.Remove(user, view.Id, typeof(ApplicationView));
                Assert.Empty(Query(typeof(WorkUnitView), view.Id, QueryMode.APPLICATION));
                Assert.Equal("other", ((ApplicationView)Assert.Single(Query(typeof(ApplicationView), "demo", QueryMode.USER))).Id);

                // Clearing removes every record of the user, the client-recorded view included.
                manager.ClearAccountingData(user);
                Assert.Empty(Query(typeof(ApplicationView), "demo", QueryMode.USER));
            }
            finally
            {
                StopContainers();
            }
        }
    }
}
