/*
 * Deletes a single file when the task executes; the file is named by a path relative to the task's
 * working directory.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Valdero.Tasks.BaseTasks
{
    /// <summary>
    /// Represents a Task
    /// </summary>
    [Serializable]
    public sealed class DeleteTask : LocationAwareTask
    {
        string file;

        public string FilePath
        {
            get
            {
                return file;
            }
            set
            {
                // Null or empty paths are rejected here, but paths made only of whitespace are
                // accepted.
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentException("The path to the file cannot be null or empty.", "FilePath");
                file = value;
            }
        }

        #region Task Members

        /// <summary>
        /// Executes this task.
        /// </summary>
        protected override void DoExecute()
        {
            try
            {
                // MapPath throws ArgumentException for a rooted path or for one that resolves
                // outside the working directory, such as "../x.txt".
                string path = MapPath(file);
                File.Delete(path);
            }
            finally
            {
            }
        }

        #endregion
    }
}
