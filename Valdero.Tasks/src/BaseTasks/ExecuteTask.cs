/*
 * Runs an external command as a child process. Execute writes the command line into execute.sh or
 * execute.bat in the working directory, with the command's output redirected to std.out and
 * std.err. On Unix it starts that script through /bin/sh, and elsewhere it starts the script
 * directly, then blocks until it exits. A TaskTraceListener sits on the process-wide Trace for the
 * whole run, and its text is saved to std.trace afterwards. CloseProcess then kills leftover
 * processes whose executables lie in the working directory. SwapParameters rewrites
 * ExecutableCommand and Arguments in place, so it must run before Execute to affect the script.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Valdero.Entity;
using System.IO;


namespace Valdero.Tasks.BaseTasks
{
    [Serializable]
    public class ExecuteTask : LocationAwareBase, IParameterizedTask
    {
        private static Logger logger = new Logger();

        private string executableCommand;
        private string arguments;
        /// <summary>
        /// Copy of base.WorkingDirectory, refreshed by both accessors and excluded from
        /// serialization.
        /// </summary>
        [NonSerialized]
        private string workingDir;
        /// <summary>
        /// Listener for one run: added to Trace.Listeners in Execute, then removed and nulled in
        /// Execute's finally block.
        /// </summary>
        [NonSerialized]
        private TraceListener traceBuilder;
        /// <summary>
        /// The child started by Execute. CloseProcess sets it to null, and OnProcessExited checks
        /// for that.
        /// </summary>
        [NonSerialized]
        private Process process;

        /// <summary>
        /// Copied into the child's environment. The three-argument constructor may replace this
        /// list with null, and Execute checks for that.
        /// </summary>
        private IList<EnvironmentVariable> variables = new List<EnvironmentVariable>();

        /// <summary>
        /// Gets or sets the executable command (e.g. shell script path or executable path).
        /// </summary>
        /// <value>The executable command.</value>
        public string ExecutableCommand
        {
            get
            {
                return executableCommand;
            }
            set
            {
                // Whitespace-only values are rejected too, so SwapParameters throws here if a
                // substitution leaves the command blank.
                if (value == null || value.Trim() == string.Empty)
                    throw new ArgumentException("The path to the executable command cannot be a null, empty, or a blank string.", "ExecutableCommand");
                executableCommand = value;
            }
        }

        /// <summary>
        /// Gets or sets the arguments for the command.
        /// </summary>
        /// <value>The arguments.</value>
        public string Arguments
        {
            get
            {
                return arguments;
            }
            set
            {
                arguments = value;
            }
        }

        /// <summary>
        /// Gets the current working directory.
        /// </summary>
        /// <value>The working directory.</value>
        public override string WorkingDirectory
        {
            get
            {
                workingDir = base.WorkingDirectory;
                return workingDir;
            }
            set
            {
                base.WorkingDirectory = value;
                workingDir = base.WorkingDirectory;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecuteTask"/> class.
        /// </summary>
        public ExecuteTask()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecuteTask"/> class.
        /// </summary>
        /// <param name="executable">The executable.</param>
        /// <param name="arguments">The arguments.</param>
        /// <param name="variables">The environment variables.</param>
        public ExecuteTask(string executable, string arguments, IList<EnvironmentVariable> variables)
        {
            if (executable == null || executable.Trim() == string.Empty)
                throw new ArgumentException("The path to the executable command cannot be a null, empty, or a blank string.", "executable");
            executableCommand = executable;
            this.arguments = arguments;
            this.variables = variables;
        }

        #region ITask Members

        /// <summary>
        /// Executes the task. Also evaluates the platform to define which script should be executed.
        /// </summary>
        public virtual void Execute()
        {
            // The script name depends only on the platform, so each run rewrites the same file in
            // the working directory.
            string shellScriptName = Environment.OSVersion.Platform == PlatformID.Unix
                ? "execute.sh" : "execute.bat";

            if (!string.IsNullOrEmpty(WorkingDirectory))
            {
                shellScriptName = Path.Combine(WorkingDirectory, shellScriptName);
            }

            // determine the platform executing this script
            // Unix derivate or Windows ?
            bool isUnix = Environment.OSVersion.Platform == PlatformID.Unix;

            // create the output trace
            traceBuilder = new TaskTraceListener();
            // Trace.Listeners is process-wide, so while it is registered this listener also
            // captures Trace output from any other code in the process.
            Trace.Listeners.Add(traceBuilder);
            
            // execute 
            try
            {
                Trace.WriteLine("Starting Task ... ");
                process = new Process();
                // Each entry overrides an inherited variable of the same name.
                if (variables != null)
                {
                    foreach (EnvironmentVariable ev in variables)
                        process.StartInfo.EnvironmentVariables[ev.Name] = ev.Value;
                }
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // UseShellExecute must be false for StartInfo.EnvironmentVariables to be applied
                // to the child.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = false;
                if (!string.IsNullOrEmpty(WorkingDirectory) && Directory.Exists(WorkingDirectory))
                {
                    process.StartInfo.WorkingDirectory = WorkingDirectory;
                }
                else
                {
                    // This fallback also changes the task's WorkingDirectory, so std.trace and
                    // CloseProcess use it, while shellScriptName was already built from the
                    // earlier value.
                    WorkingDirectory = Directory.GetCurrentDirectory();
                    process.StartInfo.WorkingDirectory = WorkingDirectory;
                }

                // Adds the working directory to the child's search path, creating the entry if it
                // is absent, so a bare command name can resolve to a file there. Example:
                // "/usr/bin" with directory "/work/t1" becomes "/usr/bin:/work/t1" on Unix.
                if (!process.StartInfo.EnvironmentVariables.ContainsKey("path"))
                {
                    process.StartInfo.EnvironmentVariables["path"] = WorkingDirectory;
                }
                else
                {
                    process.StartInfo.EnvironmentVariables["path"] +=
                        Path.PathSeparator + WorkingDirectory;
                }
                // Exited is raised only when EnableRaisingEvents is true. Its handler only traces
                // the exit details.
                process.EnableRaisingEvents = true;
                process.Exited += new EventHandler(OnProcessExited);

                // write the shell/batch script
                StringBuilder execCmdStr = new StringBuilder();
                // On Unix a relative command gets a "./" prefix, so the shell runs it from the
                // working directory instead of searching path. Example: "run.sh" becomes
                // "./run.sh", while "/opt/x/run" is left as it is.
                if (isUnix)
                {
                    // only under Unix do we need to run the script using root syntax
                    // since we are paiting the working directory
                    if (executableCommand != null && !executableCommand.StartsWith("/"))
                    {
                        execCmdStr.Append("./");
                    }
                }
                // A command containing a space is wrapped in double quotes so the shell treats it
                // as one word. Arguments are appended unquoted, and a null Arguments formats as
                // empty.
                if(!string.IsNullOrEmpty(ExecutableCommand) && ExecutableCommand.Contains(" "))
                {
                    execCmdStr.AppendFormat("\"{0}\" {1}",
                    this.ExecutableCommand, this.Arguments);
                }
                else
                {
                    execCmdStr.AppendFormat("{0} {1}",
                        this.ExecutableCommand, this.Arguments);
                }
                // The script itself does the redirection, relative to the child's working
                // directory. Full Unix example: "./run.sh -n 5 > std.out 2> std.err".
                execCmdStr.AppendFormat(" > {0} 2> {1}", "std.out", "std.err");
                String execCmd = execCmdStr.ToString();
                File.WriteAllText(shellScriptName, execCmd);
                if (isUnix)
                {
                    // The script is passed to /bin/sh as an argument, so only the command it calls
                    // needs execute permission.
                    process.StartInfo.FileName = "/bin/sh";
                    process.StartInfo.Arguments = shellScriptName;

                    // try to set exec flags of the execution command
                    if (!ExecutableCommand.StartsWith("/"))
                    {
                        // chmod 755 is tried only for a relative command that exists as a file
                        // under the working directory. The name is quoted, and any quotes inside
                        // it are escaped with a backslash.
                        string filePath = Path.Combine(WorkingDirectory, ExecutableCommand);
                        if (File.Exists(filePath))
                        {
                            ProcessStartInfo sysCall = new ProcessStartInfo(
                                "/bin/chmod", "755 \"" + ExecutableCommand.Replace("\"", "\\\"") + "\"");
                            sysCall.WorkingDirectory = WorkingDirectory;

                            Process setExecAttrib = new Process();
                            setExecAttrib.StartInfo = sysCall;

                            if (setExecAttrib.Start())
                            {
                                setExecAttrib.WaitForExit();
                            }
                            if (setExecAttrib.ExitCode != 0)
                            {
                                Trace.WriteLine(string.Format(
                                    "chmod: could not set execution attributes to {0} [exitcode: {1}]",
                                    this.ExecutableCommand, setExecAttrib.ExitCode));
                            }
                            else
                            {
                                Trace.WriteLine(string.Format("chmod: +x {0} successful!", this.ExecutableCommand));
                            }
                        }
                    }
                    else
                    {
                        Trace.WriteLine("No need to chmod: " + this.ExecutableCommand);
                    }
                }
                else
                {
                    process.StartInfo.FileName = shellScriptName;
                }
                

                Trace.WriteLine(string.Format("Executing: {0}", execCmd));
                Trace.WriteLine(string.Format("Forking process: {0}", this.process.StartInfo.FileName));
                Trace.WriteLine(string.Format("Arguments: {0}", this.process.StartInfo.Arguments));
                Trace.WriteLine(string.Format("WorkingDirectory: {0}", this.process.StartInfo.WorkingDirectory));
                // start the actual process and wait for its execution completes
                process.Start();

                //Lower the priority of the spawned task
                try
                {
                    // Set after Start because PriorityClass needs a running process; if setting it
                    // fails, the run continues anyway.
                    process.PriorityClass = ProcessPriorityClass.Idle;
                }
                catch (Exception ex)
                {
                }
				
                try
                {
                    // Blocks the calling thread until the script exits, with no timeout.
                    process.WaitForExit();
                }
                catch (Exception ex)
                {
                }

                // A non-zero exit code is only written to the trace, and Execute still returns
                // normally.
                if (process.ExitCode == 0)
                {
                    Trace.WriteLine("Task completed.");
                }
                else
                {
                    Trace.WriteLine("Task completed with error code " + process.ExitCode);
                }
            }
            catch (Exception ex)
            {
                // Records the stack trace in the task trace, which the finally block saves, then
                // rethrows the original exception.
                Trace.WriteLine(ex.StackTrace);
                throw;
            }
            finally
            {
                // Runs after both success and failure, before the listener is detached, so
                // CloseProcess's own trace lines also end up in std.trace.
                CloseProcess();

                // store trace outputs
                TaskTraceListener listener = traceBuilder as TaskTraceListener;
                if (listener != null)
                {
                    string stdTrace = listener.TraceOutput;
                    // Saved under WorkingDirectory, which may be the current-directory fallback
                    // chosen earlier.
                    IOUtil.WriteStringToFile(Path.Combine(WorkingDirectory, "std.trace"), stdTrace, true);
                }

                // clear the trace builder
                Trace.Listeners.Remove(traceBuilder);
                // Cleared so that a later Execute starts with a new listener.
                traceBuilder = null;
            }
        }

        #endregion

        /// <summary>
        /// Kills each running process whose executable is a file of the same name directly inside
        /// the working directory, then kills and closes the main process if it is still running.
        /// Errors are written to the trace instead of thrown.
        /// </summary>
        private void CloseProcess()
        {
            try
            {
                Trace.WriteLine("Closing the main process");
                if (process != null)
                {
                    // Scans every process on the machine, not only children of this task.
                    // Processes whose MainModule cannot be read are skipped.
                    Process[] proceses = Process.GetProcesses();
                    foreach (Process p in proceses)
                    {
                        string processPath;
                        try
                        {
                            processPath = p.MainModule.FileName;
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        string processFileName = Path.GetFileName(processPath);
                        string localPath = Path.Combine(WorkingDirectory, processFileName);
                        Trace.Write(string.Format("{0} :: Searching for executable at: {1}..",
                            processFileName, localPath));
                        // A match needs identical full paths, compared case-insensitively except
                        // on Unix. Example: with /work/t1, a running /work/t1/solver matches, but
                        // /usr/bin/solver does not, even if /work/t1/solver exists.
                        if (File.Exists(localPath) && string.Equals(Path.GetFullPath(processPath), Path.GetFullPath(localPath),
                            Environment.OSVersion.Platform == PlatformID.Unix ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
                        {
                            Trace.WriteLine("..[FOUND]");
                            try
                            {
                                // A matched process that has already exited is only closed; Close
                                // releases the handle and does not end a process.
                                if (!p.HasExited)
                                {
                                    Trace.WriteLine(string.Format("{0} :: Stopping child process [{0}:{1}]...",
                                        p.MainModule.ModuleName, p.Id));
                                    p.Kill();
                                }
                                p.Close();
                            }
                            catch ( Exception ex )
                            {
                                Trace.WriteLine("[EXCEPTION] Failed to stop the process: " + ex.Message);
                            }
                        }
                        else
                        {
                            Trace.WriteLine("..[NOT FOUND]");
                        }
                    }

                    // If the process never started, HasExited throws and the outer catch traces
                    // the error.
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                    process.Close();
                    // With the field null, OnProcessExited skips its trace if it runs after this
                    // point.
                    process = null;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error shutting down process: {0}",
                    ex.StackTrace));
            }
        }

        /// <summary>
        /// Exited handler, raised on a thread-pool thread; any exception from reading the process
        /// is swallowed.
        /// </summary>
        private void OnProcessExited(object sender, EventArgs e)
        {
            try
            {
                if (process != null)
                {
                    Trace.WriteLine(string.Format(
                        "Process {0} has exited at {1} with exit code {2}.",
                        process.Id, process.ExitTime.ToUniversalTime(),
                        process.ExitCode));
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Swaps the parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public void SwapParameters(Dictionary<string, string> parameters)
        {
            // Plain substring replacement, done key by key in dictionary order, so a value
            // containing another key may be replaced again by a later key. Example: {"($DIR)":
            // "/work/t1"} turns Arguments "-o ($DIR)/out" into "-o /work/t1/out".
            if (parameters != null)
            {
                foreach (string param in parameters.Keys)
                {
                    string value = parameters[param];
                    if (!string.IsNullOrEmpty(ExecutableCommand))
                    {
                        ExecutableCommand = ExecutableCommand.Replace(param, value);
                    }
                    if (!string.IsNullOrEmpty(Arguments))
                    {
                        Arguments = Arguments.Replace(param, value);
                    }
                }
            }
        }
    }
}
