using System;


namespace Valdero.Tasks.BaseTasks
{
    /// <summary>
    /// Holds information about a dependency (module) required by a task.
    /// </summary>
    [Serializable]
    public class TaskDependency
    {
        /// <summary>
        /// Hold the name for the dependency expressed in the following
        /// format:
        /// Dependency = ModuleName, Version=Version, Culture=Culture, PublicKeyToken=PublicKeyToken
        /// </summary>
        protected string moduleName;

        /// <summary>
        /// Holds the binary information about a dependency
        /// </summary>
        protected byte[] moduleData;

        /// <summary>
        /// Hold the name of the file of the dependency
        /// </summary>
        protected string fileName;

        #region Public Properties

        /// <summary>
        /// Get or set the name of a dependency in the following format:
        /// Dependency = ModuleName, Version=Version, Culture=Culture, PublicKeyToken=PublicKeyToken
        /// </summary>
        public string ModuleName
        {
            get
            {
                return moduleName;
            }
            set
            {
                moduleName = value;
            }
        }

        /// <summary>
        /// Get or set the binary data of the module
        /// </summary>
        public byte[] ModuleData
        {
            get
            {
                return moduleData;
            }
            set
            {
                moduleData = value;
            }
        }

        /// <summary>
        /// Get or set the filename for the dependency.
        /// </summary>
        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
            }
        }

        #endregion

    }

}
