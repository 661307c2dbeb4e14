/*
 * Runs a task read from bytes inside the work unit's working directory and returns it serialised
 * after it runs. The input comes from TaskExecutionHandler.ProvideExecutableInstance. Console
 * output is redirected to files only while the task runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Valdero.Entity;
using Valdero.Execution;

namespace Valdero.Tasks
{
    /// <summary>
    /// Runs a task in the sandbox of its work unit: the task runs in the working directory, with
    /// its console written to std.out and std.err there, and comes back serialised with the
    /// state it reached.
    /// </summary>
    public class TaskExecutor : Executor
    {
        protected override byte[] ExecuteWorkUnit(object executableObject)
        {
            // Element 0 is the serialised task and element 1 the placeholder dictionary.
            object[] instance = (object[])executableObject;
            ITask task = IOUtil.Deserialize((byte[])instance[0]) as ITask;
            if (task == null)
            {
                throw new ValderoException("The work unit does not hold a task that can be read on this node.");
            }
            ILocationAware located = task as ILocationAware;
            if (located != null)
            {
                located.WorkingDirectory = WorkingDirectory;
            }
            IParameterizedTask parameterized = task as IParameterizedTask;
            if (parameterized != null)
            {
                // Copies the dictionary so that adding the working directory leaves the received
                // one unchanged.
                Dictionary<string, string> parameters = new Dictionary<string, string>((Dictionary<string, string>)instance[1]);
                parameters[TaskParameters.RUNTIME_WORKING_DIRECTORY] = WorkingDirectory;
                parameterized.SwapParameters(parameters);
            }

            // Saves the process-wide writers so the finally block can restore them even if Execute
            // throws; otherwise later console output would go to closed files.
            TextWriter stdOut = Console.Out;
            TextWriter stdErr = Console.Error;
            using (StreamWriter outFile = new StreamWriter(Path.Combine(WorkingDirectory, TaskConstants.STDOUT_FILE)))
            using (StreamWriter errFile = new StreamWriter(Path.Combine(WorkingDirectory, TaskConstants.STDERR_FILE)))
            {
                Console.SetOut(outFile);
                Console.SetError(errFile);
                try
                {
                    task.Execute();
                }
                finally
                {
                    Console.SetOut(stdOut);
                    Console.SetError(stdErr);
                }
            }
            // Serialising after execution returns the state the task reached; if Execute throws,
            // the exception propagates instead.
            return IOUtil.Serialize(task);
        }
    }
}
