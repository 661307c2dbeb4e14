/*
 * Describes the outcome of one reduce task: the partition it handled, its status, its task and
 * file identifiers and the location of its result file. Values are set once by a constructor and
 * exposed read-only. GetObjectData and the serialization constructor use the same five keys in a
 * different order, which is harmless because SerializationInfo looks values up by name.
 */
using System;
using System.Runtime.Serialization;
namespace Valdero.MapReduce.Protocol
{
    [Serializable]
    public class ReduceTaskResult : ISerializable
    {
        #region Private variables

        // partition/file id related to this task result
        protected int partition;

        protected TaskStatus status;
        protected string fileID;
        protected string taskID;

        // FTP/File URI where the result file is stored
        protected string location;

        #endregion

        #region Accessors & Mutators

        public int Partition
        {
            get { return partition; }
        }

        public TaskStatus Status
        {
            get { return this.status; }
        }

        public string FileID
        {
            get { return fileID; }
        }

        public string TaskID
        {
            get { return taskID; }
        }

        public string Location
        {
            get { return location; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Parameter order puts taskID before fileID, while the fields and serialized keys list
        /// fileID first; swapping the two string arguments still compiles but mixes up the
        /// identifiers.
        /// </summary>
        public ReduceTaskResult(int partition, TaskStatus status, string taskID, string fileID, string location)
        {
            this.partition = partition;
            this.location = location;
            this.status = status;
            this.taskID = taskID;
            this.fileID = fileID;
        }

        public ReduceTaskResult(SerializationInfo info, StreamingContext context)
        {
            this.fileID = info.GetString("fileID");
            this.taskID = info.GetString("taskID");
            this.location = info.GetString("location");
            this.partition = info.GetInt32("partition");
            // The status enum is stored with its type and cast back after GetValue.
            this.status = (TaskStatus)info.GetValue("status", typeof(TaskStatus));
        }

        #endregion

        #region ISerializable Implementation

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("fileID", this.fileID);
            info.AddValue("taskID", this.taskID);
            info.AddValue("location", this.location);
            info.AddValue("partition", this.partition);
            info.AddValue("status", this.status, typeof(TaskStatus));
        }

        #endregion
    }
}
