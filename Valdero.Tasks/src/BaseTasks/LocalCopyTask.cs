using System;
using System.IO;

namespace Valdero.Tasks.BaseTasks
{
    /// <summary>
    /// This class represents a task that copies a local file to a remote path.
    /// Both the locations are absolute paths on the execution node file system.
    /// This class might be used to control data movement in workflow applications and to stage input and output data in a shared directory.
    /// </summary>
    [Serializable]
    public sealed class LocalCopyTask : LocationAwareTask
    {
        private String src;
        /// <summary>
        /// The source location of the file to be copied, this must be the absolute path of the file on the execution node file system.
        /// </summary>
        /// <value>the absolute path of the file to be copied</value>
        /// <exception cref="ArgumentException">if the specified value is null or empty</exception>
        public String Source
        {
            get { return src; }
            set { 
                if (String.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("The source path cannot be null or empty!", "Source");
                }
                src = value; 
            }
        }

        private String dest;
        /// <summary>
        /// The destination location of the file to be copied, this must be the absolute path of the file on the execution node file system.
        /// </summary>
        /// <value>the absolute path of the destination of the file to be copied</value>
        /// <exception cref="ArgumentException">if the specified value is null or empty</exception>
        public String Destination
        {
            get { return dest; }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("The destination path cannot be null or empty!", "Destination");
                }
                dest = value;
            }
        }

        protected override void DoExecute()
        {
            String destPath = MapPath(dest, true);
            String srcPath = MapPath(src);
            File.Copy(srcPath, destPath);
        }
    }
}
