using System;
using System.Diagnostics.CodeAnalysis;
using Valdero.Entity;
using System.IO;

namespace Valdero.Tasks.BaseTasks
{
    [Serializable]
    public abstract class LocationAwareBase : ILocationAware
    {
        [NonSerialized]
        private string workingDir;

        /// <summary>
        /// Gets or sets the working directory
        /// </summary>
        public virtual string WorkingDirectory
        {
            get { return workingDir; }
            set { workingDir = value; }
        }
        public LocationAwareBase()
        {
            workingDir = Directory.GetCurrentDirectory();
        }
        /// <summary>
        /// Maps a path according to the WorkingDirectory.
        /// Allows the Executing task to resolve the script path properly.
        /// </summary>
        /// <param name="relativePath">Relative path to map.</param>
        /// <returns>The absolute (full) path to the script.</returns>
        protected string MapPath(string relativePath)
        {
            return MapPath(relativePath, false);
        }

        protected string MapPath(string relativePath, bool createDirectories)
        {
            if (Path.IsPathRooted(relativePath))
                throw new ArgumentException("Cannot map an absolute path.", "relativePath");

            string result = Path.Combine(WorkingDirectory, relativePath);
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(WorkingDirectory) ? "." : WorkingDirectory);
            if (!IsWithin(baseDir, Path.GetFullPath(result)))
                throw new ArgumentException("Cannot map a path outside the working directory.", "relativePath");

            string dirName = Path.GetDirectoryName(result);

            if (!Directory.Exists(dirName) && createDirectories)
            {
                Directory.CreateDirectory(dirName);
            }

            return result;
        }

        private static bool IsWithin(string baseDir, string fullPath)
        {
            string root = baseDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                + Path.DirectorySeparatorChar;
            StringComparison comparison = Path.DirectorySeparatorChar == '\\'
                ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return fullPath.StartsWith(root, comparison);
        }
    }

    [Serializable]
    public abstract class LocationAwareTask : LocationAwareBase, ITask
    {
        #region ITask Members

        /// <summary>
        /// Enforce derivated classed to implement the proper logic for the
        /// execution of the task.
        /// </summary>
        protected abstract void DoExecute();


        /// <summary>
        /// Executes the task.
        /// </summary>
        public void Execute()
        {
            DoExecute();
        }

        #endregion
    }

}
