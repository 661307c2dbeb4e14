/*
 * Tells the scheduler service which files an executor has produced, as a string-keyed map of long
 * values, together with the sending executor's identifier. The map is serialized as a whole under
 * one key beside the executor string and the base message data.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Valdero.MapReduce.Protocol
{
    /// <summary>
    /// This message is sent to the MapReduceScheduler to notify
    /// the scheduler the new generated intermediate files. Together with the files,
    /// also the node (ie ExecManager UniqueID) is sent.
    /// </summary>
    [Serializable]
    public class FilesNotifyMessage : MapReduceMessage
    {
        private IDictionary<string, long> files;
        private string executor;

        public IDictionary<string, long> Files
        {
            get { return files; }
        }

        public string Executor
        {
            get { return executor; }
        }

        /// <summary>
        /// Throws ArgumentNullException for a null map; the executor identifier is not checked and
        /// may be null.
        /// </summary>
        public FilesNotifyMessage(IDictionary<string, long> files, string executor)
            : base("MapReduceScheduler")
        {
            if (files == null)
            {
                throw new ArgumentNullException("files", "files dictionary cannot be null.");
            }

            // The caller's dictionary is kept by reference, so later changes by the caller show up
            // in this message until it is serialized.
            this.files = files;
            this.executor = executor;
        }

        public FilesNotifyMessage(SerializationInfo info, StreamingContext context)
            :base(info, context)
        {
            this.executor =  info.GetString("executor");
            this.files = info.GetValue("files", typeof(IDictionary<string, long>)) as IDictionary<string, long>;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("executor", this.executor);
            info.AddValue("files", this.files, typeof(IDictionary<string, long>));
        }
    }
}
