/*
 * Runs a shell command on a worker through a master with file transfer on, then checks the staged
 * files. A shared file and an input go out, output.txt comes back under the test directory, and
 * stopping the application deletes the master's stored copy. Run builds the application and task
 * and keeps them in fields for the test to inspect. It then waits on an event that either the
 * finished or the failed handler sets.
 */
using System;
using System.IO;
using System.Threading;
using Valdero.Data.Entity;
using Valdero.Entity;
using Valdero.Tasks;
using Valdero.Tasks.BaseTasks;
using Xunit;

namespace Valdero.Tests
{
    /// <summary>
    /// File staging (UseFileTransfer) against a master, with its storage service, and a worker.
    /// </summary>
    public class FileStagingTests : ContainerTest
    {
        private ValderoApplication<ValderoTask, TaskManager> app;
        private ValderoTask task;

        /// <summary>
        /// Submits a task of the shell command with a shared file, an input and the output
        /// output.txt; gives whether it finished.
        /// </summary>
        private bool Run(string command)
        {
            ManualResetEvent ended = new ManualResetEvent(false);
            Configuration configuration = StartContainersForClient();
            // With file transfer on, the files pass through the master's storage, as the checks on
            // the Storage folder below show.
            configuration.UseFileTransfer = true;
            File.WriteAllText(T("shared.txt"), "shared\n");
            File.WriteAllText(T("input.txt"), "input\n");
            app = new ValderoApplication<ValderoTask, TaskManager>("staging", configuration);
            app.AddSharedFile(T("shared.txt"));
            // The command is wrapped in double quotes, so it must not contain any of its own.
            task = new ValderoTask(new ExecuteTask("/bin/sh", "-c \"" + command + "\"", null));
            task.AddFile(T("input.txt"), FileDataType.Input, FileDataAttributes.Local);
            task.AddFile("output.txt", FileDataType.Output, FileDataAttributes.Local);
            bool finished = false;
            app.WorkUnitFinished += (s, e) => { finished = true; ended.Set(); };
            app.WorkUnitFailed += (s, e) => ended.Set();
            app.ExecuteWorkUnit(task);
            // Fails after 120 seconds with no outcome, showing the master and worker output.
            Assert.True(ended.WaitOne(120000), MasterOut.ToString() + WorkerOut);
            return finished;
        }

        [Fact]
        public void OutputMadeOnTheWorkerFromSharedAndInputFilesComesBackAndAbortRemovesTheStoredFiles()
        {
            try
            {
                Assert.True(Run("cat shared.txt input.txt | tr a-z A-Z > output.txt"));

                // The result lands under the application name, an underscore and the application
                // id, then the task name.
                Assert.Equal("SHARED\nINPUT\n", File.ReadAllText(Path.Combine(Dir, "staging_" + app.Id, task.Name, "output.txt")));
                string stored = Path.Combine(T("master"), "Storage", app.Id);
                Assert.True(File.Exists(Path.Combine(stored, "Shared", "shared.txt")));
                app.StopExecution();
                // StopExecution deletes the application's stored files on the master.
                Assert.False(Directory.Exists(stored));
            }
            finally
            {
                StopContainers();
            }
        }

        [Fact]
        public void OutputTheTaskDoesNotMakeFailsTheUnit()
        {
            try
            {
                // The command never writes output.txt, so the declared output is missing and the
                // unit fails.
                Assert.False(Run("cat shared.txt input.txt > other.txt"));
                app.StopExecution();
            }
            finally
            {
                StopContainers();
            }
        }
    }
}
