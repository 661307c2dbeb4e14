/*
 * Tests the database-backed application and credential stores. DatabaseCollection reads the
 * connection string from the environment and builds application stores with the MySqlConnector
 * provider. Every test returns at once, and so passes, when the variable is unset. The collection
 * name puts the three classes in one xUnit collection, so they run one after another on the shared
 * database. One class runs the demo with the master's application store swapped for the database
 * store and checks the rows it left. One creates an application per test in its constructor and
 * removes it in Dispose. One saves, reads and removes a user and a group.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Valdero.Data.Entity;
using Valdero.Entity;
using Valdero.Persistence;
using Valdero.Security;
using Xunit;

namespace Valdero.Tests
{
    /// <summary>
    /// The database stores on MariaDB, whose connection string is the environment variable
    /// VALDERO_TEST_DB (.ci/run starts the server, loads Valdero/db/valdero.sql and sets it).
    /// Without it these tests return at once. They share the database, so they run one at a time
    /// (beside the other tests).
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection
    {
        /// <summary>
        /// Null when the variable is not set, which every test checks before touching the database.
        /// </summary>
        public static readonly string ConnectionString = Environment.GetEnvironmentVariable("VALDERO_TEST_DB");

        /// <summary>
        /// Each call builds a new store, so tests and the demo check do not share one instance.
        /// </summary>
        public static AdoApplicationStore NewApplicationStore()
        {
            AdoApplicationStore store = new AdoApplicationStore();
            store.DbProviderString = "MySqlConnector";
            store.DbConnectionString = ConnectionString;
            return store;
        }
    }

    /// <summary>
    /// The task demo against a master whose schedulers keep their applications in the database.
    /// </summary>
    [Collection("Database")]
    public class DatabaseDemoTests : ContainerTest
    {
        [Fact]
        public void DemoFinishesAndTheRowsSaySo()
        {
            if (DatabaseCollection.ConnectionString == null)
            {
                return;
            }
            AdoApplicationStore store = DatabaseCollection.NewApplicationStore();
            // Ids already present before the run, so the demo's application can be picked out at
            // the end even if earlier runs left rows behind.
            HashSet<string> before = new HashSet<string>(store.GetApplications().Select(a => a.Id));
            // The worker's statistics before the run; with no row yet, a DynamicNodeInfo for
            // worker built from zeros serves as the baseline.
            DynamicNodeInfo node = store.GetDynamicNodeInfo("worker") ?? new DynamicNodeInfo("worker", "", 0, 0, 0, 0);
            // Group XML that replaces the in-memory store property, so the master's schedulers use
            // AdoApplicationStore on the same provider and connection string as this test.
            string group = "<Group name=\"ApplicationStore\"><Property name=\"Type\" value=\"Valdero.Persistence.AdoApplicationStore, Valdero\" />"
                + "<Property name=\"DbProviderString\" value=\"MySqlConnector\" /><Property name=\"DbConnectionString\" value=\""
                + DatabaseCollection.ConnectionString + "\" /></Group>";
            Output demoOut = new Output();
            try
            {
                // StartContainers takes a function over the configuration text; here it swaps the
                // store property for the group above.
                string masterUri = StartContainers(s => s.Replace("<Property name=\"ApplicationStore\" value=\"Valdero.Persistence.InMemoryApplicationStore, Valdero\" />", group));
                File.WriteAllText(T("conf.xml"), File.ReadAllText(Path.Combine(Root, "ValderoTaskDemo", "conf.xml"))
                    .Replace("tcp://127.0.0.1:9090/Valdero", masterUri).Replace("value=\".\"", "value=\"" + T("") + "\""));
                Process client = Start(Path.Combine(Root, "ValderoTaskDemo", "bin", "Debug", "ValderoTaskDemo.exe"), "\"" + T("conf.xml") + "\"", T(""), demoOut);
                // The bounded wait decides the result; the parameterless call that follows also
                // waits for asynchronously read redirected output to be handled, so the Contains
                // check sees all of it.
                bool ended = client.WaitForExit(120000);
                client.WaitForExit();
                // The demo prints "Application Finished" only from its ApplicationFinished
                // handler.
                Assert.True(ended && demoOut.ToString().Contains("Application Finished"), demoOut.ToString() + MasterOut + WorkerOut);
            }
            finally
            {
                StopContainers();
            }
            // Checked after the containers are stopped: exactly one application is new since the
            // run began.
            ApplicationData app = Assert.Single(store.GetApplications(), a => !before.Contains(a.Id));
            Assert.Equal(ApplicationState.Finished, app.State);
            // A finished time other than DateTime.MaxValue shows that one was written.
            Assert.NotEqual(DateTime.MaxValue, app.FinishedDateTime);
            WorkUnit unit = Assert.Single(store.GetWorkUnits(app.Id));
            Assert.Equal(WorkUnitState.Completed, unit.State);
            Assert.Equal("worker", unit.NodeId);
            // The node's statistics count the unit done and end with the active and queued counts as before.
            DynamicNodeInfo after = store.GetDynamicNodeInfo("worker");
            // Finished count up by exactly one, active, queued and failed counts as before; for
            // example a baseline of 4, 0, 0, 1 must become 5, 0, 0, 1.
            Assert.Equal(new[] { node.FinishedWorkUnits + 1, node.ActiveWorkUnits, node.QueuedWorkUnits, node.FailedWorkUnits },
                new[] { after.FinishedWorkUnits, after.ActiveWorkUnits, after.QueuedWorkUnits, after.FailedWorkUnits });
            Assert.DoesNotContain("quarantined previously", MasterOut.ToString());
            // Also removes the demo's application, and must report that a row was removed.
            Assert.True(store.RemoveApplication(app.Id));
        }
    }

    /// <summary>
    /// The rules of the database application store that the scheduler rests on.
    /// </summary>
    [Collection("Database")]
    public class AdoApplicationStoreTests : IDisposable
    {
        private readonly AdoApplicationStore store;
        /// <summary>
        /// A new GUID per instance; xUnit builds a new instance for each test, so each test works
        /// on its own application.
        /// </summary>
        private readonly string appId = Guid.NewGuid().ToString();

        public AdoApplicationStoreTests()
        {
            if (DatabaseCollection.ConnectionString != null)
            {
                store = DatabaseCollection.NewApplicationStore();
                // Fails the test early if the application row cannot be created.
                Assert.True(store.CreateApplication(new ApplicationData(appId, "app", null)));
            }
        }

        /// <summary>
        /// Removes the application after each test, whether it passed or not.
        /// </summary>
        public void Dispose()
        {
            if (store != null)
            {
                store.RemoveApplication(appId);
            }
        }

        /// <summary>
        /// A unit with a new id, tied to this test's application.
        /// </summary>
        private WorkUnit Unit(string name)
        {
            WorkUnit unit = new WorkUnit();
            unit.Id = Guid.NewGuid().ToString();
            unit.Name = name;
            unit.ApplicationId = appId;
            return unit;
        }

        [Fact]
        public void QueuedUnitsAreFoundByState()
        {
            if (store == null)
            {
                return;
            }
            WorkUnit queued = Unit("a");
            Assert.True(store.AddWorkUnit(queued));
            Assert.True(store.AddWorkUnit(Unit("b")));

            // Only unit a is set to Queued, so it alone is found by that state.
            Assert.True(store.UpdateWorkUnitState(queued.Id, WorkUnitState.Queued));

            Assert.Equal(queued.Id, Assert.Single(store.GetWorkUnits(appId, WorkUnitState.Queued)).Id);
            // GetQueuedWorkUnits spans all applications, so the result is narrowed to this one.
            WorkUnit restored = Assert.Single(store.GetQueuedWorkUnits(), u => u.ApplicationId == appId);
            Assert.Equal(queued.Id, restored.Id);
            Assert.Equal("a", restored.Name);
            Assert.Equal(WorkUnitState.Queued, store.GetWorkUnitState(queued.Id));
            // An unknown unit id updates nothing and returns false.
            Assert.False(store.UpdateWorkUnitState(Guid.NewGuid().ToString(), WorkUnitState.Queued));
        }

        [Fact]
        public void UnitTakenOffANodeIsNotFoundOnIt()
        {
            if (store == null)
            {
                return;
            }
            string node = Guid.NewGuid().ToString();
            WorkUnit unit = Unit("a");
            store.AddWorkUnit(unit);
            unit.NodeId = node;
            unit.State = WorkUnitState.Assigned;
            // The full update writes both the node id and the state.
            Assert.True(store.UpdateWorkUnit(unit));

            // A state change alone keeps the node.
            Assert.True(store.UpdateWorkUnit(unit.Id, WorkUnitState.Running, DateTime.Now));
            Assert.Equal(unit.Id, Assert.Single(store.GetWorkUnitsOnNode(node, WorkUnitState.Running)).Id);
            // The application's node list now holds this node alone.
            Assert.Equal(new[] { node }, store.GetApplicationNodes(appId));

            // Clearing NodeId and saving the whole unit must also clear the stored node, as the
            // next two asserts show.
            unit.NodeId = null;
            unit.State = WorkUnitState.Queued;
            Assert.True(store.UpdateWorkUnit(unit));

            Assert.Empty(store.GetWorkUnitsOnNode(node));
            Assert.Null(store.GetWorkUnit(unit.Id).NodeId);
        }

        [Fact]
        public void FilesAreReadyOnlyWhenAllAre()
        {
            if (store == null)
            {
                return;
            }
            WorkUnit unit = Unit("a");
            // Two input files are registered on the unit and stored with it by AddWorkUnit.
            unit.AddFile("in/a.txt", FileDataType.Input, FileDataAttributes.Local);
            unit.AddFile("in/b.txt", FileDataType.Input, FileDataAttributes.Local);
            store.AddWorkUnit(unit);
            FileData a = new FileData(unit.Id, "in/a.txt", FileDataType.Input);
            a.Ready = true;
            Assert.True(store.UpdateFileData(a));

            // One of two inputs ready gives false; with no output files at all, outputs count as
            // ready.
            Assert.False(store.AreFilesReady(unit.Id, FileDataType.Input));
            Assert.True(store.AreFilesReady(unit.Id, FileDataType.Output));

            FileData b = new FileData(unit.Id, "in/b.txt", FileDataType.Input);
            b.Ready = true;
            Assert.True(store.UpdateFileData(b));

            Assert.True(store.AreFilesReady(unit.Id, FileDataType.Input));
            // Both inputs are now stored as ready.
            Assert.Equal(2, store.GetFiles(unit.Id, FileDataType.Input).Count(f => f.Ready));
        }
    }

    /// <summary>
    /// Users, groups and permissions kept in the database.
    /// </summary>
    [Collection("Database")]
    public class AdoCredentialStoreTests
    {
        [Fact]
        public void UserIsFoundWithItsGroupsAndCheckedUntilRemoved()
        {
            if (DatabaseCollection.ConnectionString == null)
            {
                return;
            }
            // Takes the connection string and provider in its constructor, where the application
            // store takes them as properties.
            AdoCredentialStore store = new AdoCredentialStore(DatabaseCollection.ConnectionString, "MySqlConnector");
            // Unique names keep runs from clashing with rows left by earlier ones.
            string name = "user-" + Guid.NewGuid().ToString("N"), group = "group-" + Guid.NewGuid().ToString("N");
            store.SaveGroup(group, new List<string> { "Submit", "Query" });
            UserCredentials user = new UserCredentials(name, "secret");
            user.Groups.Add(group);
            store.SaveCredential(user);

            UserCredentials found = store.FindCredential(name);
            Assert.Equal(new[] { group }, found.Groups);
            // GetGroups maps each of the user's groups to its permissions; saved as Submit, Query,
            // they come back as Query, Submit.
            Assert.Equal(new[] { "Query", "Submit" }, store.GetGroups(name)[group]);
            Assert.Equal(name, Assert.Single(store.GetCredentials(new List<string> { group })).Username);
            Assert.True(store.CheckCredential(new UserCredentials(name, "secret")));
            Assert.False(store.CheckCredential(new UserCredentials(name, "wrong")));
            // Expects an Administrator credential already in the database.
            Assert.NotNull(store.FindCredential("Administrator"));

            // The user is removed before the group it belongs to.
            store.RemoveCredential(name);
            store.RemoveGroup(group);

            Assert.Null(store.FindCredential(name));
            // A removed user no longer passes the check, even with the right password.
            Assert.False(store.CheckCredential(new UserCredentials(name, "secret")));
            Assert.False(store.IsValidGroup(group));
        }
    }
}
