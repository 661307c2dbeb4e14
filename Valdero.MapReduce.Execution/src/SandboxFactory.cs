using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;

namespace Valdero.MapReduce.Execution
{

    /// <summary>
    /// Creates a sandbox for executing a task. The sandbox is implemented using a separate AppDomain,
    /// with a local working directory that receives the assemblies the executor depends on.
    /// </summary>
    internal class SandboxFactory
    {
        private static SandboxFactory globalSandboxFactory = new SandboxFactory();

        private Logger logger = new Logger();

        private String root;
        private Dictionary<String, AppDomain> sandboxDic;

        public static SandboxFactory Instance
        {
            get { return globalSandboxFactory; }
        }

        public String Root
        {
            get {return this.root;}
            set {this.root = value;}
        }

        /// <summary>
        /// private constructor ensures this class cannot be instantiated
        /// </summary>
        private SandboxFactory()
        {
            this.sandboxDic = new Dictionary<string, AppDomain>();
        }

        /// <summary>
        /// Creates a sandbox and returns the executor created in it.
        /// </summary>
        /// <param name="sandboxID">The ID of sandbox.</param>
        /// <param name="executorType">The type of executor.</param>
        /// <returns>The new executor created in it.</returns>
        public MapReduceExecutor CreateSandbox(String sandboxID, Type executorType)
        {
            if (this.sandboxDic.ContainsKey(sandboxID))
            {
                return null;
            }

            // The temp dir to use as a Sandbox.
            String tempDir = this.GetWorkingDirectory(sandboxID);

            try
            {
                Directory.CreateDirectory(tempDir);
            }
            catch (Exception ex)
            {
                this.logger.Info("Cannot create working directory for Sandbox: {0}\n {1}", sandboxID, ex.ToString());
                return null;
            }

            // Create an AppDomainSetup that specifies the application base directory.
            AppDomainSetup info = new AppDomainSetup();
            info.ApplicationBase = tempDir;

            // Get the PermissionSet for the sandbox.
            String readOnlyDir = System.IO.Path.GetDirectoryName(executorType.Assembly.Location);
            PermissionSet permSet = this.GetPermissionSetForApp(readOnlyDir, tempDir);

            SetupRuntimeAssemblies(info.ApplicationBase, executorType);

            // Create the new AppDomain.
            AppDomain domain = AppDomain.CreateDomain(sandboxID);

            // Create an instance of the object type which will use the created domain.
            MapReduceExecutor executor = null;
            try
            {
                executor = (MapReduceExecutor)
                      domain.CreateInstanceAndUnwrap(executorType.Assembly.FullName, executorType.FullName);
            }
            catch (Exception ex)
            {
                this.logger.Info("Cannot create sandbox for {0}\n{1}", sandboxID, ex.ToString());
                return null;
            }

            if (executor != null)
            {
                this.sandboxDic.Add(sandboxID, domain);
            }

            return executor;
        }

        /// <summary>
        /// Deletes a sandbox.
        /// </summary>
        /// <param name="sandboxID">The ID of sandbox.</param>
        /// <returns>If the sandbox is deleted successfully, true is returned. Otherwise false is returned.</returns>
        public Boolean DeleteSandbox(String sandboxID)
        {
            if (this.sandboxDic.ContainsKey(sandboxID))
            {
                AppDomain domain = this.sandboxDic[sandboxID];
                Boolean succeeded = true;

                // Unload the new AppDomain.
                try
                {
                    AppDomain.Unload(domain);
                }
                catch (Exception ex)
                {
                    succeeded = false;
                    this.logger.Info("Cannot unload sandbox {0}\n{1}", domain, ex.ToString());
                }

                this.sandboxDic.Remove(sandboxID);
                return succeeded;
            }
            else
            {
                return false;
            }
        }

        public String GetWorkingDirectory(String sandboxID)
        {
            String dir = Path.Combine(this.root, String.Format("SandboxFactory-{0}", sandboxID));

            return dir;
        }

        /// <summary>
        /// Setup the assemblies, which are used in the mapreduce executors,
        /// in the sandbox created..
        /// </summary>
        /// <param name="applicationBase">The root directory of a sandox.</param>
        /// <param name="type">The type of MapReduceExecutor.</param>
        private void SetupRuntimeAssemblies(String applicationBase, Type type)
        {
            IList<ModuleDependency> dependencyList = null;
            IList<System.Reflection.Assembly> asmlist = ReflectionUtil.DetectDependencies(type);
            if (asmlist != null && asmlist.Count > 0)
            {
                dependencyList = ReflectionUtil.WrapDependencies(asmlist);
            }

            if (dependencyList == null)
            {
                return;
            }

            foreach (ModuleDependency dep in dependencyList)
            {
                IOUtil.WriteToDisk(Path.Combine(applicationBase, dep.FileName), dep.GetAssemblyContent());
            }
        }

        /// <summary>
        /// Creates a PermissionSet for mapreduce executor sandbox.
        /// </summary>
        /// <param name="readonlyDir">The readonly directory in sandbox.</param>
        /// <param name="appDir">The application directory in sandbox.</param>
        /// <returns>The PermissionSet used for mapreduce executor sandbox.</returns>
        private PermissionSet GetPermissionSetForApp(String readonlyDir, String appDir)
        {
            SecurityConfig config = null;
            try
            {
                config = SecurityConfig.Load();
            }
            catch (Exception)
            {
                config = new SecurityConfig(true);
                try
                {
                    config.Save();
                }
                catch (Exception)
                {
                    // failed to save configuration file.
                }
            }

            PermissionSet permSet = PolicyLevel.CreateAppDomainLevel().GetNamedPermissionSet("FullTrust");
            return permSet;
        }
    }
}
