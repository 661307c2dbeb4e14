/*
 * Each test hands a task to RunAsOnNode, which acts as an execution node would: it round-trips the
 * task through IOUtil serialization, points any location-aware copy at a fresh temp directory,
 * swaps parameters into any parameterized copy and executes it. The assertions then read the files
 * that execution left in that directory, such as the stdout, stderr and trace files, or copied and
 * substituted files. A test that expects an exception runs the same path, and the last tests check
 * ValderoTask and RuntimeNativeTask directly. The constructor and Dispose give each test its own
 * directory, because xUnit builds one instance per test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Valdero.Entity;
using Valdero.Tasks;
using Valdero.Tasks.BaseTasks;
using Xunit;

namespace Valdero.Tests
{
    /// <summary>
    /// ExecuteTask reads a trace listener of its own among the process-wide ones, which the
    /// clients of other tests write to: these tests run alone.
    /// </summary>
    [Collection("CurrentDirectory")]
    public class TasksTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so the directory name has no
        /// separators.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "valdero-task-" + Guid.NewGuid().ToString("N"));

        public TasksTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // The delete is recursive because tests leave subdirectories behind, such as out/ and
            // the execute.sh directory.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// What the execution node does with a task: it gets the task as bytes, so the working
        /// directory ([NonSerialized]) is lost, then sets it, swaps the parameters and executes.
        /// </summary>
        private T RunAsOnNode<T>(T task, Dictionary<string, string> parameters) where T : ITask
        {
            // The cast requires the deserialized object to have the task's own type. The caller's
            // instance is never executed, so only state that survives serialization reaches
            // Execute.
            T remote = (T)IOUtil.Deserialize(IOUtil.Serialize(task));
            ILocationAware located = remote as ILocationAware;
            // Tasks that are not location-aware run with no working directory set.
            if (located != null) located.WorkingDirectory = dir;
            IParameterizedTask parameterized = remote as IParameterizedTask;
            if (parameterized != null) parameterized.SwapParameters(parameters);
            remote.Execute();
            // The executed copy is returned so callers can read state that Execute changed, as the
            // RuntimeNativeTask test does with TaskData.
            return remote;
        }

        [Fact]
        public void ExecuteTask_RunsCommandInWorkingDirectory_WithSwappedParameters()
        {
            // HOME is inherited from the node's environment too: the task's value replaces it.
            ExecuteTask task = new ExecuteTask("/bin/echo", "hello " + TaskParameters.TASK_ID_PLACE_HOLDER + " $HOME",
                new List<EnvironmentVariable> { new EnvironmentVariable("HOME", "/task-home") });

            // The placeholder in the argument string becomes "t1", so echo prints "hello t1"
            // followed by the task's HOME value.
            RunAsOnNode(task, new Dictionary<string, string> { { TaskParameters.TASK_ID_PLACE_HOLDER, "t1" } });

            // Trim drops the newline that echo appends.
            Assert.Equal("hello t1 /task-home", File.ReadAllText(Path.Combine(dir, TaskConstants.STDOUT_FILE)).Trim());
            Assert.Contains("Task completed.", File.ReadAllText(Path.Combine(dir, TaskConstants.TRACE_FILE)));
        }

        [Fact]
        public void ExecuteTask_FailingCommand_IsTracedWithItsExitCode_AndATaskThatCannotStartThrows()
        {
            // The script writes one line to stderr and exits with code 3.
            File.WriteAllText(Path.Combine(dir, "fail.sh"), "echo oops >&2\nexit 3\n");
            // The command is a relative name, so this run expects fail.sh to be found in the
            // working directory. The environment list is null.
            ExecuteTask task = new ExecuteTask("fail.sh", "", null);

            RunAsOnNode(task, null);

            Assert.Equal("oops", File.ReadAllText(Path.Combine(dir, TaskConstants.STDERR_FILE)).Trim());
            // A nonzero exit is expected in the trace rather than as an exception.
            Assert.Contains("Task completed with error code 3", File.ReadAllText(Path.Combine(dir, TaskConstants.TRACE_FILE)));

            // The first run left execute.sh in the working directory. A directory with that name
            // takes its place, so writing the script fails.
            File.Delete(Path.Combine(dir, "execute.sh"));
            Directory.CreateDirectory(Path.Combine(dir, "execute.sh"));    // the script cannot be written
            Assert.ThrowsAny<Exception>(() => RunAsOnNode(task, null));
        }

        [Fact]
        public void CompositeTask_RunsChildrenInOrderInItsWorkingDirectory()
        {
            File.WriteAllText(Path.Combine(dir, "in.txt"), "hello @WHO@ from @NODE@\nbye @WHO@\n");
            CompositeTask composite = new CompositeTask();
            composite.Tasks.Add(new SubstituteTask("in.txt", "tmp.txt",
                new Dictionary<string, string> { { "@WHO@", "nobody" }, { "@NODE@", "n0" } }));
            // Both paths are relative to the working directory, and out/ does not exist yet, so
            // the copy is expected to create it.
            composite.Tasks.Add(new LocalCopyTask { Source = "tmp.txt", Destination = "out/copy.txt" });
            // The order matters: the delete runs after the copy has read tmp.txt, and if it ran
            // before, the copy would have no source.
            composite.Tasks.Add(new DeleteTask { FilePath = "tmp.txt" });

            // Only keys the task already has are swapped; "@OTHER@" is ignored.
            RunAsOnNode(composite, new Dictionary<string, string> { { "@WHO@", "world" }, { "@OTHER@", "x" } });

            // "@WHO@" takes the swapped value "world" on both lines, while "@NODE@" keeps "n0"
            // from construction.
            Assert.Equal(new[] { "hello world from n0", "bye world" },
                File.ReadAllLines(Path.Combine(dir, "out", "copy.txt")));
            Assert.False(File.Exists(Path.Combine(dir, "tmp.txt")));
        }

        [Fact]
        public void LocationAwareTasks_RefusePathsOutsideWorkingDirectoryAndExistingTargets()
        {
            File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
            File.WriteAllText(Path.Combine(dir, "b.txt"), "b");

            // An absolute source is refused even though it points inside the working directory.
            Assert.Throws<ArgumentException>(() => RunAsOnNode(new LocalCopyTask { Source = Path.Combine(dir, "a.txt"), Destination = "c.txt" }, null));
            Assert.Throws<ArgumentException>(() => RunAsOnNode(new DeleteTask { FilePath = "../a.txt" }, null));
            // An existing destination raises IOException, and the check below shows that b.txt
            // keeps its content.
            Assert.Throws<IOException>(() => RunAsOnNode(new LocalCopyTask { Source = "a.txt", Destination = "b.txt" }, null));
            Assert.Throws<FileNotFoundException>(() => RunAsOnNode(new SubstituteTask("none.txt", "d.txt", new Dictionary<string, string>()), null));
            Assert.Equal("b", File.ReadAllText(Path.Combine(dir, "b.txt")));
        }

        [Fact]
        public void ValderoTask_TakesSerializableTasksOnly()
        {
            // A zero delay keeps the run short. The wrapped user task is sent on its own, as it
            // would be to a node.
            ValderoTask wrapped = new ValderoTask(new WaitTask { Delay = TimeSpan.Zero });
            WaitTask sent = RunAsOnNode((WaitTask)wrapped.UserTask, null);

            Assert.Equal(TimeSpan.Zero, sent.Delay);
            // NotSerializableTask has no [Serializable] attribute, so construction is expected to
            // fail.
            Assert.Throws<ArgumentException>(() => new ValderoTask(new NotSerializableTask()));
        }

        [Fact]
        public void ValderoTask_IsRunningOnlyBetweenSubmissionAndEnd()
        {
            ValderoTask task = new ValderoTask(new WaitTask());
            Assert.False(task.IsRunning);
            // Queued counts as running, and Completed ends the running state.
            task.State = WorkUnitState.Queued;
            Assert.True(task.IsRunning);
            task.State = WorkUnitState.Completed;
            Assert.False(task.IsRunning);
        }

        [Fact]
        public void RuntimeNativeTask_ExecutesItsTaskDataAndReturnsIt()
        {
            RuntimeNativeTask native = new RuntimeNativeTask
            {
                TaskData = IOUtil.Serialize(new WaitTask { Delay = TimeSpan.FromMilliseconds(1) }),
                Dependencies = new TaskDependency[0]
            };

            // The returned copy is kept because RunAsOnNode executes a deserialized copy, so the
            // local object would be left unexecuted.
            native = RunAsOnNode(native, null);

            Assert.Equal(TimeSpan.FromMilliseconds(1), ((WaitTask)IOUtil.Deserialize(native.TaskData)).Delay);
            File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
            // The inner copy writes b.txt into the temp directory, which shows that the outer
            // task's working directory reaches the task held in TaskData.
            native.TaskData = IOUtil.Serialize(new LocalCopyTask { Source = "a.txt", Destination = "b.txt" });
            RunAsOnNode(native, null);
            Assert.Equal("a", File.ReadAllText(Path.Combine(dir, "b.txt")));
            // The runtime is changed on the executed copy and Execute is called directly, so a
            // non-native runtime is expected to be refused.
            native.Runtime = "JVM";
            Assert.Throws<NotSupportedException>(() => native.Execute());
        }

        private class NotSerializableTask : ITask
        {
            public void Execute()
            {
            }
        }
    }
}
