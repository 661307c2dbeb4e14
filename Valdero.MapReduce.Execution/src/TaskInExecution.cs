using System;
using System.Collections.Generic;
using System.IO;

using Valdero.MapReduce.Protocol;

namespace Valdero.MapReduce.Execution
{
    using Valdero.MapReduce.SimFTP;

    /// <summary>
    /// Items in datetable.
    /// </summary>
    internal class TaskInExecution
    {
        private TaskInfo taskInfo;
        private TaskStatus status;
        private long numRecord;
        private long currentPos;
        private StorageClientCfg storageClientCfg;
        private String workingDir;
        private String[] results;
        private String sandboxID;
        private MapReduceExecutor executor;

        private Logger logger = new Logger();

        public TaskInfo TaskInfo
        {
            get { return this.taskInfo; }
        }

        public String JobID
        {
            get { return this.taskInfo.JobID; }
        }

        public String ExecutionID
        {
            get { return this.taskInfo.ExecutionID; }
        }

        public TaskStatus Status
        {
            get { return this.status; }
            set { this.status = value; }
        }

        public long NumRecord
        {
            get { return this.numRecord; }
            set { this.numRecord = value; }
        }

        public long CurrentPos
        {
            get { return this.currentPos; }
            set { this.currentPos = value; }
        }

        public float Progress
        {
            get {return (float)this.currentPos / this.taskInfo.InputLength;}
        }

        public StorageClientCfg StorageClientCfg
        {
            get {return this.storageClientCfg;}
            set {this.storageClientCfg = value;}
        }

        public String WorkingDir
        {
            get {return this.workingDir;}
            set {this.workingDir = value;}
        }

        public String[] Results
        {
            get {return this.results;}
            set {this.results = value;}
        }

        public String SandboxID
        {
            set { this.sandboxID = value; }
        }

        public MapReduceExecutor Executor
        {
            set { this.executor = value;}
        }

        public TaskInExecution(TaskInfo taskInfo)
        {
            this.taskInfo = taskInfo;
            this.numRecord = 0;
            this.currentPos = 0;
            this.status = TaskStatus.READY;
        }

        public void Stop()
        {
            this.executor.StopTask();
        }

        public void Abort()
        {
            this.executor.AbortTask();
            this.status = TaskStatus.FAILED;
        }

        public void Remove()
        {
            IStorageClient client = null;
            if (this.storageClientCfg != null)
            {
                client = new GeneralFTPClient(storageClientCfg.OwnerUri, storageClientCfg.OwnerService, storageClientCfg.TargetService);
            }

            if (client != null)
            {
                if (this.taskInfo is ReduceTaskInfo)
                {
                    ReduceTaskInfo reduceInfo = (ReduceTaskInfo)this.taskInfo;
                    IList<String> fileList = reduceInfo.GetLocalFiles();
                    if (fileList != null)
                    {
                        foreach (String file in fileList)
                        {
                            File.Delete(file);
                        }
                    }

                    String result = reduceInfo.Result;
                    if (result != null)
                    {
                        client.DeleteLocalFile(result);
                    }
                }
            }

            if (this.sandboxID != null)
            {
                SandboxFactory.Instance.DeleteSandbox(this.sandboxID);
            }

            if (this.workingDir != null)
            {
                try
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(this.workingDir);
                    dirInfo.Delete(true);
                }
                catch (Exception ex)
                {
                    this.logger.Error(String.Format("TaskInExecution: Cannot delete directory {0}"
                        + " [TaskID: {1}] - [Msg:{2}, Type:{3}]",
                        this.workingDir, this.ExecutionID, ex.Message, ex.GetType().FullName), ex);
                }
            }
        }
    }
}
