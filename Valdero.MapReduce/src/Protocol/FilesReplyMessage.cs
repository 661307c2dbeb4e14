/*
 * Answers a file notification with a single acknowledgement flag, addressed to the executor
 * service and serialized under one key beside the base message data.
 */
using System;
using System.Runtime.Serialization;

namespace Valdero.MapReduce.Protocol
{
    [Serializable]
    public class FilesReplyMessage : MapReduceMessage
    {
        private bool bAck;

        public bool Acknowledged
        {
            get { return this.bAck; }
        }

        /// <summary>
        /// The flag is fixed here; the property has no setter.
        /// </summary>
        public FilesReplyMessage(bool bAck)
            : base("MapReduceExecutor")
        {
            this.bAck = bAck;
        }

        public FilesReplyMessage(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.bAck = info.GetBoolean("bAck");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("bAck", this.bAck);
        }
    }
}
