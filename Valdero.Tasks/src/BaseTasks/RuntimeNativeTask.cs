using System;
using System.Diagnostics.CodeAnalysis;
using Valdero.Entity;
using System.IO;
using System.Reflection;

using Valdero.Tasks.BaseTasks;

namespace Valdero.Tasks.BaseTasks
{
    /// <summary>
    /// Task for runnning runtime native tasks (e.g. .Net task, jvm task).
    /// </summary>
    [Serializable]
    public class RuntimeNativeTask : LocationAwareTask, ITaskRuntime
    {
        /// <summary>
        /// Hold the binary instance of the task to execute
        /// </summary>
        protected byte[] taskData;

        /// <summary>
        /// Dependencies required by the task.
        /// </summary>
        protected TaskDependency[] dependencies;

        /// <summary>
        /// Holds the runtime selected for this task
        /// </summary>
        protected string runtime = "CLI#2.0";

        /// <summary>
        /// Holds the metadata of the task.
        /// </summary>
        protected string metadata;

        #region Public Properties
        /// <summary>
        /// Gets or sets the runtime.
        /// </summary>
        /// <value>The runtime.</value>
        public string Runtime
        {
            get { return runtime; }
            set { runtime = value; }
        }

        /// <summary>
        /// Gets or sets the task data.
        /// </summary>
        /// <value>The task data.</value>
        public byte[] TaskData
        {
            get { return taskData; }
            set { taskData = value; }
        }

        /// <summary>
        /// Gets or sets the dependencies.
        /// </summary>
        /// <value>The dependencies.</value>
        public TaskDependency[] Dependencies
        {
            get { return dependencies; }
            set { dependencies = value; }
        }

        /// <summary>
        /// Gets or sets the metadata.
        /// </summary>
        /// <value>The metadata.</value>
        public string Metadata
        {
            get { return metadata; }
            set { metadata = value; }
        }

        #endregion

        #region LocationAwareTask Members

        /// <summary>
        /// Evaluates the runtime to use for the proper execution of the 
        /// Native Task.
        /// </summary>
        protected override void DoExecute()
        {
            ITaskRuntime taskRuntime = GetRuntime(runtime);
            if (taskRuntime != null)
            {
                taskData = taskRuntime.Execute(taskData, dependencies);
            }
            else
            {
                throw new NotSupportedException(
                    string.Format("RuntimeNativeTask: Runtime {0} not supported!", this.Runtime));
            }
        }

        #endregion
        #region ITaskRuntime members

        public byte[] Execute(byte[] taskInstance, TaskDependency[] dependencies)
        {
            byte[] result;
            try
            {
                SetupDependencies(dependencies);
                result = ExecuteTaskInstance(taskInstance);
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(OnResolveAssembly);
            }
            
            return result;
        }

        #endregion
        #region private methods
        /// <summary>
        /// Gets the runtime to load according to its runtime id.
        /// </summary>
        /// <param name="runtimeId">The runtime id.</param>
        /// <returns></returns>
        private ITaskRuntime GetRuntime(string runtimeId)
        {   
            if(runtimeId == "CLI#2.0")
            {
                return this;
            }
            return null;
        }

        /// <summary>
        /// Setups the dependecies for the task to guarantee proper execution.
        /// </summary>
        /// <param name="dependencies">The dependencies.</param>
        private void SetupDependencies(TaskDependency[] dependencies)
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnResolveAssembly);

            if (!string.IsNullOrEmpty(WorkingDirectory))
            {
                for (int i = 0; i < this.dependencies.Length; i++)
                {
                    TaskDependency dependency = this.dependencies[i];
                    bool isLoaded = ReflectionUtil.IsLoaded(dependency.ModuleName);
                    if (!isLoaded)
                    {
                        string dependencyFile = MapPath(dependency.FileName);
                        IOUtil.WriteByteArrayToFile(dependencyFile, dependency.ModuleData, false);
                        Assembly.LoadFrom(dependencyFile);
                    }
                }
            }
            else
            {
                throw new DirectoryNotFoundException(
                    "RuntimeNativeTask: working directory is null or empty.");
            }
        }

        /// <summary>
        /// Executes the task.
        /// </summary>
        /// <param name="taskInstance">The task instance.</param>
        /// <returns></returns>
        private byte[] ExecuteTaskInstance(byte[] taskInstance)
        {
            byte[] result = null;
            ITask taskInst = null;
            try
            {
                taskInst = (ITask)IOUtil.Deserialize(taskInstance);
                ILocationAware locationAware = taskInst as ILocationAware;
                if (locationAware != null)
                {
                    locationAware.WorkingDirectory = WorkingDirectory;
                }
                taskInst.Execute();
            }
            finally
            {
                if (taskInst != null)
                {
                    try
                    {
                        result = IOUtil.Serialize(taskInst);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Hadles resolution for module required by the application.
        /// It looks for a matching assembly file in the working directory.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.ResolveEventArgs"/> instance containing the event data.</param>
        /// <returns></returns>
        private Assembly OnResolveAssembly(object sender, ResolveEventArgs args)
        {
            Assembly assembly = null;
            string[] assemblies = Directory.GetFiles(WorkingDirectory, "*.dll");
            for (int i = 0; i < assemblies.Length; i++)
            {
                string asmFile = assemblies[i];
                string asmName = Path.GetFileNameWithoutExtension(asmFile);
                int commaIndex = args.Name.IndexOf(',');
                string name = commaIndex >= 0 ? args.Name.Substring(0, commaIndex) : args.Name;
                if (asmName.Equals(name))
                {
                    assembly = Assembly.LoadFrom(Path.Combine(WorkingDirectory, asmFile));
                    break;
                }
            }

            return assembly;
        }

        #endregion

    }
}
