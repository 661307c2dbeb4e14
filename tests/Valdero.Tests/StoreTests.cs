/*
 * Checks the InMemoryApplicationStore rules the scheduler depends on. Units must belong to a known
 * application and application ids are unique. Units are looked up by state, state changes stamp
 * times, file readiness is checked per file type, and removed applications are forgotten. Each
 * test instance makes a fresh temp directory current before building the store, and registers one
 * application whose id the Unit helper puts on every work unit. Dispose cleans the store, restores
 * the old directory and only then deletes the temp one, so the directory is no longer current when
 * it is removed.
 */
using System;
using System.IO;
using Valdero.Data.Entity;
using Valdero.Entity;
using Valdero.Persistence;
using Xunit;

namespace Valdero.Tests
{
    /// <summary>
    /// Tests that change process-wide state, such as the current directory, run alone, after the others.
    /// </summary>
    [CollectionDefinition("CurrentDirectory", DisableParallelization = true)]
    public class CurrentDirectoryCollection
    {
    }

    /// <summary>
    /// The rules of the in-memory application store the scheduler relies on. The store recreates
    /// ./WorkUnitStore, ./ApplicationStore and ./DynamicNodeInfoStore, so each test runs in a temp
    /// current directory.
    /// </summary>
    [Collection("CurrentDirectory")]
    public class StoreTests : IDisposable
    {
        /// <summary>
        /// Read at construction, before the constructor changes the current directory, so Dispose
        /// can restore it.
        /// </summary>
        private readonly string oldDir = Environment.CurrentDirectory;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "valdero-store-" + Guid.NewGuid().ToString("N"));
        private readonly InMemoryApplicationStore store;
        private readonly string appId = Guid.NewGuid().ToString();

        public StoreTests()
        {
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
            store = new InMemoryApplicationStore();
            // Every unit built by Unit refers to this id, which is what lets AddWorkUnit accept
            // it.
            Assert.True(store.CreateApplication(new ApplicationData(appId, "app", null)));
        }

        public void Dispose()
        {
            store.Clean();
            Environment.CurrentDirectory = oldDir;
            Directory.Delete(dir, true);
        }

        private WorkUnit Unit(string name)
        {
            WorkUnit unit = new WorkUnit();
            unit.Id = Guid.NewGuid().ToString();
            unit.Name = name;
            unit.ApplicationId = appId;
            return unit;
        }

        [Fact]
        public void QueuedUnitsOfAnApplicationAreFoundByState()
        {
            WorkUnit queued = Unit("a");
            WorkUnit other = Unit("b");
            Assert.True(store.AddWorkUnit(queued));
            Assert.True(store.AddWorkUnit(other));

            // Only "a" changes state. GetWorkUnitStates still counts both units of the
            // application, while the Queued lookup finds just one.
            Assert.True(store.UpdateWorkUnitState(queued.Id, WorkUnitState.Queued));

            WorkUnit found = Assert.Single(store.GetWorkUnits(appId, WorkUnitState.Queued));
            Assert.Equal(queued.Id, found.Id);
            Assert.Equal(2, store.GetWorkUnitStates(appId).Count);
            Assert.Equal(WorkUnitState.Queued, store.GetWorkUnitState(queued.Id));
        }

        [Fact]
        public void UnitOfUnknownApplicationAndDuplicateApplicationAreRefused()
        {
            WorkUnit orphan = Unit("a");
            // A new random id matches no registered application, so the add is refused. Because
            // the unit was never stored, updating its state fails too.
            orphan.ApplicationId = Guid.NewGuid().ToString();

            Assert.False(store.AddWorkUnit(orphan));
            // Same id as the constructor's application under a different name: refused on the id
            // alone.
            Assert.False(store.CreateApplication(new ApplicationData(appId, "again", null)));
            Assert.False(store.UpdateWorkUnitState(orphan.Id, WorkUnitState.Running));
        }

        [Fact]
        public void StateChangesStampTheirTimes()
        {
            WorkUnit unit = Unit("a");
            store.AddWorkUnit(unit);
            DateTime started = new DateTime(2020, 1, 2, 3, 4, 5);
            DateTime done = started.AddMinutes(1);

            // Running stamps ScheduleTime and Completed stamps CompletionTime with the time passed
            // in; the fixed date only gives a known value to compare.
            store.UpdateWorkUnit(unit.Id, WorkUnitState.Running, started);
            store.UpdateWorkUnit(unit.Id, WorkUnitState.Completed, done);

            WorkUnit stored = store.GetWorkUnit(unit.Id);
            Assert.Equal(started, stored.ScheduleTime);
            Assert.Equal(done, stored.CompletionTime);
            Assert.Equal(WorkUnitState.Completed, stored.State);
        }

        [Fact]
        public void FilesAreReadyOnlyWhenEveryFileIsReady()
        {
            WorkUnit unit = Unit("a");
            unit.AddFile("in/data.txt", FileDataType.Input, FileDataAttributes.Local);
            store.AddWorkUnit(unit);

            // The unit's one input file is not ready, so the WorkUnit check is false. It has no
            // output files, so the Output check is true: no files counts as ready.
            Assert.False(store.AreFilesReady(unit.Id, FileDataType.WorkUnit));
            Assert.True(store.AreFilesReady(unit.Id, FileDataType.Output));

            // A fresh FileData with the same unit id, path and type, marked ready, is enough to
            // update the stored entry.
            FileData file = new FileData(unit.Id, "in/data.txt", FileDataType.Input);
            file.Ready = true;
            Assert.True(store.UpdateFileData(file));

            Assert.True(store.AreFilesReady(unit.Id, FileDataType.WorkUnit));
            Assert.True(store.AreFilesReady(unit.Id, FileDataType.Input));
        }

        [Fact]
        public void FinishedApplicationIsStampedAndRemovalForgetsIt()
        {
            Assert.True(store.UpdateApplicationState(appId, ApplicationState.Finished));

            Assert.Equal(ApplicationState.Finished, store.GetApplicationState(appId));
            // This checks only that a finish time was set, not its value.
            Assert.NotEqual(DateTime.MaxValue, store.GetApplication(appId).FinishedDateTime);
            Assert.True(store.RemoveApplication(appId));
            Assert.False(store.ContainsApplication(appId));
            // After removal the state lookup returns Unknown rather than throwing.
            Assert.Equal(ApplicationState.Unknown, store.GetApplicationState(appId));
        }
    }
}
