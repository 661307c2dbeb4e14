/*
 * Signals and observes a container process's lifecycle through empty marker files in a shared home
 * directory, one file per ContainerProcessState. SetState deletes all six markers and then writes
 * the one for the requested state, so markers created through this class replace one another.
 * WaitForState polls once per second for a state's marker until it appears or the 120-second limit
 * passes, returning whether it was seen.
 */
using System.IO;
using System.Threading;

namespace Valdero
{
    public sealed class ContainerProcessController
    {
        public static readonly string ContainerStartFile = "Container.start";
        public static readonly string ContainerStartingFile = "Container.starting";
        public static readonly string ContainerStartedFile = "Container.started";
        public static readonly string ContainerStopFile = "Container.stop";
        public static readonly string ContainerStoppingFile = "Container.stopping";
        public static readonly string ContainerStoppedFile = "Container.stopped";
        
        private string containerHome;

        /// <summary>
        /// The total polling budget in milliseconds, which is 120 seconds.
        /// </summary>
        private static readonly int ContainerProcessWaitTime = 120000;

        public ContainerProcessController(string containerHome)
        {
            this.containerHome = containerHome;
        }

        /// <summary>
        /// containerHome must already exist, because writing the marker does not create the
        /// directory.
        /// </summary>
        public void SetState(ContainerProcessState state)
        {
            string containerFile = GetContainerFile(state);
            CreateContainerFile(containerFile);
        }

        public bool WaitForState(ContainerProcessState state)
        {
            //hardcoded wait time 
            string containerFile = GetContainerFile(state);
            string containerFilePath = Path.Combine(containerHome, containerFile);

            int totalWaitTime = 0;
            int sleepTime = 1000;
            // Starts as true so that a marker already present returns true at once, without
            // sleeping.
            bool found = true;

            while (!File.Exists(containerFilePath))
            {
                Thread.Sleep(sleepTime);
                totalWaitTime += sleepTime;
                // Checked after each sleep. After 120 one-second sleeps the total reaches 120000
                // and the method gives up with false.
                if (totalWaitTime >= ContainerProcessWaitTime)
                {
                    found = false;
                    break;
                }
            }

            return found;            
        }

        /// <summary>
        /// A state that is not listed yields null, and the later Path.Combine call then throws
        /// ArgumentNullException.
        /// </summary>
        private string GetContainerFile(ContainerProcessState state)
        {
            string containerFile = null;
            if (state == ContainerProcessState.Start)
            {
                containerFile = ContainerStartFile;
            }
            else if (state == ContainerProcessState.Starting)
            {
                containerFile = ContainerStartingFile;
            }
            else if (state == ContainerProcessState.Started)
            {
                containerFile = ContainerStartedFile;
            }
            else if (state == ContainerProcessState.Stop)
            {
                containerFile = ContainerStopFile;
            }
            else if (state == ContainerProcessState.Stopping)
            {
                containerFile = ContainerStoppingFile;
            }
            else if (state == ContainerProcessState.Stopped)
            {
                containerFile = ContainerStoppedFile;
            }
            return containerFile;
        }

        private void CreateContainerFile(string file)
        {
            // Clearing first removes the previous state's marker, so a waiter for an older state
            // does not see stale files.
            ClearContainerFiles();
            string controlFile = Path.Combine(containerHome, file);
            // The file's text is just its own name; WaitForState only checks whether the file
            // exists.
            File.WriteAllText(controlFile, file);
        }

        private void DeleteContainerFile(string file)
        {
            string controlFile = Path.Combine(containerHome, file);
            File.Delete(controlFile);
        }

        private void ClearContainerFiles()
        {
            IOUtil.DeleteFile(Path.Combine(containerHome, ContainerStartFile));
            IOUtil.DeleteFile(Path.Combine(containerHome, ContainerStartingFile));
            IOUtil.DeleteFile(Path.Combine(containerHome, ContainerStartedFile));
            IOUtil.DeleteFile(Path.Combine(containerHome, ContainerStopFile));
            IOUtil.DeleteFile(Path.Combine(containerHome, ContainerStoppingFile));
            IOUtil.DeleteFile(Path.Combine(containerHome, ContainerStoppedFile));
        }
    }
}
